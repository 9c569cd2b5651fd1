/*
 * Answers yes or no questions about the running device on every read of value: whether it is a PC
 * or a pad, and whether a microphone or camera is usable. The suffix of the variable name picks
 * which check runs. Mobile platforms report true for the microphone and camera without looking at
 * any device. Desktop platforms accept the first device whose lower-cased name contains no
 * lower-cased blacklist entry. The constructor turns export off, so these values are never saved
 * or reset on load.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dravilix.Morton3D.Player.Config
{
	/// <summary>
	/// 设备变量
	/// 设备类型，分为：电脑端、平板端和手机端
	/// 
	/// 共4个特殊变量：
	///		var_device_1_PC    		表示当前正在使用电脑，0:否 1:是
	///		var_device_1_Pad   		表示当前正在使用平板，0:否 1:是
	///		var_device_1_Microphone 表示当前正在使用麦克风，0:否 1:是
	///		var_device_1_Camera 	表示当前正在使用摄像头，0:否 1:是
	///									该特殊变量类型采用value方式，表示这个变量只能读不能写
	/// </summary>
	public class DeviceVar : FuncVar
	{
		/// <summary>
		/// Camera names that contain any of these entries, compared in lower case, are not counted
		/// when deciding whether a camera exists.
		/// </summary>
		public static List<string> blackList = new List<string>()
		{
			"OBS Virtual Camera",
		};

		/// <summary>
		/// Microphone names that contain any of these entries, compared in lower case, are not
		/// counted when deciding whether a microphone exists.
		/// </summary>
		public static List<string> microphoneBlackList = new List<string>()
		{
			"Steam Streaming Microphone",
		};

		public DeviceVar(string name) : base(name)
		{
			// With export off, NeedResetOnLoad and ShouldExport both return false for device
			// variables.
			SetExport(false);
		}

		public static void LogDevices()
		{
		}

		/// <summary>
		/// Matches by suffix only, so any prefix works, for example "var_device_1_Pad".
		/// </summary>
		public static bool IsDeviceVar(string name)
		{
			return name.EndsWith("device_1_PC") ||
			 	   name.EndsWith("device_1_Pad") ||
			 	   name.EndsWith("device_1_Microphone") ||
			 	   name.EndsWith("device_1_Camera");
		}

		public override object value
		{
			get
			{
			    if (name.EndsWith("device_1_PC"))
				{
				    // PC and Pad are exact opposites, so every mobile platform, phones included,
				    // reads as Pad.
				    return !UnityEngine. Application.isMobilePlatform;
				}
				else if (name.EndsWith("device_1_Pad"))
				{
				    return UnityEngine.Application.isMobilePlatform;
				}
				else if (name.EndsWith("device_1_Microphone"))
				{
					if (UnityEngine.Application.isMobilePlatform)
					{
						return true;
					}
					else 
					{
						if (Microphone.devices == null)
							return false;

						// Example: for the devices [blacklisted name, "USB Mic"], the first is
						// skipped and the second returns true. If the only device is blacklisted,
						// the loop ends and the result is false.
						for (int i = 0; i < Microphone.devices.Length; i++)
						{
							bool invalid = false;
							for (int j = 0; j < microphoneBlackList.Count; j++)
							{
								if (Microphone.devices[i].ToLower().Contains(microphoneBlackList[j].ToLower()))
								{
									invalid = true;
									break;
								}
							}

							// PC不再需要检测是否有麦克风记录日志
							if (!invalid)
							{
								return true;
							}
						}

						return false;
					}
				} 
				else if (name.EndsWith("device_1_Camera"))
				{
					if (UnityEngine.Application.isMobilePlatform)
					{
						return true;
					}
					else 
					{
						if (WebCamTexture.devices == null)
							return false;

						for (int i = 0; i < WebCamTexture.devices.Length; i++)
						{
							bool invalid = false;
							for (int j = 0; j < blackList.Count; j++)
							{
								if (WebCamTexture.devices[i].name.ToLower().Contains(blackList[j].ToLower()))
								{
									invalid = true;
									break;
								}
							}

							if (!invalid)
							{
								return true;
							}
						}

						return false;
					}	
				}

			    // A name that matches none of the four suffixes reads false.
			    return false;
			}
		}
	}
}
