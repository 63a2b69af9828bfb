// Stand-in for a device's USB serial port: a pseudo-terminal (posix_openpt) whose slave is linked as
// the file COMn in the working directory, where the program's serial layer looks for COMn on Linux.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace RaltaNia.Devices
{
    public class PtyPort : IDisposable
    {
        [DllImport("libc", SetLastError = true)] static extern int posix_openpt(int flags);
        [DllImport("libc", SetLastError = true)] static extern int grantpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern int unlockpt(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr ptsname(int fd);
        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern int close(int fd);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern int poll(ref PollFd fds, uint nfds, int timeout);
        [DllImport("libc", SetLastError = true)] static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc", SetLastError = true)] static extern int tcsetattr(int fd, int actions, byte[] termios);
        [DllImport("libc")] static extern void cfmakeraw(byte[] termios);

        [StructLayout(LayoutKind.Sequential)]
        struct PollFd { public int fd; public short events; public short revents; }

        const int O_RDWR = 2, O_NOCTTY = 0x100;

        readonly int m_master, m_slave;
        readonly Thread m_thread;
        readonly Action<byte[], int> m_onData;
        volatile bool m_stop;

        public string PortName { get; }
        public string LinkPath { get; }

        public PtyPort(string portName, Action<byte[], int> onData)
        {
            PortName = portName;
            m_onData = onData;
            m_master = posix_openpt(O_RDWR | O_NOCTTY);
            if (m_master < 0 || grantpt(m_master) != 0 || unlockpt(m_master) != 0)
                throw new IOException("posix_openpt failed: " + Marshal.GetLastWin32Error());
            string slave = Marshal.PtrToStringAnsi(ptsname(m_master));
            //保持从端打开，主端读不会因无人打开而出错；设为原始模式
            m_slave = open(slave, O_RDWR | O_NOCTTY);
            byte[] tio = new byte[256];
            tcgetattr(m_slave, tio);
            cfmakeraw(tio);
            tcsetattr(m_slave, 0, tio);
            LinkPath = Path.GetFullPath(portName);
            File.Delete(LinkPath);
            File.CreateSymbolicLink(LinkPath, slave);
            m_thread = new Thread(ReadLoop) { IsBackground = true };
            m_thread.Start();
        }

        void ReadLoop()
        {
            byte[] buf = new byte[4096];
            while (!m_stop)
            {
                PollFd p = new PollFd { fd = m_master, events = 1 };
                if (poll(ref p, 1, 50) <= 0 || (p.revents & 1) == 0)
                    continue;
                int n = (int)read(m_master, buf, (IntPtr)buf.Length);
                if (n > 0)
                    m_onData(buf, n);
            }
        }

        public void Write(byte[] data)
        {
            lock (this)
                write(m_master, data, (IntPtr)data.Length);
        }

        /// <summary>拔出：删除 COMn 链接</summary>
        public void Unplug()
        {
            File.Delete(LinkPath);
        }

        public void Dispose()
        {
            m_stop = true;
            m_thread.Join();
            Unplug();
            close(m_slave);
            close(m_master);
        }
    }
}
