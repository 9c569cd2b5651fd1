/*
 * Sends an online compile request with the OnlineCompileOption from inObject, then polls the web
 * API and outputs an OnlineCompileResult for the next step. Four cases set errMsg, errCode and
 * isError: a failed request, a failed query, an unsuccessful result and a non-zero compile result.
 * All of these except the failed query also send an EVT_ONLINE_COMPILE_STYLE notification. Each
 * path finishes through base.ExecTask, which reports success only when no error was set and Stop
 * was not called.
 */
using System;
using LitJson;
using Scripts.Application;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
	public class ChannelOnlineCompileTask : ChannelTask
	{
		public int PreLineCount;
		public int CodeLineCount;
		public ChannelOnlineCompileTask(Action<int> t) :base(t)
		{
		}

		protected override async FSTask<bool> ExecTask()
		{
			try
			{
				//开始组装数据
				OnlineCompileOption option = inObject as OnlineCompileOption;
				onProgress?.Invoke(0);
				await WebAPI.Instance.StartOnlineCompile(option);
				OnlineCompileResult result = new OnlineCompileResult();
				result.option = option;
				if (WebAPI.Instance.errorCode != 0 )//发送编译请求失败
				{
					result.isSuccess = false;
					result.errorCode = WebAPI.Instance.errorCode;
					result.errorMessage = "编译请求发送失败";
					onProgress?.Invoke(100);
					outObject = result;
					isError = true;
					errMsg = "编译请求发送失败";
					errCode = WebAPI.Instance.errorCode;
					
					JsonData jd = new JsonData();
					jd["style"] = 2;
					jd["desc"] = "代码编译失败，请重试";
					jd["title"] = "";
					jd["tip"] = "";
					VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE",jd);
					await base.ExecTask();
					return false;
				}
				
				// The session key from the request response identifies the job in every later
				// query.
				result.sessionKey = WebAPI.Instance.requestedData["data"]["sessionKey"].ToString();
				int i = 1;
				// Polls at most 30 times, one second apart, and leaves early when the result is
				// finished or Stop is called. Progress rises as i*100/30, for example 3 after the
				// request and 6 after the first query.
				int maxQuery = 30;
				onProgress?.Invoke( i * 100 / 30);
				
				while (maxQuery > 0 && !stop)
				{
					//查询结果
					await WebAPI.Instance.GetOnlineCompileResult(result.sessionKey);
					i++;
					// Error code 500001 is not treated as a failure. The response is parsed like a
					// normal one, and polling continues while the result is unfinished.
					if (WebAPI.Instance.errorCode != 0 && WebAPI.Instance.errorCode != 500001)//查询结果失败
					{
						result.isSuccess = false;
						result.errorCode = WebAPI.Instance.errorCode;
						result.errorMessage = WebAPI.Instance.requestedData["errMsg"].ToString();
						outObject = result;
						isError = true;
						errMsg = result.errorMessage;
						errCode = WebAPI.Instance.errorCode;
						await base.ExecTask();
						return false;
					}
					else
					{
						result.PraseJson(WebAPI.Instance.requestedData);
						if (!result.isFinish)
						{
							onProgress?.Invoke(i * 100 / 30);
							//延时1秒再查询
							await FSTask.Delay(1000);
							
							maxQuery--;
						}
						else
						{
							onProgress?.Invoke( 100);
							break;
						}
					}
				}

				outObject = result;
				if(!result.isSuccess)
				{
					JsonData jd = new JsonData();
					jd["style"] = 2;
					jd["desc"] = result.errorMessage;
					jd["title"] = "";
					jd["tip"] = "";
					VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE",jd);
					errMsg = result.errorMessage;
					errCode = result.errorCode;
					isError = true;
					await base.ExecTask();
					return false;
				}
				
				
				// Compiler errors are shown with style 3 and a title. The text is rewritten by
				// CovertError using PreLineCount and CodeLineCount.
				if (result.compileResult != 0) //编译结果非0，编译报错
				{
					//存在编译报错
					JsonData jd = new JsonData();
					jd["style"] = 3;
					jd["desc"] = OnlineCompileErrorParse.Instance.CovertError(result.compileError, PreLineCount, CodeLineCount);
					jd["title"] = "错误提示";
					jd["tip"] = "";
					VeryFacade.Instance.SendNotificationImmediately("EVT_ONLINE_COMPILE_STYLE",jd);
					errMsg = result.compileError;
					errCode = result.errorCode;
					isError = true;
					await base.ExecTask();
					return false;
				}

				
				onProgress?.Invoke(100);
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
