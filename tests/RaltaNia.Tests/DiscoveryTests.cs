using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using RaltaNia.Devices;
using Xunit;

namespace RaltaNia.Tests
{
    [Collection("program")]
    public class DiscoveryTests
    {
        [Fact]
        public void ServicesBindDevicesToPortsAndNoticeUnplug()
        {
            var received = new List<string>();
            int portChanged = 0;
            Action<PackageReceivedEvent> onPackage = e => { lock (received) received.Add(e.device); };
            Action<TellPortChangedToUIEvent> onChanged = e => portChanged = e.flag;
            MainThreadEventCenter.Instance.AddEvent(EventsCode.PackageReceived, onPackage);
            MainThreadEventCenter.Instance.AddEvent(EventsCode.TellPortChangedToUI, onChanged);
            try
            {
                var gm6020 = new V3Module("COM201", 9, (2 << 5) | 1);
                var uwb = new V3Module("COM202", 14, (1 << 5) | 1);
                ProgramFixture.Plug("motorGM6020", "uwb");
                lock (received)
                    Assert.Contains("motorGM6020", received);

                ProgramFixture.PostToService(ServiceID.SerialportService, new TellCurrentDeviceEvent("uwb"));
                ProgramFixture.Unplug(uwb, "uwb");
                Assert.True(ProgramFixture.WaitFor(() => portChanged == -1));
                Assert.Contains("motorGM6020", ProgramFixture.Devices);
                ProgramFixture.Unplug(gm6020, "motorGM6020");
            }
            finally
            {
                MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.PackageReceived, onPackage);
                MainThreadEventCenter.Instance.RemoveDelEvent(EventsCode.TellPortChangedToUI, onChanged);
            }
        }

        [Fact]
        public void EachOfferedLanguageHasTheKeysOfEnglish()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "RaltaNia.sln")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
            Func<string, string[]> keys = name => XDocument.Load(Path.Combine(dir, "src", "RaltaNia", "lang", name + ".xaml"))
                .Root.Elements().Select(e => (string)e.Attribute(x + "Key")).ToArray();
            foreach (string name in "zh en zh_Hant de es ja ko fr it nl pt ru ar id".Split(' '))
                Assert.Equal(keys("en"), keys(name));
        }
    }
}
