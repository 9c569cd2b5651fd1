using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;

public class UpdateApkHelper
{
    /// <summary>
    /// Reads Build.VERSION.SDK_INT through JNI.
    /// </summary>
    public static int GetSDKInt()
    {
        using (var version = new AndroidJavaClass("android.os.Build$VERSION"))
        {
            return version.GetStatic<int>("SDK_INT");
        }
    }

    public static async FSTask<string> DownloadApk(string url)
    {
        var result = UnityWebRequest.Get(url);
        // The returned task is not awaited; the loop below polls the request's state instead.
        var op = result.SendWebRequest().AsTask();
        var localPath = "";
        // The loop runs only while the request is in progress or has succeeded. On a connection or
        // protocol error it exits with an empty path, and nothing is installed.
        while (result.result == UnityWebRequest.Result.InProgress ||
               result.result == UnityWebRequest.Result.Success)
        {
            if (result.isDone || result.downloadProgress >= 1)
            {
                //完成写入
                localPath = Path.Combine(Application.persistentDataPath, "new.apk");
                File.WriteAllBytes(localPath, result.downloadHandler.data);
                // The install result is ignored; the path is returned even when the installer
                // fails to open.
                InstallApp(localPath);
                break;
            }

            Debug.LogFormat("percent {0}", result.downloadProgress);
            await FSTask.Delay(5);
        }

        // The request is disposed only after the bytes have been written, since the download
        // handler's data is read above.
        result.Dispose();
        return localPath;
    }

    /// <summary>
    /// 弹出系统安装界面
    /// </summary>
    /// <param name="apkPath"></param>
    public static bool InstallApp(string apkPath)
    {
        try
        {
            Debug.Log(apkPath);
            int sdkInt = GetSDKInt();
            if (sdkInt < 24) // android 7.0系统以下安装应用
            {
                AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
                string ACTION_VIEW = intentClass.GetStatic<string>("ACTION_VIEW");
                int FLAG_ACTIVITY_NEW_TASK = intentClass.GetStatic<int>("FLAG_ACTIVITY_NEW_TASK");
                AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", ACTION_VIEW);
                AndroidJavaObject file = new AndroidJavaObject("java.io.File", apkPath);
                AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");

                AndroidJavaObject uri = uriClass.CallStatic<AndroidJavaObject>("fromFile", file);
                intent.Call<AndroidJavaObject>("setDataAndType", uri, "application/vnd.android.package-archive");
                intent.Call<AndroidJavaObject>("addFlags", FLAG_ACTIVITY_NEW_TASK);
                // Pins the intent to that specific package installer activity.
                intent.Call<AndroidJavaObject>("setClassName", "com.android.packageinstaller",
                    "com.android.packageinstaller.PackageInstallerActivity");

                AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject acticity = player.GetStatic<AndroidJavaObject>("currentActivity");
                acticity.Call("startActivity", intent);
                return true;
            }
            else// android 7.0系统及以上安装应用
            {
                return InstallAppAbove24(apkPath);
            }
        }
        catch (Exception e)
        {
            // Only the stack trace is logged, and the method falls through to return false.
            Debug.LogError(e.StackTrace);
        }

        return false;
    }

    private static bool InstallAppAbove24(string apkPath)
    {
        bool isSucceed = false;
        try
        {
            //获取当前Unity的acticity
            AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject objActivity = player.GetStatic<AndroidJavaObject>("currentActivity");

            //获取上下文对象
            AndroidJavaObject context = objActivity.Call<AndroidJavaObject>("getApplicationContext");
            //获取包名
            string packageName = context.Call<string>("getPackageName");

            // getUriForFile needs a FileProvider declared in the manifest with this exact
            // authority. Otherwise it throws, and the method returns false.
            string authority = packageName + ".fileprovider";

            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            string ACTION_VIEW = intentClass.GetStatic<string>("ACTION_VIEW");
            AndroidJavaObject intent = new AndroidJavaObject("android.content.Intent", ACTION_VIEW);

            int FLAG_ACTIVITY_NEW_TASK = intentClass.GetStatic<int>("FLAG_ACTIVITY_NEW_TASK");
            // The read grant lets the installer open the content URI it receives.
            int FLAG_GRANT_READ_URI_PERMISSION = intentClass.GetStatic<int>("FLAG_GRANT_READ_URI_PERMISSION");

            //app下载的位置
            AndroidJavaObject file = new AndroidJavaObject("java.io.File", apkPath);
            AndroidJavaClass fileProvider = new AndroidJavaClass("androidx.core.content.FileProvider");

            //转换File url   content://包名.fileprovider/files/xxx.apk
            AndroidJavaObject uri =
                fileProvider.CallStatic<AndroidJavaObject>("getUriForFile", context, authority, file);
            intent.Call<AndroidJavaObject>("setDataAndType", uri, "application/vnd.android.package-archive");
            intent.Call<AndroidJavaObject>("addFlags", FLAG_ACTIVITY_NEW_TASK);
            intent.Call<AndroidJavaObject>("addFlags", FLAG_GRANT_READ_URI_PERMISSION);

            objActivity.Call("startActivity", intent);
            isSucceed = true;
        }
        catch (Exception e)
        {
            isSucceed = false;
            Debug.LogError(e.StackTrace);
        }

        return isSucceed;
    }
}
