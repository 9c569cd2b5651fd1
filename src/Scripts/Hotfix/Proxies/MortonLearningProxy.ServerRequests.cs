/*
 * Fetches and sends server data for a learning session: cached draft lookups, treasure box data,
 * effective-learning percentages, server-side variable calculations, learning-event reporting and
 * quest setup. Values returned by the server are written into server variables through
 * UnitLearningInfo, PopVariables or the player state. Most failures are caught and logged, so a
 * call ends with a null result or with the variables left as they were. Quest learning events are
 * sent in batches read from a cache, and the batch size and timeout change after each send.
 */
using System;
using System.Collections.Generic;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using LitJson;
using Scripts.Application;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix.Proxies
{
	public partial class MortonLearningProxy : ILearningProxy
	{
		/// <summary>
		/// Returns the cached draft for sourceId when useCache is set and an entry exists.
		/// Otherwise it returns null in debug mode, when there is no learning unit, or during a
		/// live course that is not a recording. In every other case it requests the draft. Only a
		/// response with error code 0 is cached, so a failed or null result is requested again on
		/// the next call.
		/// </summary>
		private async FSTask<JsonData> RequestLearningDraft(int sourceId, bool useCache = true)
		{
			JsonData response;
			if (draftDic.ContainsKey(sourceId) && useCache)
			{
				response = draftDic[sourceId];
			}
			else if (IsDebug)
			{
				response = null;
			}
			else
			{
				var learningUnit = AppProxyHandle.GetLearningUnit();
				if (learningUnit == null)
				{
					response = null;
				}
				else if (AppProxyHandle.isInLiveCourse && AppProxyHandle.CurLiveClassInfo != null 
					&& !AppProxyHandle.CurLiveClassInfo.IsRecord)
				{
					response = null;
				}
				else
				{
					try
					{
						var api = WebAPI.Instance;
						// The result is not returned by the call; it is read afterwards from the
						// instance's errorCode and requestedData fields.
						await WebAPI.Instance.RequestCalculusDraft(AppProxyHandle.UserId, learningUnit.subjectId, learningUnit.templateId, learningUnit.classId, learningUnit.unitId, ChapterId, sourceId);
						if (api.errorCode == 0)
						{
							var data = api.requestedData["data"];
							draftDic[sourceId] = data;
							return data;
						}
						else
						{
							api = null;
						}
					}
					catch (Exception e)
					{
						// Only the exception message is logged, and execution falls through to
						// return null.
						HotLog.Error($"RequestCalculusDraft Exception: {e.Message}");
					}

					response = null;
				}
			}

			return response;
		}

		/// <summary>
		/// A non-zero error code and null response data are both turned into exceptions, so a
		/// single catch logs every failure and returns null.
		/// </summary>
		private async FSTask<TreasureBoxData> GetExamTreasureBoxData(string keyName,string businessKey)
		{
			TreasureBoxData response;
			try
			{
				var api = WebAPI.Instance;
                var studentId = AppProxyHandle.UserId;
				var learningUnit = AppProxyHandle.GetLearningUnit();
				await api.RequestTreasureBoxData(studentId, learningUnit.subjectId, learningUnit.classId, learningUnit.unitId, keyName, businessKey);
				if (api.errorCode == 0)
				{
					JsonData responseData = api.requestedData["data"];
					if(responseData != null)
						response = TreasureBoxData.TryParse(responseData);
					else
						throw new Exception("response data is null");
				}
				else
				{
					throw new Exception($"errorCode = {api.errorCode}, errorMsg={api.errorMsg}");
				}
			}
			catch (Exception e)
			{
				Debug.LogErrorFormat("GetExamTreasureBoxData exception : {0}",e.ToString());
				response = null;
			}

			return response;
		}
		//请求课程时的操作点数据
		public async FSTask RequestEffectiveLearningDurationPercentData(Course course, Scene scene)
		{
			// Nothing is reported without an event collector or in debug mode.
			if(_elpEventCollector == null || IsDebug)
				return;
			try
			{
				// An End event for the scene is added before the request context is built.
				AddCommon(EventBuilder.BuildEventJson(EventBuilder.EventType.End, scene.SourceType, scene.SourceId,scene.ParentType, scene.ParentId, scene.GetEventData()),
					EventBuilder.EventType2String(EventBuilder.EventType.End));
				// The tenant defaults to 1. A prepare-course launch argument takes priority.
				// Otherwise, a live course with a room id and class info supplies liveTenantId.
				var tenantId = 1;
				var launchArg = AppModule.LaunchArgument;
				if (launchArg is PrepareCourseArgument php)
				{
					tenantId = php.data.tenantId;
				}
				else if (AppProxyHandle.isInLiveCourse && !string.IsNullOrWhiteSpace(AppProxyHandle.LiveRoomId) && _appProxy.CurLiveClassInfo != null)
				{
					tenantId = _appProxy.CurLiveClassInfo.liveTenantId;
				}
				var context = new EffectiveLearningPercentContext();
				var learningUnit = AppProxyHandle.GetLearningUnit();
				context.chapterId = ChapterId;
				context.unitId = UnitId;
				context.nodeId = course.currentNodeId;
				context.arrangementId = course.id;
				context.sourceId = ActionObject.SourceId;
				context.tenantId = tenantId;
				context.events = _elpEventCollector.ToJsonData();
				var list = course.BuildEffectiveLearningPercentConditions(course.CurrentNode);
				// Each condition is queried in turn. If one query fails, it is logged and skipped,
				// and the rest still run. A null percent leaves that server variable unchanged.
				for (int i = 0; i < list.Length; ++i)
				{
					var query = list[i];
					try
					{
						var percent = await AppProxyHandle.GetEffectivePercentValue(context, query);
						if (percent != null)
						{
							UnitLearningInfo.CreateOrUpdateServerVariable(query.fullName, percent);
						}
					}
					catch (Exception e)
					{
						HotLog.Debug($"[MortonBranch]RequestEffectiveLearningDurationPercentData {query.conditionName} failed, error={e}");
						// 异常的当做0退出
					}
				}
			}
			catch (Exception e)
			{
				// 异常的当做0退出
				HotLog.Debug($"[MortonBranch]RequestEffectiveLearningDurationPercentData failed, error={e}");
			}
		}
		
		/// <summary>
		/// Does nothing in debug mode. Otherwise it asks the server to evaluate the given
		/// expressions for the current chapter, node and action object, then stores each returned
		/// variable under its name.
		/// </summary>
		private async FSTask RequestServerCalculation(Course course, List<string> variables)
		{
			if (IsDebug)
			{
				return;
			}
			var context = new ServerCalculContext();
			context.chapterId = ChapterId;
			context.nodeId = course.currentNodeId;
			context.sourceId = ActionObject.SourceId;
			context.sourceType = ActionObject.SourceType.ToString();
			context.businessKey = ActionObject.BusinessKey;
			context.parameters = new JsonData();
			context.parameters.SetJsonType(JsonType.Object);
			var subjectId = AppProxyHandle.GetLearningSubjectId();
			if (subjectId > 0)
			{
				context.parameters["subjectId"] = subjectId;
			}
			var requestVariables = new JsonData();
			requestVariables.SetJsonType(JsonType.Array);
			// Each name becomes one object, for example ["a","b"] becomes
			// [{"expression":"a"},{"expression":"b"}].
			for (int i = 0; i < variables.Count; ++i)
			{
				requestVariables.Add(new JsonData()
				{
					["expression"] = variables[i],
				});
			}

			context.variables = requestVariables;
			try
			{
				var dic = await AppProxyHandle.GetServerCalcul(context);
				if (dic != null)
				{
					foreach (var variable in dic)
					{
						UnitLearningInfo.CreateOrUpdateServerVariable(variable.name, variable);
					}
				}
			}
			catch (Exception ex)
			{
				HotLog.Debug($"[MortonBranch]RequestServerCalcul {context.variables.ToJson()} failed, error={ex}");
			}
		}

		/// <summary>
		/// During a weekly quest, events go to the quest endpoint only when the quest manager asks
		/// for reporting. Otherwise a default error data is returned and no request is made.
		/// Outside a quest, the normal endpoint is used.
		/// </summary>
		public async FSTask<WebAPI.WebAPIErrorData> MortonSendIdeActionLearningEventListAsync(string data, int timeout)
		{
			if (_appProxy.QuestManager.IsInWeeklyQuest())
			{
				if (_appProxy.QuestManager.NeedReportLearningEvent)
				{
					return await WebAPI.Instance.MortonSendQuestIdeActionLearningEventListAsync(data, timeout);
				}
				return default(WebAPI.WebAPIErrorData);
			}
			return await WebAPI.Instance.MortonSendIdeActionLearningEventListAsync(data, timeout);
		}

		private async FSTask MortonSendQuestLearningEventListAsync(LitJson.JsonData data)
		{
			var eventType = data.ReadString("eventType");
			// A single event is wrapped as a one-element JSON array. The third argument is false
			// only for heartBeat events.
			AddCommon(data, eventType, eventType != "heartBeat");
			var learningEvent = "[" + data.ToJson() + "]";
			await WebAPI.Instance.MortonSendQuestLearningEventListAsync(learningEvent, _sendQuestTimeout);
		}

		/// <summary>
		/// Sends one batch of cached quest events, holding at most _sendQuestRange items.
		/// _sendingQuestLearningEvent stays true while the send runs and is cleared in finally on
		/// every exit path.
		/// </summary>
		async FSTask SendQuestLearningEvent()
		{
			_sendingQuestLearningEvent = true;
			_lastSendQuestLearningEventTime = Time.time;
			_hasQuestWaitTime = 0;
			try
			{
				var reportStart = Time.time;
				var requestItems = UserQuestLearningEventCacheUtil.GetRangeData(_sendQuestRange);
				// With an empty cache, the method returns without a request and without changing
				// the range.
				if (requestItems.Count < 1)
				{
					_sendingQuestLearningEvent = false;
					return;
				}
				// The items are joined as raw JSON text, for example items a, b, c produce
				// "[a,b,c]", so each cached item must already be valid JSON.
				string learningData = "[";
				for (int i = 0; i < requestItems.Count - 1; i++)
				{
					learningData += $"{requestItems[i]},";
				}
				learningData += requestItems[requestItems.Count - 1] + "]";
				var (errorCode, errorMsg) = await WebAPI.Instance.MortonSendQuestLearningEventListAsync(learningData, _sendQuestTimeout);
				// The elapsed time is converted from seconds to milliseconds. For example, 0.35 s
				// gives 350.
				var reportTime = (int)((Time.time - reportStart) * 1000);
				RecordDelay(reportTime);
				if (errorCode == 0)
				{
					// Items are removed from the cache only after they are accepted. The range
					// then grows by one per success up to 10, for example 3 becomes 4, and the
					// timeout is set back to 20.
					UserQuestLearningEventCacheUtil.PopRangeData(requestItems.Count);
					if (_sendQuestRange < 10)
					{
						// 开始正向收敛
						_sendQuestRange += 1;
						_sendQuestTimeout = 20;
						Debug.LogFormat("lisi--- send quest learning event success range change to {0}", _sendQuestRange);
					}
				}
				else if (errorCode == 1100 || errorCode == 1001)
				{
					Debug.LogWarningFormat("lisi--- send {0} has error {1}", learningData, errorMsg);
					// For these two codes the batch is dropped rather than retried, and the error
					// is tracked.
					UserQuestLearningEventCacheUtil.PopRangeData(requestItems.Count);
					TrackIdeStageCommonWithParams("coding_morton_httpRequestError", new Dictionary<string, object>
					{
						{"httpStatus", errorCode}, {"errorCode", errorCode}, {"errorMsg", errorMsg}
					});
				}
				else
				{
					// 开始强制收敛到1事件
					if (_sendQuestRange > 1)
					{
						Debug.LogFormat("lisi--- send learning event fail range change from {0} to 1", _sendQuestRange);
						_sendQuestRange = 1;
						_sendQuestTimeout = 40;
						TrackIdeStageCommonWithParams("coding_morton_httpRequestError", new Dictionary<string, object>
						{
							{"httpStatus", errorCode}, {"errorCode", errorCode}, {"errorMsg", errorMsg}
						});
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogWarningFormat("lisi--- SendQuestLearningEvent has e {0} with stack {1}", e.Message, e.StackTrace);
			}
			finally
			{
				_sendingQuestLearningEvent = false;
			}
		}

		/// <summary>
		/// Loads the current unit's summary and learning info, then each other unit's, one unit at
		/// a time. Learning info is written into server variables and player state. A unit is added
		/// to the summary list only when its summary is non-null; its learning info may still be
		/// null. In a weekly quest level, ids and the branch path node come from the prepare-course
		/// argument. All unit summaries are stored together at the end.
		/// </summary>
		public async FSTask QuestInitialization(CourseProxy proxy, int unitId)
		{
			var otherUnits = new List<OtherUnitVarDef>();
		    var appProxy = AppProxy.Instance;
		    var userId = appProxy.QuestManager.QuestStudentId;
			var otherUnitList = AppProxyHandle.GetOtherUnitIdAndTemplateIdFromPrepareCourseArgument();
			var launchArg = AppModule.LaunchArgument;
			var php = launchArg as PrepareCourseArgument;

			var currentUnitCourseSummary = await proxy.GetCourseSummary(unitId, appProxy.QuestManager.QuestCourseId, userId.ToInt32(), CourseProxy.DefaultCurrentUnitApplicationId);
			var currentUnitLearningInfo = await proxy.GetUnitLearningInformation(unitId, appProxy.QuestManager.QuestCourseId, CourseProxy.DefaultCurrentUnitApplicationId);
		    if (currentUnitLearningInfo != null)
		    {
			    PopVariables.CreateOrUpdateServerVariables(currentUnitLearningInfo.metadata.ToJson());
			    // currentUnitLearningInfo is used here under the same null check.
			    proxy.PlayerState.SetValue<int>(QuestVariables.HasWatchedTutorialOfLevel.FullName, currentUnitLearningInfo.HasWatchedTutorialOfLevel);
			    proxy.PlayerState.SetValue<int>(QuestVariables.JigsawResult.FullName, currentUnitLearningInfo.JigsawResult);
		    }
			if(currentUnitCourseSummary != null) 
				OtherUnitVarDef.CreateOrUpdateCourseSummary(unitId, currentUnitCourseSummary);
			if(currentUnitCourseSummary != null)
				otherUnits.Add(new OtherUnitVarDef(OtherUnitVarDef.UNIT, unitId, currentUnitCourseSummary,currentUnitLearningInfo));
			if (otherUnitList != null)
			{
				foreach (var unit in otherUnitList)
				{
					// Other units request the course summary with application id 0. The current
					// unit uses CourseProxy.DefaultCurrentUnitApplicationId.
					var otherUnitCourseSummary = await proxy.GetCourseSummary(unit.unitId, appProxy.QuestManager.QuestCourseId, userId.ToInt32(), 0);
					var otherUnitLearningInfo = await proxy.GetUnitLearningInformation(unit.unitId, appProxy.QuestManager.QuestCourseId);
					if (otherUnitCourseSummary != null)
					{
						OtherUnitVarDef.CreateOrUpdateCourseSummary(unit.unitId, otherUnitCourseSummary);
						otherUnits.Add(new OtherUnitVarDef(OtherUnitVarDef.UNIT, unit.unitId, otherUnitCourseSummary, otherUnitLearningInfo));
					}
				}
			}

			//只拿周任务课程总结数据(其他的无所谓)
			if (InWeeklyQuestLevel)
			{
				if (php != null)
				{
					PopVariables.CreateOrUpdateServerVariable(QuestVariables.ApplicationId, php.data.applicationId);
					PopVariables.CreateOrUpdateServerVariable(QuestVariables.TenantId, php.data.tenantId);
					PopVariables.CreateOrUpdateServerVariable(QuestVariables.CourseId, php.data.courseId);
					if (php.data.scene != null && php.data.scene.ContainsKey("pathNodeId"))
					{
						var pathNodeId = php.data.scene["pathNodeId"];
						PopVariables.CreateOrUpdateServerVariable(QuestVariables.BranchPathNodeId, pathNodeId);
					}
					else
					{
						// Without a pathNodeId in the scene, an existing non-zero value is kept.
						// Only a null or 0 value is replaced with the quest manager's undefined
						// node id.
						var pathNodeId = UnitLearningInfo.GetQuestVariable(QuestVariables.BranchPathNodeId);
						if (pathNodeId == null || pathNodeId == 0)
						{
							PopVariables.CreateOrUpdateServerVariable(QuestVariables.BranchPathNodeId, appProxy.QuestManager.UndefinedBranchPathNodeId);
						}
					}
                    if (php.data.metadata != null)
                    {
                        UnitLearningInfo.VariablesController.LoadVariablesFromMiscellaneousDataString(php.data.metadata.ToJson());
                    }
                }
			}

			OtherUnitVarDef.CreateOrUpdateOtherUnitSummaries(otherUnits);
		}
		
		#region  Protected Property

		/// <summary>
		/// The unit is fetched from the app proxy on every access and is not cached.
		/// </summary>
		UnitItemMoton UnitItem => _appProxy.GetLearningUnit();
		
		/// <summary>
		/// Reads the node id from the player state key "CurrentNodeId".
		/// </summary>
		protected int NodeId => _appProxy.PlayerState.GetValue<int>("CurrentNodeId");

		/// <summary>
		/// 是否是精品教材
		/// </summary>
		protected bool IsEliteMaterial => UnitItem?.isHonor ?? false;

		//是否PK房间
		protected bool IsPKRoom => _appProxy.HomeDataProxy?.isPKRoom ?? false;
		
		/// <summary>
		/// 学习类型
		/// </summary>
		protected int LearningType=>UnitItem?.learningType ?? 0;
		
		/// <summary>
		/// 任何任务都需要上传LearningEvent的条件
		/// </summary>
		private bool NeedReportLearningEvent => !_appProxy.QuestManager.IsInWeeklyQuest() || _appProxy.QuestManager.NeedReportLearningEvent;
		
		#endregion
	}
}
