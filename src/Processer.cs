using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

/// <summary>
/// 在 workDir 下运行 exe（如 Tool/esptool.exe），每行参数运行一次，依次进行；
/// 进度取自输出中的 "(50 %)"，全部退出码为 0 则 Finish，有一个不为 0 则 Failed
/// </summary>
public class Processer
{
    public ProcesserStep Step;
    public float Progress;

    private string m_workDir;
    private string m_exe;
    private Process m_process;
    private bool m_kill;

    public Processer(string workDir, string exe)
    {
        m_workDir = workDir;
        m_exe = exe;
    }

    public void Start(string[] args)
    {
        Step = ProcesserStep.Running;
        SetProgress(0);
        Thread thread = new Thread(() => Run(args));
        thread.IsBackground = true;
        thread.Start();
    }

    private void Run(string[] args)
    {
        for (int i = 0; i < args.Length; i++)
        {
            int exitCode = -1;
            try
            {
                ProcessStartInfo info = new ProcessStartInfo(Path.Combine(m_workDir, m_exe), args[i]);
                info.WorkingDirectory = m_workDir;
                info.UseShellExecute = false;
                info.CreateNoWindow = true;
                info.RedirectStandardOutput = true;
                info.RedirectStandardError = true;
                Process process;
                lock (this)
                {
                    if (m_kill)
                        return;
                    process = m_process = Process.Start(info);
                }
                process.ErrorDataReceived += (s, e) => { if (e.Data != null) Shell.LogError(e.Data); };
                process.BeginErrorReadLine();
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    Shell.Log(line);
                    Match m = Regex.Match(line, @"\((\d+) ?%\)");
                    if (m.Success)
                        SetProgress((i + int.Parse(m.Groups[1].Value) / 100f) * 100 / args.Length);
                }
                process.WaitForExit();
                exitCode = process.ExitCode;
            }
            catch (Exception e)
            {
                Shell.LogError(e.Message);
            }
            if (exitCode != 0)
            {
                Shell.LogError("{0} {1} 退出码 {2}", m_exe, args[i], exitCode);
                Step = ProcesserStep.Failed;
                return;
            }
            SetProgress((i + 1) * 100f / args.Length);
        }
        Step = ProcesserStep.Finish;
        SetProgress(100);
    }

    /// <summary>
    /// 进度同步到 DataManager.ProgressValue（升级进度窗口），窗口见 100 即关闭，故 100 在 Finish 之后给出
    /// </summary>
    private void SetProgress(float value)
    {
        Progress = value;
        DataManager.Instance.ProgressValue = Step == ProcesserStep.Finish ? 100 : Math.Min((int)value, 99);
    }

    public void Kill()
    {
        lock (this)
        {
            m_kill = true;
            try
            {
                if (m_process != null && !m_process.HasExited)
                    m_process.Kill();
            }
            catch (Exception e)
            {
                Shell.LogError(e.Message);
            }
        }
    }
}
