/*
 * Runs a local compile service process for the app. It resolves paths under a LocalCC folder
 * beside the Unity data folder, starts and stops a GoServiceClient, and writes helper files.
 * Callers run StartService and then check isLocalCCReady, which needs both the start result flag
 * and a ready client with a port. The instance is a lazily created singleton. The environment file
 * and the PlayerPrefs check do not depend on the service state.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using FairyGUI;
using Newtonsoft.Json;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;



public class LocalCCManager
{
    /// <summary>
    /// These two progress weights add up to 1.0.
    /// </summary>
    public const float DownloadProgressWeight = 0.6f;
    public const float UnzipProgressWeight = 0.4f;
    public string _serviceExePath = null;
    /// <summary>
    /// True only when the last start reported success and the client is ready. StopService clears
    /// the flag first, so this turns false at once, whatever the client reports.
    /// </summary>
    public bool isLocalCCReady => isLocalServiceValid && ServicePort != -1;

    public bool isLocalServiceValid { get; private set; }

    private static LocalCCManager _instance;
    /// <summary>
    /// Created on the first read of Instance and reused afterwards. The constructor is private, so
    /// this is the only way to get an instance.
    /// </summary>
    public static LocalCCManager Instance => _instance ?? (_instance = new LocalCCManager());

    // 编译服务管理
    public GoServiceClient? service;
    /// <summary>
    /// -1 marks that there is no usable port. It is returned while service is null or not ready.
    /// </summary>
    public int ServicePort => service is { IsReady: true } ? service.Port : -1;

    #region URL 和路径配置

    /// <summary>
    /// Parent folder of Application.dataPath, made absolute by GetFullPath. Every LocalCC path
    /// below is built from it.
    /// </summary>
    public static string basePath => System.IO.Path.GetFullPath(System.IO.Path.Combine(UnityEngine.Application.dataPath, ".."));

    public static string localCCRootPath => System.IO.Path.Combine(basePath, "LocalCC");
    public static string localCCEnvFilePath => Path.Combine(localCCRootPath, "localcc_env_bin.txt");

    public static string localCCPidFilePath => Path.Combine(localCCRootPath, "pid.txt");



    public string ServiceExePath
    {
        get
        {
            // The path is built once and cached, so WebAPI.IsTesting at first access fixes the
            // test or normal executable name. Later changes to that flag do not switch the
            // executable.
            if (string.IsNullOrEmpty(_serviceExePath))
            {
                var prefix = WebAPI.IsTesting ? "cppbuild_test" : "cppbuild";
                _serviceExePath = System.IO.Path.Combine(basePath, "LocalCC", prefix + ".exe");
            }
            return _serviceExePath;
        }
    }

    #endregion
    private LocalCCManager()
    {
        
    }

    #region 后台服务管理
    public async Task StartService()
    {
        UnityEngine.Debug.Log("[Local CC] 开始启动本地编译环境");
        
        // 检查 GO 服务可执行文件是否存在
        if (!System.IO.File.Exists(ServiceExePath))
        {
            isLocalServiceValid = false;
            UnityEngine.Debug.LogError("[Local CC] 服务可执行文件不存在: " + ServiceExePath);
            return;
        }

        // 初始化服务管理器（如果还没有初始化）
        if (service == null)
        {
            UnityEngine.Debug.Log("[Local CC] 初始化服务");
            service = new GoServiceClient(ServiceExePath, "port.txt");
        }

        // 如果服务已经在运行，先停止旧的服务（可能是旧版本的）
        if (service?.IsReady ?? false)
        {
            UnityEngine.Debug.Log("[Local CC] 终止过期服务");
            isLocalServiceValid = false;
            StopService();
            await Task.Delay(2000);
        }

        try
        {
            // The flag is cleared before starting, so readers see not ready for the whole start
            // wait. It only becomes true from the StartAndWaitReady result.
            isLocalServiceValid = false;
            try
            {
                // 写 pid.txt 供后续识别
                WritePidFile();

                UnityEngine.Debug.Log("[Local CC] 开始启动服务进程: " + ServiceExePath);
                isLocalServiceValid = await service.StartAndWaitReady(10000);
                if (isLocalServiceValid)
                {
                    UnityEngine.Debug.Log($"[Local CC] 服务启动成功，端口: {ServicePort}");
                }
                else
                {
                    UnityEngine.Debug.LogError("[Local CC] 服务启动失败");
                }
            }
            catch (System.Exception ex)
            {
                isLocalServiceValid = false;
                UnityEngine.Debug.LogError("[Local CC] 服务启动异常 " + ex.Message);
            }
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError("[Local CC] 服务启动异常: " + ex.Message);
        }
    }

    public void StopService()
    {
        // Cleared before stopping, so isLocalCCReady is false from this point even while the
        // client still counts as ready.
        isLocalServiceValid = false;
        if (service != null)
        {
            UnityEngine.Debug.Log("[Local CC] 停止服务");
            service?.Stop();
            
        }
    }
    #endregion

    #region 环境目录与文件
    public bool WriteEnvFile(string evnPath)
    {
        try
        {
            if (!Directory.Exists(localCCRootPath))
            {
                Directory.CreateDirectory(localCCRootPath);
            }
            // A null path is written as an empty file. UTF8Encoding(false) writes no byte order
            // mark, so the file holds only the text. Any IO failure is logged and returned as
            // false instead of thrown.
            File.WriteAllText(localCCEnvFilePath, evnPath??string.Empty, new UTF8Encoding(false));
            UnityEngine.Debug.Log("[Local CC] 环境文件写入成功: " + localCCEnvFilePath + ", content: " + evnPath);
            return true;
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError($"[Local CC] 环境文件写入失败: {ex}");
            return false;
        }
    }

    public void WritePidFile()
    {
        try
        {
            // Writes the id of this running process. Failures are only logged, so StartService
            // goes on even when the file cannot be written.
            var pid = Process.GetCurrentProcess().Id;
            var pidFilePath = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, localCCPidFilePath);
            System.IO.File.WriteAllText(pidFilePath, pid.ToString());
            UnityEngine.Debug.Log($"[Local CC] PID 已写入: {pidFilePath}  PID={pid}");
        }
        catch (System.Exception ex)
        {
            UnityEngine.Debug.LogError($"[Local CC] 写入 PID 失败: {ex}");
        }
    }

        public bool IsLocalCCEnvironmentReady()
    {
        // Both keys default to False. The result is true only when the enable key was stored as
        // True and the forbid key is absent or False.
        return UnityEngine.PlayerPrefs.GetInt(PlayerPrefsKeyDef.IsLocalCCEnvironmentEnable,(int)BoolValue.False)
            == (int)BoolValue.True && UnityEngine.PlayerPrefs.GetInt(PlayerPrefsKeyDef.IsForbidLocalCCEnvironment, (int)BoolValue.False) == (int)BoolValue.False;
    }
    #endregion
}
