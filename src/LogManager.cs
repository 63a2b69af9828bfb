/*
 * Exposes one lazily created LogManager through Instance, and the private constructor blocks other
 * instances. Creation has no locking, so first access should come from one thread.
 */
using System.Windows;
using System.Windows.Controls;
using OxyPlot;
using OxyPlot.Series;
using System.IO.Ports;
using RJCP.IO.Ports;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Automation.Peers;

public class LogManager
{
    private static LogManager m_instance;

    private LogManager()
    {

    }

    public static LogManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new LogManager();
            }

            return m_instance;
        }
    }
}
