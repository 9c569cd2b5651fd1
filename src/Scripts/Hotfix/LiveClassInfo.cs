/*
 * Holds the data of a live class and of its course, filled from server JSON.
 * LiveClassInfo.FromJson reads the top-level fields and builds a LiveCourseInfo from "courseInfo".
 * It also reads the optional ext.coursePackage and ext.clientTag objects and a tags array. The is*
 * properties and liveTenantId derive the kind of class from the client tag when one was read, and
 * otherwise fall back to fixed liveType numbers. HandleRequestContent sends server replies through
 * the same FromJson, and GetLiveDuration turns the start and end time strings into seconds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using LitJson;
using UnityEngine;
using VeryFS.Utilities.Async;

using VeryFS.Framework.App;
namespace Scripts.Hotfix
{
	/// <summary>
	/// Course identifiers of a live class; numeric fields read from JSON without their key stay 0,
	/// which IsValid then rejects.
	/// </summary>
	public class LiveCourseInfo
	{
		public int subject;//学科 1英，2数，3体 4物（专辑） 5科学 6生物
		public int templateId;
		public int courseCategoryId;//课程类型ID 0-课外课，1-M+
		public int courseLevel;
		public int unitSequence;
		public int classId; //courseware模块下的classId
		public int unitId;//M+课程单元，其他课程该字段没有
		public int courseId; // 莫顿课程（M+）单元courseId
		public bool btclass;//出题（ChuTi）直播课
		public bool teklass;//Tek 直播课
		public int stageId;//适配小班课的阶段Id
        public LiveCourseInfo()
        {
        }
		public LiveCourseInfo(int subject,int templateId, int courseCategoryId,int courseLevel,int unitSequence)
        {
			this.subject = subject;
			this.templateId = templateId;
			this.courseCategoryId = courseCategoryId;
			this.courseLevel = courseLevel;
			this.unitSequence = unitSequence;
		}

		public LiveCourseInfo(JsonData json)
		{
			FromJson(json);
		}
		/// <summary>
		/// Subject, template and level must be above 0, while the category may be 0.
		/// </summary>
		public bool IsValid()
		{
			return subject > 0 && templateId > 0 && courseCategoryId >= 0 && courseLevel > 0;
		}
		/// <summary>
		/// Missing keys read as 0; btclass, teklass and stageId are not read here and keep their
		/// current values.
		/// </summary>
		public void FromJson(JsonData json) {
			subject = json.ReadInt("subject", 0);
			courseCategoryId = json.ReadInt("courseCategoryId", 0);
			templateId = json.ReadInt("templateId", 0);
			courseLevel = json.ReadInt("courseLevel", 0);
			unitSequence = json.ReadInt("unitSequence", 0);
			classId = json.ReadInt("classId", 0);
            unitId = json.ReadInt("unitId", 0);
            courseId = json.ReadInt("courseId", 0);
        }
	}

	/// <summary>
	/// Live class record built from a server list item; absent keys leave numbers at 0 and strings
	/// empty.
	/// </summary>
	public class LiveClassInfo : IServerData
	{
		public int classId;//直播室对应classId
		public string liveProduct;//后台的直播产品线ID
		public string liveId;//直播室id
		public string liveName;//直播课名
		public int userId;//创建者id
		public string nickName;//创建人姓名
		public string liveUrl;//回放视频地址（可能为空）
		public eLiveStatus status = eLiveStatus.None;//直播状态 0待开始，1开课中，2已结束
		public string ctime;
		public string stime;
		public string etime;
		public string avatar;
		public int liveTime;//直播时长
		public string videoCloud;//录制相关Id：录制直播上传到that－是那里是文件id，followme－录制任务id
		public string imCloud;
		public int id;
		/// <summary>
		/// Fully qualified because, inside this class, the name eLiveType means the nested enum
		/// below.
		/// </summary>
		public Scripts.Hotfix.eLiveType btype = Scripts.Hotfix.eLiveType.None;
		public string group;
		public long courseTime;//课程开始时间
		public Dictionary<int, LiveCourseInfo> allClassCourseInfo = new Dictionary<int, LiveCourseInfo>();
		public LiveCourseInfo courseInfo;
		public string recordUrl;
		public bool hideUserList = false;

		public int unitId;//单元Id
		public int courseCategoryId;//课程类型
		public int liveType = 0;//用于转播大班课判斷是否录播
		public bool IsRecord;
		public int ChapterId;//对应类型章节Id
		//新增章节概念 
		public MortonUnitChapter Chapter;//当前正在上
		public MortonUnitChapter NextChapter;//下一节课
		public eLiveRole LiveRole;
        /// <summary>
        /// The JSON given to the constructor, kept for ToJson; FromJson does not replace it.
        /// </summary>
        private JsonData jsonData;
        public LiveCoursePackage coursePackage;
        public LiveCourseClientTag courseClientTag;
		public bool isBigClassSmallGroup;
		public bool liveOverGoBtcClass;
		public int classCategory;//班级类别，2 与 102 为精品课
		public int gradeId;//年级
		public bool isCoachLive;
		public bool isCademyChallengeClassLive;
		public string timestamp;//yyyyMMddHHmm，请求解锁信息时用

		/// <summary>
		/// Live types sent as "liveType" when asking for the current question. The server's numbers
		/// are not known here, so the members take their natural order.
		/// </summary>
		public enum eLiveType
		{
			ChangGui,
			JingPin,
			ChuTi,
			Tek,
		}

        /// <summary>
        /// A client tag decides when present; without one, liveType 10 or any small class counts.
        /// </summary>
        public bool isMortonLive
        {
			get => courseClientTag?.isMortonLive ?? (liveType == 10 || isSmallClassLive);
        }

		public bool isBigClassLive
		{
			get => courseClientTag != null ? (courseClientTag.viewType == eLiveViewType.BigClass) : (liveType == 10);
		}

        public bool isSmallClassLive
        {
			// Without a tag, liveType 9 or 11 means a small class, and 11 also counts as the
			// adapted small class below.
			get => courseClientTag?.isSmallClass ?? (liveType == 9 || liveType == 11);
        }

		public bool isAdaptSmallClassLive
        {
			get => courseClientTag != null ? (courseClientTag.viewType == eLiveViewType.AdaptSmallClass ||
				courseClientTag.viewType == eLiveViewType.SmallClassUp30p) : (liveType == 11);
        }

		public bool isSmallClassUp30p
        {
			// False when there is no client tag, because comparing the null result with a member
			// yields false.
			get => courseClientTag?.viewType == eLiveViewType.SmallClassUp30p;
        }

		public bool isPreSmallClassLive
		{
			// Without a tag, both liveType 8 and the default 0 count as a pre small class.
			get => courseClientTag != null ? (courseClientTag.viewType == eLiveViewType.PreSmallClass) : (liveType == 8 || liveType == 0);
		}

		public int liveTenantId
        {
			// The tag's tenant wins. Without a tag, any role that is set and is not Student gives
			// 101, and a student or unset role gives 11 in a small class and 1 otherwise; for
			// example, a student with liveType 9 gives 11.
			get => courseClientTag?.tenantId ?? (LiveRole != default(eLiveRole) && LiveRole != eLiveRole.Student ? 101 :
				(isSmallClassLive ? 11 : 1));
        }

		public bool isRegularClassLive
        {
			// Without a tag, only tenant 1 counts, which by liveTenantId means a student or unset
			// role outside small classes.
			get => courseClientTag != null ? courseClientTag.isRegularClassLive : (liveTenantId == 1);
        }

		public (int classId, int subject, int templateId, int courseId, int unitId) liveMortonCourseInfo
        {
			// A valid coursePackage supplies every value except classId, which still comes from
			// courseInfo (0 when courseInfo is absent). Otherwise all values come from courseInfo,
			// and without courseInfo all are 0.
			get => (coursePackage?.IsValid() ?? false) ? (courseInfo?.classId ?? 0, coursePackage.subject, coursePackage.templateId, coursePackage.courseId, coursePackage.unitId) :
					(courseInfo != null ? (courseInfo.classId, courseInfo.subject, courseInfo.templateId, courseInfo.courseId, courseInfo.unitId) : (0, 0, 0, 0, 0));
        } 

		public LiveClassInfo()
		{
		}

		public LiveClassInfo(JsonData json)
		{
			jsonData = json;
			FromJson(json);
		}

		public string ToJson()
		{
			// Null for an instance made with the parameterless constructor.
			return jsonData?.ToJson();
		}

		public void FromJson(JsonData json)
		{
			classId = json.ReadInt("classId", 0);
			liveProduct = json.ReadString("liveProduct", "");
			liveId = json.ReadString("liveId", "");
			liveName = json.ReadString("liveName", "");
			userId = json.ReadInt("userId", 0);
			nickName = json.ReadString("nickName", "");
			liveUrl = json.ReadString("liveUrl", "");
			// Enum casts are unchecked, so status can hold a number outside the named members.
			status = (eLiveStatus) json.ReadInt("status", 0);
			ctime = json.ReadString("ctime", "");
			stime = json.ReadString("stime", "");
			etime = json.ReadString("etime", "");
			avatar = json.ReadString("avatar", "");
			liveTime = json.ReadInt("liveTime", 0);
			videoCloud = json.ReadString("videoCloud", "");
			imCloud = json.ReadString("imCloud", "");
			// The key is capitalised "Id", unlike the lowercase keys around it.
			id = json.ReadInt("Id", 0);
			btype = (Scripts.Hotfix.eLiveType) json.ReadInt("btype", 0);
			group = json.ReadString("group", "");
			courseTime = json.ReadLong("courseTime", 0);
			recordUrl = json.ReadString("recordUrl", "");
			hideUserList = json.ReadBool("hideUserList", false);
			unitId = json.ReadInt("unitId", 0);
			courseCategoryId = json.ReadInt("courseCategoryId", 0);
			liveType = json.ReadInt("liveType", 0);
			// The role changes only when the key is present, so a reply without it keeps the
			// earlier role.
			if (json.ContainsKey("role")) LiveRole = (eLiveRole) json.ReadInt("role", 0);
			// Reset on every read, so a reply without courseInfo clears the previous one.
			courseInfo = null;
			if (json.ContainsKey("courseInfo"))
			{
				courseInfo = new LiveCourseInfo(json["courseInfo"]);
			}

            // coursePackage and courseClientTag are replaced only when their keys appear;
            // otherwise values from an earlier FromJson stay.
            if (json.ContainsKey("ext"))
			{
				var jExt = json["ext"];
				if (jExt != null)
				{
                    if (jExt.ContainsKey("coursePackage"))
                    {
                        coursePackage = new LiveCoursePackage();
                        coursePackage.FromJson(jExt["coursePackage"]);
                    }

                    if (jExt.ContainsKey("clientTag"))
                    {
                        courseClientTag = new LiveCourseClientTag(jExt["clientTag"]);
                    }
                }
			}

            // 每次从课程列表中取一次标签，所以本地上次的课程就被更新
			isBigClassSmallGroup = false;
			liveOverGoBtcClass = false;
			if(json.ContainsKey("tags"))
            {
				// 注意修改 LiveRoomPresenter.ClassInfoFromJson
				var tagsData = json["tags"];
				if(tagsData != null && tagsData.IsArray)
                {
                    // Tag values other than 3 and 6 are ignored, and repeated values set the same
                    // flag again.
                    for(int i=0;i<tagsData.Count;++i)
                    {
						var tagVal = (int)tagsData[i];
						if(tagVal == 3 /* Small */)
                        {
							isBigClassSmallGroup = true;
                        } 
						else if(tagVal == 6 /*ToBTCClass*/)
                        {
							liveOverGoBtcClass = true;
                        }
                    }
                }
            }
		}

		public void ReadCourseData(JsonData json)
		{
			// Builds courseInfo from a bare course object, unlike FromJson, which reads it under
			// the "courseInfo" key.
			courseInfo = new LiveCourseInfo(json);
		}

		public bool IsValid()
		{
			// Throws on an instance never filled by FromJson, since liveId is null until then.
			return liveId.Length > 0;
		}

		/// <summary>
		/// Returns seconds: 0 while waiting or for any unnamed status, now minus stime while live,
		/// and etime minus stime once finished.
		/// </summary>
		public long GetLiveDuration()
		{
			if (status == eLiveStatus.Waiting)
			{
				return 0;
			} else if (status == eLiveStatus.Living)
			{
				DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
				// The time strings are parsed with this provider, and a string that cannot be
				// parsed throws FormatException.
				dtFormat.ShortDatePattern = "yyyy.MM.dd HH:mm:ss";
				var startTime = Convert.ToDateTime(stime, dtFormat);
				var curTime = TimeUtil.TimeStampSecondsToDateTime(TimeUtil.GetTimestampSecond());
				// The current time comes from TimeUtil's seconds timestamp, and the difference is
				// truncated to whole seconds.
				var duration = (int) (curTime - startTime).TotalSeconds;
				return duration;
			} else if (status == eLiveStatus.Finish)
			{
				DateTimeFormatInfo dtFormat = new DateTimeFormatInfo();
				dtFormat.ShortDatePattern = "yyyy.MM.dd HH:mm:ss";
				var startTime = Convert.ToDateTime(stime, dtFormat);
				var endTime = Convert.ToDateTime(etime, dtFormat);
				// For example, 10:00:00 to 10:45:30 on the same day gives 2730.
				var duration = (int) (endTime - startTime).TotalSeconds;
				return duration;
			}

			return 0;
		}

		public bool IsUploading()
		{
			// A finished class with no record URL yet counts as uploading.
			return status == eLiveStatus.Finish && String.IsNullOrEmpty(recordUrl);
		}

		/// <summary>
		/// Compares only liveId and status; this overload leaves object equality and hashing
		/// unchanged.
		/// </summary>
		public bool Equals(LiveClassInfo other)
		{
			if (other == null)
			{
				return false;
			}

			return (liveId == other.liveId && status == other.status);
		}

		/// <summary>Reads the class from a server reply item (as <see cref="FromJson"/>).</summary>
		public virtual void HandleRequestContent(JsonData data)
		{
			FromJson(data);
		}

		/// <summary>A one-line summary for logs.</summary>
		public string Describe()
		{
			return $"liveId={liveId} name={liveName} classId={classId} unitId={unitId} btype={btype} liveType={liveType} status={status} stime={stime}";
		}
	}
}
