/*
 * Provides one shared ConfigManager, created on the first read of Instance and returned on every
 * later read.
 */
using System.Windows;

public class ConfigManager
{
    private static ConfigManager m_instance;

    private ConfigManager()
    {

    }

    public static ConfigManager Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new ConfigManager();
            }

            return m_instance;
        }
    }
}
