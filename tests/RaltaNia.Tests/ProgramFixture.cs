using System;
using System.IO;
using System.Threading;
using Xunit;

// The serial service scans every COMn link, so tests with stand-ins run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RaltaNia.Tests
{
    /// <summary>
    /// Starts the services once, as the program does; tests drain the main-thread event center themselves.
    /// </summary>
    public class ProgramFixture
    {
        public ProgramFixture()
        {
            foreach (string f in Directory.GetFiles(".", "COM*"))
                File.Delete(f);
            MainThreadEventCenter.Instance.AddEvent(EventsCode.NotifyDevicePage, new Action<NotifyDevicePageEvent>(e => Devices = e.ports));
            var unused = DeviceManager.Instance;
            ServiceManager.Instance.Init();
            ServiceManager.Instance.Run();
        }

        /// <summary>The connected devices, as the device page last heard them.</summary>
        public static string[] Devices = new string[0];

        /// <summary>Tells the serial service that ports changed, as the program does, and waits for the devices.</summary>
        public static void Plug(params string[] keys)
        {
            PostToService(ServiceID.SerialportService, new CheckSerialPortEvent(null));
            Assert.True(WaitFor(() => Array.TrueForAll(keys, k => Array.IndexOf(Devices, k) >= 0)), string.Join(",", keys) + " not found");
        }

        public static void Unplug(IDisposable device, string key)
        {
            device.Dispose();
            PostToService(ServiceID.SerialportService, new CheckSerialPortEvent(null));
            Assert.True(WaitFor(() => Array.IndexOf(Devices, key) < 0), key + " still listed");
        }

        /// <summary>Runs the request, then waits until the time stamp it fills moves.</summary>
        public static void Await(Func<DateTime> stamp, Action request)
        {
            DateTime before = stamp();
            request();
            Assert.True(WaitFor(() => stamp() != before));
        }

        public static bool WaitFor(Func<bool> cond, int ms = 10000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                MainThreadEventCenter.Instance.Dispatch();
                if (cond())
                    return true;
                Thread.Sleep(20);
            }
            return false;
        }

        public static void PostToService(int serviceId, BaseEvent e)
        {
            ServiceManager.Instance.m_svcArr[serviceId].PostEvent(e);
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
