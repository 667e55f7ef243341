/*
 * Keeps a companion guard executable running beside this process and sends it heartbeats through
 * its standard input. On Start a coroutine waits two seconds, adopts a guard already running under
 * the same name or launches one from this executable's directory, and two seconds later sends the
 * first heartbeat, while a repeating timer keeps calling SendHeartbeatToGuard. The shared
 * GuardProcess field holds the current guard; when that process has exited or a write to it fails,
 * the field is cleared and a restart coroutine relaunches it. The static Kill and ExitForUpdate
 * find the component and kill every process with the guard's name.
 */
using System.Diagnostics;
using System.IO;
using UnityEngine;
using System.Collections;
using common;

/// <summary>
/// 进程守卫脚本,保证Agent进程被关闭以后,进程守卫可以带起Agent进程
/// </summary>
public class ProcessGuard : MonoBehaviour
{
    /// <summary>
    /// 进程守卫的名称,用于判断是否开启了进程守卫,及重启它
    /// </summary>
    public const string GuardProcessName = "GameCenterGuard.exe";
    /// <summary>
    /// 进程守卫对象
    /// </summary>
    Process GuardProcess;
    /// <summary>
    /// 定时器Id
    /// </summary>
    int TimerId;

    void Start()
    {
        StartCoroutine(DelayToCheckGuardProcess());
        AddTimer();
    }
    /// <summary>
    /// 延迟开启守卫进程
    /// </summary>
    /// <returns></returns>
    IEnumerator DelayToCheckGuardProcess()
    {
        yield return new WaitForSeconds(2f);
        //先判断守卫是否已经被开启了,避免重复开启
        Process guard = CheckGuardProcess();
        if (guard != null)
        {
            GuardProcess = guard;
            Log.Instance.Info("进程守卫已存在:" + GuardProcess.Id.ToString());
        }
        else
        {
            StartGuardProcess();
        }
        yield return new WaitForSeconds(2f);
        SendHeartbeatToGuard(true);
    }
    /// <summary>
    /// 判断进程守卫是否已经被开启了
    /// </summary>
    /// <returns></returns>
    Process CheckGuardProcess()
    {
        // The extension is dropped because GetProcessesByName matches names without it; when
        // several guards match, only the first one returned is adopted.
        Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(GuardProcessName));
        if (processes.Length == 0)
        {
            return null;
        }
        return processes[0];
    }
    /// <summary>
    /// 启动进程守卫
    /// </summary>
    bool StartGuardProcess()
    {
        string curProcessDir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
        string filepath = Path.Combine(curProcessDir, GuardProcessName);
        // On a missing file GuardProcess is left unchanged, and while it is null every later
        // heartbeat does nothing, so no further restart is attempted.
        if (!System.IO.File.Exists(filepath))
        {
            Log.Instance.Info("启动进程守卫失败,文件不存在:GameCenterGuard.exe");
            return false;
        }
        ProcessStartInfo processStartInfo = new ProcessStartInfo();
        //工作目录
        processStartInfo.WorkingDirectory = curProcessDir;
        //进程文件完整路径
        processStartInfo.FileName = filepath;
        //是否使用系统操作壳启动
        processStartInfo.UseShellExecute = false;
        //是否接收标准输入
        processStartInfo.RedirectStandardInput = true;
        // RedirectStandardInput requires UseShellExecute to be false, and it is what makes
        // GuardProcess.StandardInput usable for the heartbeat writes.
        GuardProcess = Process.Start(processStartInfo);
        Log.Instance.Info("启动进程守卫,Pid:" + GuardProcess.Id.ToString());
        return true;
    }
    /// <summary>
    /// 开启定时器
    /// </summary>
    void AddTimer()
    {
        // A zero TimerId means no timer is registered, so repeated calls register only one, and
        // RemoveTimer sets it back to zero.
        if (TimerId == 0)
        {
            TimerId = common.TimerUtils.getInstance().setCountdown(int.MaxValue, null, TimerUpdateHandler, 15, 1);
        }
    }
    /// <summary>
    /// 取消定时器
    /// </summary>
    void RemoveTimer()
    {
        if (TimerId > 0)
        {
            common.TimerUtils.getInstance().removeTimer(TimerId);
            TimerId = 0;
        }
    }
    void TimerUpdateHandler(float remainSeconds)
    {
        SendHeartbeatToGuard();
    }
    /// <summary>
    /// 发送心跳消息给进程守卫
    /// 1.如果进程被关闭,那么需要尝试重新启动进程
    /// 2.如果向进程发送心跳消息失败,需要尝试重启
    /// 3.向进程守卫发送心跳,通知它当前进程的Id
    /// </summary>
    void SendHeartbeatToGuard(bool logWhenSucc = false)
    {
        if (GuardProcess != null)
        {
            //进程被关闭,则尝试重启进程
            if (GuardProcess.HasExited)
            {
                // The field is cleared before the restart coroutine starts, so timer heartbeats
                // during its two-second delay find null and do not schedule a second restart.
                GuardProcess = null;
                StartCoroutine(RestartGuardProcess());
            }
            else//进程存在,则发送心跳消息给进程守卫
            {
                int linkId = Process.GetCurrentProcess().Id;
                // With a current pid of 4321 the guard receives the line "cmd=1 pid=4321".
                string msg = string.Format("cmd={0} pid={1}", 1, linkId);
                bool isSucc = false;
                try
                {
                    // Any exception here, such as a closed pipe, leaves isSucc false and sends
                    // control to the kill-and-restart branch below.
                    GuardProcess.StandardInput.WriteLine(msg);
                    GuardProcess.StandardInput.Flush();
                    isSucc = true;
                    if (logWhenSucc)
                    {
                        Log.Instance.Info("进程守卫连接成功,已发送心跳");
                    }
                }
                catch
                {
                }
                if (!isSucc)
                {
                    Log.Instance.Info("进程守卫连接失败,尝试重启进程守卫");
                    try
                    {
                        // Errors from Kill or Dispose are swallowed so that the restart below is
                        // still scheduled.
                        GuardProcess.Kill();
                        GuardProcess.Dispose();
                        GuardProcess = null;
                    }
                    catch
                    {
                    }
                    StartCoroutine(RestartGuardProcess());
                }
            }
        }
    }
    /// <summary>
    /// 重启守卫进程
    /// </summary>
    IEnumerator RestartGuardProcess()
    {
        // Unlike startup, this skips the check for an existing guard and always launches a new
        // process.
        yield return new WaitForSeconds(2f);
        StartGuardProcess();
        yield return new WaitForSeconds(2f);
        SendHeartbeatToGuard(true);
    }
    void CloseGuardProcess()
    {
        RemoveTimer();
        // The timer is removed first so a heartbeat cannot relaunch the guard while every process
        // with its name is being killed.
        Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(GuardProcessName));
        for (int i = 0; i < processes.Length; i++)
        {
            try
            {
                Log.Instance.Info("关闭进程守卫,Pid:" + processes[i].Id.ToString());
                processes[i].Kill();
            }
            catch
            {
            }
        }
    }
    private void OnDestroy()
    {
        RemoveTimer();
    }
    /// <summary>
    /// 退出应用前关闭ProcessGuard.exe
    /// </summary>
    public static void Kill()
    {
        ProcessGuard guard = FindObjectOfType<ProcessGuard>();
        if (guard != null)
        {
            try
            {
                guard.CloseGuardProcess();
                // Destroying the object runs OnDestroy, whose RemoveTimer call is then a no-op
                // because TimerId is already zero.
                Destroy(guard.gameObject);
            }
            catch (System.Exception err)
            {
                Log.Instance.Info("关闭守卫进程时出错:" + err.Message);
            }
        }
    }
    /// <summary>
    /// 更新应用程序版本前关闭ProcessGuard.exe
    /// </summary>
    public static void ExitForUpdate()
    {
        ProcessGuard guard = FindObjectOfType<ProcessGuard>();
        if (guard != null)
        {
            try
            {
                guard.CloseGuardProcess();
                // The timer is registered again, so heartbeats resume and, if GuardProcess still
                // refers to a killed guard, a later one finds it exited and schedules a relaunch.
                guard.AddTimer();
            }
            catch (System.Exception err)
            {
                Log.Instance.Info("关闭守卫进程时出错:" + err.Message);
            }
        }
    }
}
