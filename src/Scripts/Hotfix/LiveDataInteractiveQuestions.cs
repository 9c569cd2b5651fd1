/*
 * Relays interactive quiz messages to the app proxy and keeps the quiz version. UpdateLiveData
 * picks a handler by message type. Heartbeats refresh quiz info, status messages are only logged,
 * and all other types update quiz info and broadcast strategy from the response. Then, for every
 * type, it stores the payload's "version" and passes the payload to the proxy's big-class
 * small-group update before the base update. statusDic and GetStatus translate
 * LiveDataInteractiveStatus values into the status strings used by these messages.
 */
namespace Scripts.Hotfix  {
	using Common;
	using LitJson;
	using VeryFS.Framework.App;
	using System.Collections.Generic;
	using UnityEngine;

	/// <summary>
	/// 实景问答
	/// </summary>
	public class LiveDataInteractiveQuestions : LiveDataBase {
		/// <summary>
		/// Keyed by the integer value of LiveDataInteractiveStatus; 0 maps to an empty string. Keys
		/// are not in numeric order, but lookup is unaffected. Names such as quizWorksShow,
		/// quizScene, quizSingleNodeName and quizBranchName have no entry.
		/// </summary>
		public static readonly Dictionary<int, string> statusDic = new Dictionary<int, string>() {
			{ 0, "" },
			{ 1, quizProcessingStatusName },
			{ 2, quizEndStatusName },
			{ 3, quizCommitStatusName },
			{ 4, quizScreenshotStatusName },
			{ 5, quizScreenshotRespStatusName },
			{ 6, quizResultUpdateStatusName },
			{ 7, quizDetail },
			{ 8, quizReload },
			{ 11, quizStartBranch },
			{ 12, quizStopBranch },
			{ 9, quizStartScene },
			{ 10, quizStopScene },
		};

		public const string quizProcessingStatusName = "start"; //提问答题进行中状态
		public const string quizEndStatusName = "stop"; //提问答题结束状态
		public const string quizCommitStatusName = "commit"; //提问答题提交回执状态
		public const string quizScreenshotStatusName = "screenshot"; //截屏状态
		public const string quizScreenshotRespStatusName = "screenshotResp"; //截屏回执状态
		public const string quizResultUpdateStatusName = "resultUpdate"; //结果更新状态
		public const string quizWorksShow = "worksShow"; //结果更新状态 长期字段

		public const string quizDetail = "quizDetail";//题目详情

		public const string quizStartBranch = "startBranch";//开啟分支
		public const string quizStopBranch = "stopBranch";//停止分支活动
		public const string quizReload = "reload";
		public const string quizStartScene = "startScene";//开启分支的剧本片段活动
		public const string quizStopScene = "stopScene";//停止分支的剧本片段活动
		public const string quizScene = "scene";

		public const string quizSingleNodeName = "singleNode"; //单点
		public const string quizBranchName = "branch"; //多点

		protected bool log;

		public static string GetStatus(LiveDataInteractiveStatus status) {
			// Unmapped values yield an empty string, the same as status 0, so callers cannot tell
			// the two apart.
			return statusDic.ContainsKey((int)status) ? statusDic[(int)status] : "";
		}

		/// <summary>
		/// log only switches the Debug.Log output of the three handlers below.
		/// </summary>
		public LiveDataInteractiveQuestions(bool log) {
			this.log = log;
		}

		public LiveDataInteractiveQuestions(string _version, bool log) : base(_version) {
			this.log = log;
		}

		//错误信息
		public override void OnErrorMsg(JsonData _json) {
			base.OnErrorMsg(_json);
		}

		public override void UpdateLiveData(Common.Msg _msg, LitJson.JsonData _expand) 
		{
			if(_expand == null)return;

			switch (_msg.MsgType) {
				case MsgType.Heartbeat:
					HeartBeatUpdate(_msg, _expand);
					break;
				case MsgType.Status:
					StatusUpdate(_msg, _expand);
					break;
				default:
					DefaultUpdate(_msg, _expand);
					break;
			}

			//提问答题 数据 是否有效 版本号： 活动期间版本号保持不变
			long _version = _expand.ReadLong("version", 0L);
			// Set after the type handler runs, so during dispatch Version still holds the previous
			// message's value; a missing version becomes "0".
			Version = string.Format("{0}", _version);
			_appProxy.UpdateBigClassSmallGroupMsg(_expand);
			base.UpdateLiveData(_msg, _expand);
		}

		//心跳更新
		private void HeartBeatUpdate(Common.Msg _msg, LitJson.JsonData _expand) {

            _appProxy.UpdateQuizInfoByHeartBeat(_expand);
			if (log) Debug.Log("[Live Course] [LiveDataInteractiveQuestions] Common. Rev Heart Beat. " + _expand.ToJson());
		}

		//状态更新
		private void StatusUpdate(Common.Msg _msg, LitJson.JsonData _expand)
		{
			if (log) Debug.Log("[Live Course] [LiveDataInteractiveQuestions] Common. Rev Status. " + _expand.ToJson());
		}

		//Resp 消息处理
		private void DefaultUpdate(Common.Msg _msg, LitJson.JsonData _expand)
		{
            _appProxy.UpdateQuizInfoByResp(_msg, _expand);
            _appProxy.UpdateBroadcastStrategy(_msg, _expand);
			if (log) Debug.Log("[Live Course] [LiveDataInteractiveQuestions] Common. Rev Default. " + _expand.ToJson());
		}
	}
}
