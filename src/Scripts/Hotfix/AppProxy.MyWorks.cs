/*
 * Fetches a student's submitted works through WebAPI and turns each homework item into a
 * MyWorkShowData, keeping results on this proxy. GetMyWorks refills unitHomeWorkDic grouped by
 * unit id. GetMyWorksNoForClass returns a new dictionary instead, and GetMyWorkCLassDataByClassId
 * fills unitDataDic at most once per user, subject, template and course. SetData parses one item
 * and hands each remark to ParseRemarkData, which downloads voice and image media. The two share
 * the voiceIndex, imageIndex and textIndex fields, which SetData resets per item, so calls to
 * SetData are awaited one after another rather than run together.
 */
using System;
using System.Collections.Generic;
using VeryFS.Framework.Runtime.MVC;
using VeryFS.Framework.App;
using VeryFS.Utilities;
using UnityEngine;
using VeryFS.Utilities.Async;
using FairyGUI;
using LitJson;

namespace Scripts.Hotfix
{
	public partial class AppProxy : VeryProxy, IAppProxyClassCenterHandle
	{
		#region MyWorks RequestMyWorks
		/// <summary>
		/// Builds a JSON object with one entry per subject id, keyed by the id as a string. Each
		/// entry holds the same ccIds array and a unitContentTypeArg map. For example, with
		/// subjectIds {19, 5} and the filter flag on, "19" gets HARDWARE_PROJECT with three
		/// unitShowTypes, SOFT_PROJECT and CONTEST with two, and no STAGE key, while "5" gets all
		/// four keys with three types each.
		/// </summary>
		public async FSTask<LitJson.JsonData> SetNoForClassProjectCCIds(int[] subjectIds, int[] ccIds)
		{
			var ccIdsData = new LitJson.JsonData();
			// Setting the array type up front means an empty ccIds still produces an array value;
			// the one instance is shared by every subject's entry.
			ccIdsData.SetJsonType(LitJson.JsonType.Array);
			foreach (var item in ccIds)
			{
				ccIdsData.Add(item);
			}

			// Awaited once before the loop, so every subject in this call sees the same flag.
			var filterSoftPython = await IsFilterSoftPython();
			var jd = new LitJson.JsonData();
			for (int i = 0; i < subjectIds.Length; i++)
			{
				var vSubjectId = subjectIds[i];

				var unitContentTypes = new LitJson.JsonData();
				unitContentTypes.SetJsonType(LitJson.JsonType.Array);
				unitContentTypes.Add((int)UnitContentType.HardwareProject);
				unitContentTypes.Add((int)UnitContentType.SoftProject);
				unitContentTypes.Add((int)UnitContentType.Contest);

				var softUnitContentTypes = new LitJson.JsonData();
				softUnitContentTypes.SetJsonType(LitJson.JsonType.Array);
				softUnitContentTypes.Add((int)UnitContentType.SoftProject);
				softUnitContentTypes.Add((int)UnitContentType.Contest);
					
				var unitContentTypeArg = new LitJson.JsonData();
				// Only subject 19 with the flag on takes this branch: HardwareProject is dropped
				// from the soft and contest types, and STAGE is left out.
				if (vSubjectId == 19 && filterSoftPython)
				{
					var typeArg1 = new LitJson.JsonData();
					typeArg1["unitShowTypes"] = unitContentTypes;
					unitContentTypeArg["HARDWARE_PROJECT"] = typeArg1;

					var softTypeArg = new LitJson.JsonData();
					softTypeArg["unitShowTypes"] = softUnitContentTypes;
					unitContentTypeArg["SOFT_PROJECT"] = softTypeArg;
					// SOFT_PROJECT and CONTEST point at the same JsonData instance.
					unitContentTypeArg["CONTEST"] = softTypeArg;
				}
				else
				{
					var typeArg = new LitJson.JsonData();
					typeArg["unitShowTypes"] = unitContentTypes; 
					unitContentTypeArg["HARDWARE_PROJECT"] = typeArg;
					unitContentTypeArg["SOFT_PROJECT"] = typeArg;
					unitContentTypeArg["CONTEST"] = typeArg;
					unitContentTypeArg["STAGE"] = typeArg;
				}

				var data = new LitJson.JsonData();
				data["ccIds"] = ccIdsData;
				data["unitContentTypeArg"] = unitContentTypeArg;
				// A repeated subject id overwrites the earlier entry.
				jd[$"{vSubjectId}"] = data;
			}

			return jd;
		}

