/*
 * Runs a list of ChannelTask steps one after another, starting each step only after the previous
 * one reports success through its finish callback. One shared index tracks the running step, so
 * Stop, TryAgain and the error getters all act on that step. After a failure the index stays on
 * the failed step, which lets TryAgain rerun it. The owner's callback fires at the end of a run,
 * with true and the last step's output or with false and null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Scripts.Hotfix
{
	public class CannelTaskQuene
	{
		Action<bool, object> onFinishCallback;
		List<ChannelTask> taskList = new List<ChannelTask>();
		private int curIndex = 0;
		
		object curResult = null;
		
		private float startTime = 0f;
		private float endTime = 0f;
		
		public CannelTaskQuene(Action<bool, object> c)
		{
			onFinishCallback = c;
		}

		public void AddTask(ChannelTask t)
		{
			taskList.Add(t);
		}

		/// <summary>
		/// An out-of-range index is logged and ignored, and no callback fires. An empty list
		/// behaves the same way, so there StartTask never calls back. The start time is not reset
		/// here, so after a retry GetCostTime still counts from StartTask.
		/// </summary>
		public void GoToTask(int i)
		{
			if (i >= taskList.Count || i < 0)
			{
				Debug.LogError("Channel Task outSide Index!");
				return;
			}
			curIndex = i;
			ExecTask();
		}
		
		public void StartTask()
		{
			startTime = Time.realtimeSinceStartup;
			curIndex = 0;
			ExecTask();
		}
		
		public void Stop()
		{
			if(curIndex >= 0 && curIndex< taskList.Count)
				taskList[curIndex].Stop();
		}
		public void TryAgain()
		{
			GoToTask(curIndex);
		}

		public string GetErrorInfo()
		{
			if (curIndex >= 0 && curIndex < taskList.Count)
			{
				return taskList[curIndex].errMsg;
			}
			
			return "";
		}

		public int GetErrCode()
		{
			if (curIndex >= 0 && curIndex < taskList.Count)
			{
				return taskList[curIndex].errCode;
			}
			
			return 0;
		}

		public ChannelTask GetCurrentTask()
		{
			if (curIndex >= 0 && curIndex < taskList.Count)
			{
				return taskList[curIndex];
			}
			
			return null;
		}

		private void OnExecFinish()
		{
			endTime = Time.realtimeSinceStartup;
		}

		public float GetCostTime()
		{
			return endTime - startTime;
		}
		
		private void ExecTask()
		{
			if (curIndex >= 0 && curIndex < taskList.Count)
			{
				taskList[curIndex].StartTask((t) =>
				{
					if (t)
					{
						curResult = taskList[curIndex].GetOutObject();
						curIndex++;
						if (curIndex >= taskList.Count)
						{
							OnExecFinish();
							onFinishCallback?.Invoke(true, curResult);
						}
						else
						{
							ExecTask();
						}
					}
					else
					{
						OnExecFinish();
						onFinishCallback?.Invoke(false, null);
					}
				});
			}
		}
	}
}
