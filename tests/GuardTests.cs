/*
 * The example runs as a child process, and the tests check from its output how it starts, adopts,
 * restarts and kills GameCenterGuard processes. Each test looks for its patterns in order by
 * passing run.At as the start index, so every line must come after the one matched before it.
 * Before each test the constructor requires that no GameCenterGuard process is running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using Xunit.Sdk;

public class GuardTests
{
    static readonly string Folder = AppContext.BaseDirectory;

    /// <summary>The example's executable as a child process, its output and its guards' read line by line.</summary>
    sealed class Run : IDisposable
    {
        public readonly Process Process;
        readonly List<string> lines = new List<string>();
        /// <summary>The line after the last one found.</summary>
        public int At;

        public Run(string fileName, string arguments = "")
        {
            Process = Process.Start(new ProcessStartInfo(fileName, arguments) { WorkingDirectory = Folder, RedirectStandardInput = true, RedirectStandardOutput = true });
            // The handler runs on another thread, so lines is locked here and in WaitFor. A null
            // Data marks the end of output and is dropped.
            Process.OutputDataReceived += (sender, e) => { lock (lines) if (e.Data != null) lines.Add(e.Data); };
            Process.BeginOutputReadLine();
        }

        public Match WaitFor(string pattern, int from = 0)
        {
            // This polls every 50 ms for up to 30 seconds for the first line at index from or
            // later that matches, and sets At just past it. On timeout it throws with every line
            // read so far.
            for (Stopwatch clock = Stopwatch.StartNew(); clock.Elapsed.TotalSeconds < 30; Thread.Sleep(50))
                lock (lines)
                    for (int i = from; i < lines.Count; i++)
                    {
                        Match match = Regex.Match(lines[i], pattern);
                        if (match.Success)
                        {
                            At = i + 1;
                            return match;
                        }
                    }
            lock (lines) throw new XunitException("no line matched " + pattern + " in:\n" + string.Join("\n", lines));
        }

        public void Quit()
        {
            Process.StandardInput.WriteLine("quit");
            // Exit code 0 is expected once "quit" makes the example's loop end normally.
            Assert.True(Process.WaitForExit(10000));
            Assert.Equal(0, Process.ExitCode);
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree of a run a test left running.
            if (!Process.HasExited) Process.Kill(true);
        }
    }

    static bool GuardsGone()
    {
        // This waits up to about 10 seconds, in 100 steps of 100 ms, for every GameCenterGuard
        // process to end.
        for (int i = 0; i < 100 && Process.GetProcessesByName("GameCenterGuard").Length > 0; i++) Thread.Sleep(100);
        return Process.GetProcessesByName("GameCenterGuard").Length == 0;
    }

    public GuardTests()
    {
        // xUnit builds a new instance for each test, so this check runs before every test.
        Assert.True(GuardsGone());
    }

    [Fact]
    public void GuardIsStartedAndReachedRestartedAfterUpdateAndKilledAtQuit()
    {
        using Run run = new Run(Path.Combine(Folder, "Example"));
        // Group 1 is the pid of the first guard started, which is later compared with the second
        // one.
        string first = run.WaitFor(@"^\[\d\d:\d\d:\d\d\]启动进程守卫,Pid:(\d+)$").Groups[1].Value;
        int started = run.At;
        // The line with the example's own process id must come after the first start line.
        run.WaitFor("^cmd=1 pid=" + run.Process.Id + "$", started);
        run.WaitFor("进程守卫连接成功,已发送心跳$", started);
        // "update" makes the example call ProcessGuard.ExitForUpdate, after which the first guard
        // must be closed and a new one started.
        run.Process.StandardInput.WriteLine("update");
        run.WaitFor("关闭进程守卫,Pid:" + first + "$", started);
        string second = run.WaitFor(@"启动进程守卫,Pid:(\d+)$", run.At).Groups[1].Value;
        run.WaitFor("进程守卫连接成功,已发送心跳$", run.At);
        run.Quit();
        run.WaitFor("关闭进程守卫,Pid:" + second + "$", run.At);
        Assert.NotEqual(first, second);
        Assert.True(GuardsGone());
    }

    [Fact]
    public void RunningGuardIsAdoptedThenReplacedWhenItCannotBeWritten()
    {
        using Process own = Process.Start(new ProcessStartInfo(Path.Combine(Folder, "GameCenterGuard.exe")) { RedirectStandardInput = true });
        using Run run = new Run(Path.Combine(Folder, "Example"));
        // The guard started by the test must be found by its pid, and after the failed connection
        // it must exit within 5 seconds before a new guard is started.
        run.WaitFor("进程守卫已存在:" + own.Id + "$");
        run.WaitFor("进程守卫连接失败,尝试重启进程守卫$", run.At);
        Assert.True(own.WaitForExit(5000));
        run.WaitFor(@"启动进程守卫,Pid:\d+$", run.At);
        run.WaitFor("进程守卫连接成功,已发送心跳$", run.At);
        run.Quit();
    }

    [Fact]
    public void MissingGuardFileIsLoggedAndTheProgramGoesOn()
    {
        // Started through dotnet, the running program is the dotnet host, and no guard file lies beside it.
        using Run run = new Run("dotnet", "Example.dll");
        run.WaitFor("启动进程守卫失败,文件不存在:GameCenterGuard.exe$");
        // A program that stopped after logging the missing file would show HasExited by now.
        Thread.Sleep(3000);
        Assert.False(run.Process.HasExited);
        run.Quit();
    }
}