		/// <summary>
		/// The old contents of unitHomeWorkDic are replaced only when the request succeeds with
		/// error code 0; on failure the previous works and avatar stay as they were.
		/// </summary>
		public async FSTask GetMyWorks(int _subjectId, int[] unitId,int classId,int templateId,int homeworkId,int courseCategoryId,int questionId)
		{
			var r = WebAPI.Instance;
			// The user id comes from the proxy registered in the Facade under this proxy's Name.
			var proxy = (AppProxy)Facade.RetrieveProxy(Name);
			await r.GetCourseWork(proxy.UserId, _subjectId, unitId, classId, templateId, homeworkId, courseCategoryId,questionId);

			if (r.errorCode == 0)
			{
				var data = r.requestedData["data"];
				
				//清空数据
				unitHomeWorkDic.Clear();
				
				teacherAvatar = data.ReadString("teacherAvatar", "");
				var homeworkItems = data["homeworkItems"];
				if (homeworkItems != null)
				{
					for (int i = 0; i < homeworkItems.Count; i++)
					{
						// Items are parsed one at a time, so the shared remark counters are never
						// reset by another item mid-parse.
						var myWork = await SetData(homeworkItems[i]);
						// The response item does not supply the subject, so it is stamped from the
						// argument.
						myWork.subjectId = _subjectId;
						
						if (!unitHomeWorkDic.ContainsKey(myWork.unitId))
						{
							unitHomeWorkDic[myWork.unitId] = new List<MyWorkShowData>();
						}
						
						unitHomeWorkDic[myWork.unitId].Add(myWork);
					}
				}
			}
		}
		
		/// <summary>
		/// Unlike GetMyWorks, this leaves unitHomeWorkDic untouched and returns its own dictionary,
		/// though it still overwrites teacherAvatar. It queries a single unit with template 0,
		/// homework 0 and question -1.
		/// </summary>
		public async FSTask<Dictionary<int,List<MyWorkShowData>>> GetMyWorksNoForClass(int unitId,int classId,int categoryId,int subjectId)
		{
			var resultDic = new Dictionary<int, List<MyWorkShowData>>();
			
			var r = WebAPI.Instance;
			var proxy = (AppProxy)Facade.RetrieveProxy(Name);
			await r.GetCourseWork(proxy.UserId, subjectId, new []{unitId}, classId, 0, 0, categoryId,-1);

			if (r.errorCode == 0)
			{
				var data = r.requestedData["data"];
				
				teacherAvatar = data.ReadString("teacherAvatar", "");
				
				var homeworkItems = data["homeworkItems"];
				
				if (homeworkItems != null)
				{
					for (int i = 0; i < homeworkItems.Count; i++)
					{
						var myWork = await SetData(homeworkItems[i]);
						
						myWork.subjectId = subjectId;

						// For hardware, soft and contest units the key is unitItemType, and unitId
						// is overwritten with it too. For example, a SoftProject work with
						// unitItemType 7 is filed under 7 and reports unitId 7, while any other
						// unit type keeps its own unitId as the key.
						var key = 0;
						if (myWork.unitType == UnitContentType.HardwareProject || myWork.unitType ==  UnitContentType.SoftProject || myWork.unitType == UnitContentType.Contest)
						{
							key = myWork.unitItemType;
							myWork.unitId = key;
						}
						else
						{
							key = myWork.unitId;
						}
						
						if (!resultDic.ContainsKey(key))
						{
							
							resultDic[key] = new List<MyWorkShowData>();
						}

						resultDic[key].Add(myWork);
					}
				}
			}

			return resultDic;
		}
		
