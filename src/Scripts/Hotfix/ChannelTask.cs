/*
 * Base step for CannelTaskQuene. StartTask resets state and runs the virtual ExecTask without
 * awaiting it, so completion is signalled only through the onExecFinish callback. Subclasses store
 * their result in outObject and end every path with base.ExecTask. That call marks the task
 * finished, copies outObject into resultOutTask's inObject, and reports success when no error was
 * set and Stop was not called.
 */
using System;
using LitJson;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
	public class ChannelTask
	{
		protected object inObject;
		protected object outObject;

		public ChannelTask resultOutTask;

		protected Action<bool> onExecFinish;
		public Action<int> onProgress;
		protected bool stop = false;

		public bool isFinish = false;
		public string errMsg = "";
		public bool isError = false;
		public int errCode = 0;
		
		private float startTime = 0f;
		private float endTime = 0f;

		public ChannelTask(Action<int> t)
		{
			onProgress = t;
		}

		protected void PintOut()
		{
			if (resultOutTask != null)
			{
				resultOutTask.SetInPinValue(outObject);
			}
		}

		public void SetInPinValue(object o)
		{
			inObject = o;
		}

		public object GetOutObject()
		{
			return outObject;
		}

		public void StartTask(Action<bool> t = null)
		{
			onExecFinish = t;
			isFinish = false;
			isError = false;
			stop = false;
			errMsg = "";
			startTime = Time.realtimeSinceStartup;
			ExecTask();
		}

		protected virtual async FSTask<bool> ExecTask()
		{
			try
			{
				isFinish = true;
				PintOut();

				onExecFinish?.Invoke(isFinish && !isError && !stop);
				endTime = Time.realtimeSinceStartup;
				return true;
			}
			catch (Exception e)
			{
				throw;
			}
		}

		public float GetCostTime()
		{
			return endTime - startTime;
		}

		/// <summary>
		/// Stop only raises the flag. Subclasses check it while running, and base.ExecTask then
		/// reports false.
		/// </summary>
		public void Stop()
		{
			stop = true;
		}
	}
}
