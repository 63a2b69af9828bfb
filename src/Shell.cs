using System;

/// <summary>
/// 日志输出：0 调试，1 提示，2 错误，3 信息
/// </summary>
public static class Shell
{
    public enum LTYPE
    {
        TRACE = 0,
        PROMPT = 1,
    }

    public const int DEBUG = 0;
    public const int NOTE = 1;
    public const int ERROR = 2;
    public const int INFO = 3;

    static readonly string[] LevelNames = { "DEBUG", "NOTE", "ERROR", "INFO" };
    static readonly object m_lock = new object();

    public static void WriteLine(int level, string fmt, params object[] args)
    {
        string name = level >= 0 && level < LevelNames.Length ? LevelNames[level] : level.ToString();
        string msg = args != null && args.Length > 0 ? string.Format(fmt, args) : fmt;
        lock (m_lock)
            Console.WriteLine("[{0:HH:mm:ss.fff}][{1}] {2}", DateTime.Now, name, msg);
    }

    public static void WriteLine(LTYPE level, string fmt, params object[] args) { WriteLine((int)level, fmt, args); }

    public static void WriteLine(string msg) { WriteLine(NOTE, msg); }

    public static void Log(string fmt, params object[] args) { WriteLine(NOTE, fmt, args); }

    public static void LogError(string fmt, params object[] args) { WriteLine(ERROR, fmt, args); }

    public static void LogSuc(string fmt, params object[] args) { WriteLine(INFO, fmt, args); }

    public static void LogWarning(string fmt, params object[] args) { WriteLine(NOTE, "warning: " + fmt, args); }
}

public static class ErrorLev
{
    public const int Info = Shell.NOTE;
}

public static class eLOG_LEVEL
{
    public const int Info = Shell.NOTE;
    public const int Error = Shell.ERROR;
}

public static class LogFilter
{
    public const int DTL_LEVEL = Shell.DEBUG;
    public const int INF_LEVEL = Shell.NOTE;
}