		/// <summary>
		/// The dedupe key joins user, subject, template and course with dashes; for example, user
		/// 12, subject 3, template 0 and course 45 give "12-3-0-45". unitIdArr plays no part in the
		/// request or the key.
		/// </summary>
		public async FSTask GetMyWorkCLassDataByClassId(int subjectId,int[] unitIdArr, int templateId,int courseId)
		{
			var r = WebAPI.Instance;
			var proxy = (AppProxy)Facade.RetrieveProxy(Name);
			var haveGetKey = proxy.UserId.ToString() +"-"+subjectId.ToString()+"-"+templateId.ToString()+"-"+courseId.ToString();

			if (!this.haveGetUnitData.Contains(haveGetKey))
			{
				await r.GetCourseWorkByClassIdEx(proxy.UserId, subjectId,templateId,courseId);

				if (r.errorCode == 0)
				{
					var data = r.requestedData["data"];
					// The key is recorded only after a successful response, so a failed request is
					// tried again on the next call.
					this.haveGetUnitData.Add(haveGetKey);
					var infoArr = data["userLevelUnitItems"];

					MyWorkUnitData myWorkUnitData = null;
					for (int i = 0; i < infoArr.Count; i++)
					{
						myWorkUnitData = SetUnitData(infoArr[i]);
						// A unit already cached, perhaps from another course, is replaced by the
						// latest data.
						if (!this.unitDataDic.ContainsKey(myWorkUnitData.unitId))
						{
							this.unitDataDic.Add(myWorkUnitData.unitId, myWorkUnitData);
						}
						else
						{
							this.unitDataDic[myWorkUnitData.unitId] = myWorkUnitData;
						} 
					}                
				}
			}
		}
		
		/// <summary>
		/// Reads one of the course's "userLevelUnitItems": its id and name, whether it is
		/// locked, and its homework state (keys as in the unit items that the course lists).
		/// </summary>
		private MyWorkUnitData SetUnitData(LitJson.JsonData jData)
		{
			var unitData = new MyWorkUnitData();
			unitData.unitId = jData.ReadInt("unitId", 0);
			unitData.unitName = jData.ReadString("name", "");
			unitData.isLocked = jData.ReadBool("lock", false);
			unitData.haveHomework = jData.ReadBool("hasHomework", false);
			unitData.homeworkCommitTime = jData.ReadLong("homeworkCommitTime", 0);
			return unitData;
		}

