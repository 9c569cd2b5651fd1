/*
 * Shows a prompt asking the user to switch to another app, fills it from registration arguments
 * and selects an installed or not-installed state. OnRegister takes the target app name, the alert
 * text and the subject ids, checks for the app in the Windows uninstall registry entries and
 * reports a show event through the course proxy's learning proxy. The close, download and open
 * buttons each report a click with those subject ids. Close hides the window with result 0,
 * download opens a web page and quits, and open launches the executable found by the registry
 * check and quits when a path was found.
 */
using UnityEngine;
using System;

using FairyGUI;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.Runtime;
using VeryFS.Framework.Utility;
using Newtonsoft.Json.Linq;
using SensorsAnalytics;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
	[View("PopupCourseChangeView.Universal", UIPackageCategory.Universal)]
	public class PopupCourseChangeMediator : VeryMediator
	{
		private GTextField mTitle;
		private GRichTextField mDesc;
		private GButton mDownBtn;
		private GButton mCloseBtn;
		private GButton mOpenBtn;
		private Controller mInstallController;
		private Controller mCloseMiddleController;
		private string targetAppName;
		private string alertText;
		/// <summary>
		/// Filled by IsWinInstalled from the matching entry's DisplayIcon value; when it is null or
		/// empty, the open button does nothing.
		/// </summary>
		private string exePath;
		/// <summary>
		/// Subject ids from the third registration argument, sent with every show and click event.
		/// </summary>
		private int[] allSubjects;
		public override string MediatorName { get { return "PopupCourseChangeMediator"; } }
		PopupWindow Window { get { return ViewComponent as PopupWindow; } }
		public override void OnCreate()
		{
			mTitle = Window.contentPane.GetChild("Title").asTextField;
			mDesc = Window.contentPane.GetChild("Desc").asRichTextField;
			mDownBtn = Window.contentPane.GetChild("DownBtn").asButton;
			mCloseBtn = Window.contentPane.GetChild("CloseBtn").asButton;
			mOpenBtn = Window.contentPane.GetChild("OpenBtn").asButton;
			// The installed controller shows page 1 when the app was found and page 0 otherwise,
			// chosen in OnRegister.
			mInstallController = Window.contentPane.GetController("installed");
			mCloseMiddleController = Window.contentPane.GetController("closeMiddle");
			mCloseBtn.onClick.Set(() => {
				var proxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
				proxy.LearningProxy.TrackAppReplaceAppGuideClick(allSubjects, "cancel");
				// Result 0 records the cancel choice on the window before it hides.
				this.Window.result = 0;
				this.Window.Hide();
			});
			mDownBtn.onClick.Set(() => {
				var proxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
				proxy.LearningProxy.TrackAppReplaceAppGuideClick(allSubjects, "download");
				OnDownLoadApp();
			});
			mOpenBtn.onClick.Set(() => {
				var proxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
				proxy.LearningProxy.TrackAppReplaceAppGuideClick(allSubjects, "open");
				OnOpenApp();
			});
		}

		private void OpenWinApp()
		{
			if (!string.IsNullOrEmpty(exePath))
			{
				WindowsTools.OpenExternalProgram(exePath);
				// The application quits only after handing off to the external program.
				UnityEngine.Application.Quit();
			}
		}

		private void OpenAndroidApp()
		{
			AndroidTools.OpenApp(this.targetAppName);
			AndroidTools.CloseSelf();
		}

		private void OpenIPadApp()
		{
		}

		private void DownloadPc()
		{
			UnityEngine.Application.OpenURL("https://d.school-app.example/student");
			UnityEngine.Application.Quit();
		}

		private void DownloadAndroid()
		{
			AndroidTools.OpenMarket(this.targetAppName);
			UnityEngine.Application.Quit();
		}

		private void DownloadIpad()
		{
			UtilityHelper.OpenURL("itms-apps://itunes.apple.com/app/idYOUR_APP_STORE_ID");
			UnityEngine.Application.Quit();
		}

		/// <summary>
		/// Only the Windows launch path runs here; a failure is logged and the application quits
		/// anyway.
		/// </summary>
		private void OnOpenApp()
		{
			try
			{
				OpenWinApp();
			}
			catch (Exception e)
			{
				Debug.LogError("Open App Error:" + e.Message);
				UnityEngine.Application.Quit();
			}
		}

		private void OnDownLoadApp()
		{
			try
			{
				// Any failure while opening the download page is logged, and the application still
				// quits.
				DownloadPc();
			}
			catch (Exception e)
			{
				Debug.LogError("Open DownLoad App Error:" + e.Message);
				UnityEngine.Application.Quit();
			}
		}

		/// <summary>
		/// Scans the 32-bit uninstall entries under HKLM and takes the first whose DisplayName
		/// contains the target name as a substring, so a target "Foo" also matches "Foo Student".
		/// It returns true with exePath set to that entry's DisplayIcon value.
		/// </summary>
		bool IsWinInstalled(ref string exePath)
		{
			string registryKeyPath = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
			using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKeyPath))
			{
				if (key != null)
				{
					foreach (var subkeyName in key.GetSubKeyNames())
					{
						using (var subkey = key.OpenSubKey(subkeyName))
						{
							var displayName = subkey?.GetValue("DisplayName") as string;
							if (!string.IsNullOrEmpty(displayName) && displayName.Contains(this.targetAppName))
							{
								Debug.Log("检测到已安装：" + this.targetAppName);
								// DisplayIcon may be absent, leaving exePath null even though the
								// app counts as installed.
								exePath = subkey?.GetValue("DisplayIcon") as string;
								return true;
							}
						}
					}
				}
			}
			return false;
		}
			
		bool IsMacInstalled()
		{
			string appPath = "/Applications/" + this.targetAppName + ".app";
			return System.IO.Directory.Exists(appPath);
		}

		bool IsAndroidInstalled() 
		{
			return AndroidTools.IsAppInstalled(this.targetAppName);
		}

		bool IsIpadInstalled()
		{
			return false;
		}

		/// <summary>
		/// Any exception from the registry scan, including one from a null target name in Contains,
		/// is logged and counted as not installed.
		/// </summary>
		bool IsInstalled()
		{
			try
		{
				return IsWinInstalled(ref exePath);
		}
			catch (Exception e)
			{
				Debug.LogError("Check App Installed Error:" + e.Message);
				return false;
			}
		}

		public override void OnRegister(object[] args)
		{
			base.OnRegister(args);
			// Expects at least three arguments: app name, alert text and subject ids; a wrong type
			// becomes null through the as cast instead of throwing.
			this.targetAppName = args[0] as string;
			this.alertText = args[1] as string;
			this.allSubjects = args[2] as int[];
			
			this.mDesc.text = this.alertText;
			this.mInstallController.SetSelectedIndex(IsInstalled() ? 1 : 0);
			// closeMiddle starts on page 0 at every registration.
			this.mCloseMiddleController.SetSelectedIndex(0);
			var proxy = VeryFacade.Instance.RetrieveProxy(nameof(CourseProxy)) as CourseProxy;
			proxy.LearningProxy.TrackAppReplaceAppGuideShow(allSubjects);
		}
	}
}
