// Stand-in for the SerialPortStream package (RJCP.IO.Ports), which is not served here.
// Only the members RaltaNia calls, over System.IO.Ports.SerialPort. On Windows a port is COMn;
// elsewhere COMn is the file COMn in the working directory (a link to a tty or pty).
using System;
using System.IO;
using System.Linq;

namespace RJCP.IO.Ports
{
    public enum Parity { None, Odd, Even, Mark, Space }

    public enum StopBits { One, One5, Two }

    public class SerialDataReceivedEventArgs : EventArgs
    {
    }

    public class SerialPortStream : IDisposable
    {
        readonly System.IO.Ports.SerialPort m_port;

        public event EventHandler<SerialDataReceivedEventArgs> DataReceived;

        public SerialPortStream(string port)
        {
            PortName = port;
            m_port = new System.IO.Ports.SerialPort(OperatingSystem.IsWindows() ? port : Path.GetFullPath(port));
            m_port.DataReceived += (s, e) => DataReceived?.Invoke(this, new SerialDataReceivedEventArgs());
        }

        public static string[] GetPortNames()
        {
            if (OperatingSystem.IsWindows())
                return System.IO.Ports.SerialPort.GetPortNames();
            return Directory.GetFiles(".", "COM*").Select(Path.GetFileName).ToArray();
        }

        public string PortName { get; }
        public int BaudRate { get => m_port.BaudRate; set => m_port.BaudRate = value; }
        public int DataBits { get => m_port.DataBits; set => m_port.DataBits = value; }
        public Parity Parity { get => (Parity)m_port.Parity; set => m_port.Parity = (System.IO.Ports.Parity)value; }
        public StopBits StopBits
        {
            get => m_port.StopBits == System.IO.Ports.StopBits.Two ? StopBits.Two : m_port.StopBits == System.IO.Ports.StopBits.OnePointFive ? StopBits.One5 : StopBits.One;
            set => m_port.StopBits = value == StopBits.Two ? System.IO.Ports.StopBits.Two : value == StopBits.One5 ? System.IO.Ports.StopBits.OnePointFive : System.IO.Ports.StopBits.One;
        }
        public int ReadTimeout { get => m_port.ReadTimeout; set => m_port.ReadTimeout = value; }
        public int WriteTimeout { get => m_port.WriteTimeout; set => m_port.WriteTimeout = value; }
        public bool DtrEnable { get => m_port.DtrEnable; set => m_port.DtrEnable = value; }
        public bool RtsEnable { get => m_port.RtsEnable; set => m_port.RtsEnable = value; }
        public bool IsOpen => m_port.IsOpen;
        public bool CanWrite => m_port.IsOpen && m_port.BaseStream.CanWrite;

        public void Open() => m_port.Open();
        public void Close() => m_port.Close();
        public void Dispose() => m_port.Dispose();
        public int Read(byte[] buffer, int offset, int count) => m_port.Read(buffer, offset, count);
        public void Write(byte[] buffer, int offset, int count) => m_port.Write(buffer, offset, count);
    }
}