		/// item数据设置
		public async FSTask<MyWorkShowData> SetData(LitJson.JsonData jData)
		{
			MyWorkShowData info = new MyWorkShowData();
			
			if (jData.ContainsKey("url"))
			{
				info.url = jData.ReadString("url", "");
				// Any url not starting with "https" gets "https:" prefixed, which turns a
				// protocol-relative "//..." value into an https one.
				if (!info.url.StartsWith("https"))
				{
					info.url = "https:" + info.url;
				}
			}
			if (jData.ContainsKey("unitId"))
			{
				info.unitId = jData.ReadInt("unitId", 0);
			}
			if (jData.ContainsKey("chapterId"))
			{
				info.chapterId = jData.ReadInt("chapterId", 0);
			}
			
			
			if (jData.ContainsKey("commitTime"))
			{
				info.commitTime = jData.ReadLong("commitTime", 0);
			}
			
			if (jData.ContainsKey("unitSequence"))
			{
				info.unitSequence = jData.ReadInt("unitSequence", 0);
			}

			if (jData.ContainsKey("questionId"))
			{
				info.questionId = jData.ReadInt("questionId", 0);
			}
			
			if (jData.ContainsKey("finishTime"))
			{
				info.finishTime = jData.ReadLong("finishTime", 0);
			}

			if (jData.ContainsKey("mpurl"))
			{
				info.mpurl = jData.ReadString("mpurl", "");
			}

			if (jData.ContainsKey("homeworkCorrectStatus"))
			{
				info.homeworkCorrectStatus = jData.ReadInt("homeworkCorrectStatus", 0);
			}

			if (jData.ContainsKey("templateId"))
			{
				info.templateId = jData.ReadInt("templateId", 0);
			}

			if (jData.ContainsKey("id"))
			{
				info.id = jData.ReadInt("id", 0);
			}
			
			if (jData.ContainsKey("scoreGrading"))
			{
				// scoreGrading may be present but JSON null, so it is checked before its keys are
				// read.
				if (jData["scoreGrading"] != null)
				{
					if (jData["scoreGrading"].ContainsKey("gradingFlag"))
					{
						info.gradingFlag = jData["scoreGrading"].ReadString("gradingFlag", "");
					}

					if (jData["scoreGrading"].ContainsKey("description"))
					{
						info.description = jData["scoreGrading"].ReadString("description", "");
					}
				}
			}
			if (jData.ContainsKey("questionType"))
			{
				var questionTypeRaw = jData.ReadString("questionType","");
				if(!string.IsNullOrWhiteSpace(questionTypeRaw))
				{
					// Only the part after the first colon is kept. For example, "a:b" and "a:b:c"
					// both give "b", and a value with no colon is used whole.
					var questionTypeArr = questionTypeRaw.Split(":");
					if(questionTypeArr.Length == 1)
					{
						info.questionType = questionTypeRaw;
					}
					else
					{
						info.questionType = questionTypeArr[1];
					}
					// For these four question types the display name comes from customInfo's
					// "title". If parsing customInfo throws or yields null, the url is parsed as
					// JSON for a title instead.
					if (info.questionType == "hardwareScratchDravilix" || info.questionType == "hardware-python" || info.questionType == "PYTHON" || info.questionType == "CPP")
					{
						LitJson.JsonData customInfoDataCopy = null;
						try{
							customInfoDataCopy = LitJson.JsonMapper.ToObject(jData.ReadString("customInfo",""));
						}catch (Exception e){
							HotLog.Error($"CustomInfo parse error={e}");
						}
                        
						if (customInfoDataCopy != null)
						{
							if (customInfoDataCopy.ContainsKey("title"))
							{
								info.unitHardwareQuestionName = customInfoDataCopy.ReadString("title","");
							}
							info.projectExtensionJson = customInfoDataCopy.ReadString("projectExtensionJson","");
							info.projectExtensionJsonMD5 = customInfoDataCopy.ReadString("projectExtensionJsonMD5","");
						}
						else
						{
							LitJson.JsonData urlData = null;
							try{
								urlData = LitJson.JsonMapper.ToObject(jData.ReadString("url",""));
							}catch (Exception e){
								HotLog.Error($"urlData parse error={e}");
							}
                            
							if (urlData != null)
							{
								if (urlData.ContainsKey("title"))
								{
									info.unitHardwareQuestionName = urlData.ReadString("title","");
								}
							}
						}
						
						// For PYTHON, questionDesc wins over any title found above.
						if (info.questionType == "PYTHON" && jData.ContainsKey("questionDesc")){
							info.unitHardwareQuestionName= jData.ReadString("questionDesc","");						
						}
						
					}
				}
			}

			// customInfo is parsed again here for the version; a parse failure is logged and the
			// item is still returned.
			if (jData.ContainsKey("customInfo"))
			{
				var customInfoStr = jData.ReadString("customInfo","");
				try
				{
					var customInfoData = LitJson.JsonMapper.ToObject(customInfoStr);
					if (customInfoData.ContainsKey("version"))
					{
						info.questionVersion = customInfoData.ReadString("version","");
					}
				}
				catch (Exception e)
				{
					Debug.LogError(e);
				}
			}
			// remarks is a JSON string holding a list of lists. Every inner element gets the id
			// "{item id}-{n}", with n counting across all lists from 1; for example, item 50 with
			// [[a,b],[c]] gives "50-1", "50-2" and "50-3".
			if (jData.ContainsKey("remarks"))
			{
				var remarks = jData.ReadString("remarks","");
				info.myWorkRemarkDatas = new List<MyWorkRemarkData>();

				if(!string.IsNullOrWhiteSpace(remarks))
				{
					var remarksData = LitJson.JsonMapper.ToObject(remarks);
					var SecIndex = 0;
					// The counters are reset so that resIndex numbering starts again at 1 for each
					// item.
					voiceIndex = 0;
					imageIndex = 0;
					textIndex = 0;
					for (int i = 0; i < remarksData.Count; i++)
					{
						for (int j = 0; j < remarksData[i].Count; j++)
						{
							SecIndex = SecIndex + 1;
							var remarksInfo =
								await ParseRemarkData(remarksData[i][j], $"{info.id.ToString()}-{SecIndex.ToString()}");
							if (remarksInfo != null)
							{
								info.myWorkRemarkDatas.Add(remarksInfo);
							}
						}
					}

					// Once all remarks are parsed, the counters hold per-type totals, so each
					// remark learns how many of its kind exist; for example, the second of three
					// voices has resIndex 2 and resCount 3.
					for (int i = 0; i < info.myWorkRemarkDatas.Count; i++)
					{
						var myWorkRemarkData = info.myWorkRemarkDatas[i];

						if (myWorkRemarkData.type == MyWorkRemarkInfoType.Voice)
						{
							myWorkRemarkData.resCount = voiceIndex;
						}

						if (myWorkRemarkData.type == MyWorkRemarkInfoType.Image)
						{
							myWorkRemarkData.resCount = imageIndex;
						}
						
						if (myWorkRemarkData.type == MyWorkRemarkInfoType.Text)
						{
							myWorkRemarkData.resCount = textIndex;
						}
					}
					
				}
				
				// When there are no remarks, or all of them were Score entries, one default text
				// remark is added so the list is never empty.
				if (info.myWorkRemarkDatas.Count == 0)
				{
					var myWorkRemarkData = new MyWorkRemarkData();
					myWorkRemarkData.isDefaultRemark = true;
					myWorkRemarkData.type = MyWorkRemarkInfoType.Text;

					myWorkRemarkData.content = DefaultOpusRemarkData;

					info.myWorkRemarkDatas.Add(myWorkRemarkData);
				}

				// These fields are read only when the item has a "remarks" key; otherwise they
				// keep their defaults.
				info.score = jData.ReadInt("score", 0);
				info.classId = jData.ReadInt("classId", 0);
				info.courseLevel = jData.ReadInt("courseLevel", 0);
				info.courseCategoryId = jData.ReadInt("courseCategoryId", 0);
				info.calculusKey = jData.ReadString("calculusKey","");
				info.nodeId = jData.ReadInt("nodeId", 0);
				info.sceneId = jData.ReadInt("sceneId", 0);
				
			}

			return info;
		}

