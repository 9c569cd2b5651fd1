/*
 * Second stage after online compile: it takes the OnlineCompileResult from inObject, downloads
 * each compiled file's bytes in order and outputs them as a list of HardwareBinFileInfo. Progress
 * runs from 0 to 100 across all files, and the stop flag is handed to the download as a predicate.
 * Every exit, success or failure, ends by awaiting base.ExecTask, so the finish callback fires and
 * the queue learns the outcome.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Scripts.Application;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
	public class ChannelDownloadBinTask : ChannelTask
	{
		public ChannelDownloadBinTask(Action<int> t) :base(t)
		{
		}

		protected override async FSTask<bool> ExecTask()
		{
			try
			{
				
				OnlineCompileResult result = inObject as OnlineCompileResult;
				List<HardwareBinFileInfo> fileInfos = new List<HardwareBinFileInfo>();
				onProgress?.Invoke(0);
				if (!result.isSuccess || !result.isFinish)
				{
					onProgress?.Invoke(100);
					errMsg = result.errorMessage;
					errCode = result.errorCode;
					isError = true;
					JsonData jd = new JsonData();
					jd["style"] = 2;
					jd["desc"] = "获取文件失败，请重试";
					jd["title"] = "";
					jd["tip"] = "";
					VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE",jd);
					
					await base.ExecTask();
					return false;
				}
				
				for (int i = 0; i < result.GetFileCount(); i++)
				{
					byte[] data = await result.GetCode(i, (c) =>
					{
						// Each file gets an equal share of 0 to 100, computed with integer
						// division. With 4 files, index 1 at 50 percent gives 100/4 + 50/4 = 25 +
						// 12 = 37.
						onProgress?.Invoke(i * 100 / result.GetFileCount() +  c / result.GetFileCount());
					},()=>stop);
					// A missing or empty download fails the whole step, and files fetched earlier
					// are discarded.
					if (data == null || data.Length == 0)
					{
						errMsg = "OSS拉取文件失败";
						errCode = 0;
						isError = true;
						await base.ExecTask();
						return false;
					}
					HardwareBinFileInfo info = new HardwareBinFileInfo(result.GetFileName(i),data );
					fileInfos.Add(info);
					data = null;
					info = null;
				}
				
				onProgress?.Invoke(100);
				
				outObject = fileInfos;

				// Catches a result that reported success but listed no files.
				if (fileInfos == null || fileInfos.Count == 0)
				{
					JsonData jd = new JsonData();
					jd["style"] = 2;
					jd["desc"] = "获取文件失败，请重试";
					jd["title"] = "";
					jd["tip"] = "";
					VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE",jd);
					errMsg = "OSS拉取文件失败";
					errCode = 0;
					isError = true;
					await base.ExecTask();
					return false;
				}
				
				bool ret = await base.ExecTask();
				return ret;
			}
			catch (Exception e)
			{
				throw;
			}
		}
	}
}