		/// <summary>
		/// Returns null for Score remarks, which SetData then drops. Without a meta object the type
		/// stays at its default and no counter moves. Voice and image content is downloaded and
		/// awaited before its counter is bumped, so resIndex follows the order of completed
		/// downloads within one item.
		/// </summary>
		public async FSTask<MyWorkRemarkData> ParseRemarkData(LitJson.JsonData jData, string onlyId)
		{
			MyWorkRemarkData info = new MyWorkRemarkData();
			if (jData.ContainsKey("content"))
			{
				info.content = jData.ReadString("content", "");
			}
			if (jData.ContainsKey("meta"))
			{
				if (jData["meta"] != null)
				{
					info.type = (MyWorkRemarkInfoType)jData["meta"].ReadInt("type", 0);                
					if (info.type == MyWorkRemarkInfoType.Score)
					{
						return null;
					}
					
					if (info.type == MyWorkRemarkInfoType.Text)
					{
						textIndex += 1;
						info.resIndex = textIndex;
					}
					
					if (info.type == MyWorkRemarkInfoType.Voice)
					{
						await DownLoadAudioFile(info.content);
						voiceIndex += 1;
						info.resIndex = voiceIndex;
						// onlyVoiceId is set only for voice remarks and carries the "{item
						// id}-{n}" id built by SetData.
						info.onlyVoiceId = onlyId;
					}
					
					if (info.type == MyWorkRemarkInfoType.Image)
					{
						await DownLoadImageFile(info.content);
						imageIndex += 1;
						info.resIndex = imageIndex;
					}
					
					if (jData["meta"].ContainsKey("length"))
					{
						info.length = jData["meta"].ReadDouble("length", 0);
					}
				}
			}

			return info;
		}
		#endregion
	}
}
