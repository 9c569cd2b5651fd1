using System;
using System.Runtime.CompilerServices;
using BestHTTP;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        /// <summary>
        /// 连接到服务器并返回课程列表接口
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="subjectId"></param>
        /// <param name="unitId"></param>
        /// <param name="categoryId"></param>
        /// <returns></returns>
        public async VeryFS.Utilities.Async.FSTask ConnectToServerAndLoadCourseListAsync(long userId, int subjectId, int unitId, int categoryId)
        {
            // The placeholder numbers do not follow the parameter order. categoryId fills {3} as
            // courseCategoryId and unitId fills {4}. Keep the argument list in step with the
            // placeholders.
            var path = string.Format(
                "{0}/einstein-logic/v3/chapters?userId={1}&subjectId={2}&courseCategoryId={3}&unitId={4}",
                strHost, userId, subjectId,categoryId,unitId);

            var jsonresult = await HttpRequest.Instance.SendRequest(
                path, (JsonData)null, "GET", false);

            // The reply is handed on together with its path. This method neither returns nor
            // inspects the result.
            CommonResultHandler(jsonresult,path);
        }


        /// <summary>
        /// 课前排序标签 接口/tagOrder
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async VeryFS.Utilities.Async.FSTask LoadTagOrderData(long userId)
        {
            var path = string.Format(
                string.Format("{0}/einstein-logic/v1/examPaper/tagOrder?userId={1}&appId=u3d",
                    strHost, userId));

            var jsonresult = await HttpRequest.Instance.SendRequest(
                path, null, "GET", true);

            CommonResultHandler(jsonresult, path);
        }

        /// <summary>
        /// 错题本查询 /paper/mistakeQuestionBookByFilter 
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="courseCategoryId">app 分类 141测试app  Einstein</param>
        /// <param name="_subjectId">编程课 见学科接口</param>
        /// <param name="mistakeType"> BAD_CASE, BOOKED, WRONG</param>
        /// <param name="page">页码</param>
        /// <param name="pageSize">每页大小</param>
        /// <param name="levelId">关卡id，0 表示不筛选</param>
        /// <param name="unitId">单元id，0 表示不筛选</param>
        /// <returns></returns>
        public async VeryFS.Utilities.Async.FSTask LoadPaperMistakeQuestionBookByFilterAsync(long userId,int courseCategoryId,int _subjectId,string mistakeType, int page, int pageSize, int levelId, int unitId)
        {

            JsonData _paramsBody = new JsonData();

            _paramsBody["userId"] = userId;

			// A level or unit id of 0 means no filter, so the key is left out of the filter object
			// instead of being sent as 0.
			if (levelId != 0)
			{
                _paramsBody["levelId"] = levelId;

            }
            if (unitId != 0)
            {
                _paramsBody["unitId"] = unitId;

            }

            // The filter travels as raw JSON in the query string. For userId 5, levelId 0 and
            // unitId 3 it is {"userId":5,"unitId":3}.
            string filter = _paramsBody.ToJson();


            var path = $@"{strHost}/enhanced-learning/v1/paper/mistakeQuestionBookByFilter?courseCategoryId={courseCategoryId}&type={mistakeType}&filter={filter}&subjectId={_subjectId}&current={page}&pageSize={pageSize}";

            // Time.time is the frame-based game clock, so the measured delay is rounded to frame
            // boundaries and scales with Time.timeScale.
            float lastTime = Time.time;
            var jsonresult = await HttpRequest.Instance.SendRequest(
                path, (JsonData)null, "GET", false);
            CommonResultHandler(jsonresult, path);
            // Delay is reported in whole milliseconds, truncated. A start of 10.0 and an end of
            // 11.2379 gives 1237. It is reported only after the handler has run, so handler time
            // is included.
            RecordDelay?.Invoke((int)((Time.time - lastTime) * 1000));

        }

        /// <summary>
        /// 错题学科 /examPaper/mistakeSubject
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="subjectId"></param>
        /// <param name="limitSubjectIds"></param>
        /// <param name="appid"></param>
        /// <returns></returns>
        public async VeryFS.Utilities.Async.FSTask LoadPaperQuestionBookAsync(long userId, long subjectId, int[] limitSubjectIds, string appid)
        {
            JsonData _paramsBody = new JsonData();

            // string.Join throws on a null array. An empty array sends an empty limitSubjectIds
            // value. Ids {3,7} become "3,7".
            string path = $@"{strHost}/einstein-logic/v1/examPaper/mistakeSubject?userId={userId}&limitSubjectIds={string.Join(",",limitSubjectIds)}&appId={appid}";


            float lastTime = Time.time;
            var jsonresult = await HttpRequest.Instance.SendRequest(
                path, (JsonData)null, "GET", false);
            CommonResultHandler(jsonresult, path);
            RecordDelay?.Invoke((int)((Time.time - lastTime) * 1000));
        }

        /// <summary>
	/// 题库-关卡目录查询 /paper/mistakeQuestionStatic/levelCatalogue
	/// </summary>
	/// <param name="userId"></param>
	/// <returns></returns>
        public async VeryFS.Utilities.Async.FSTask LoadMistakeStaticLevelCatalogue(long userId,int subjectId,int courseCategoryId)
        {
            var path = $@"{strHost}/enhanced-learning/v1/paper/mistakeQuestionStatic/levelCatalogue?userId={userId}&subjectId={subjectId}&courseCategoryId={courseCategoryId}";

            float lastTime = Time.time;
            var jsonresult = await HttpRequest.Instance.SendRequest(
                path, (JsonData)null, "GET", false);

            CommonResultHandler(jsonresult, path);
            RecordDelay?.Invoke((int)((Time.time - lastTime) * 1000));
        }

        /// <summary>
        /// 题库-学科-CC标签-数量 /paper/mistakeQuestionStatic/subjectCCIDCount
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async VeryFS.Utilities.Async.FSTask LoadMistakeStaticSubjectCCIDCount(long userId, int[] subjectIds)
        {
            // subjectIds follow the same rules: null throws, and empty sends an empty list.
            var path = string.Format(
                string.Format("{0}/enhanced-learning/v1/paper/mistakeQuestionStatic/subjectCCIDCount?userId={1}&subjectIds={2}",
                    strHost, userId, string.Join(",",subjectIds)));

            var jsonresult = await HttpRequest.Instance.SendRequest(
                path, null, "GET", true);

            CommonResultHandler(jsonresult, path);
        }

        /// <summary>
		/// 试卷-重做卷 /paper/userExamAnswerInfo
		/// examPaperId (questionOrder)id
		/// </summary>
		/// <param name="userId"></param>
        /// <param name="examPaperId"></param>
		/// <returns></returns>
        public async VeryFS.Utilities.Async.FSTask LoadPaperUserExamAnswerInfo(long userId, int examPaperId)
        {
            // The paper id is sent as the query parameter named id, not examPaperId.
            var path = string.Format(
                string.Format("{0}/enhanced-learning/v1/paper/userExamAnswerInfo?userId={1}&id={2}",
                    strHost, userId, examPaperId));

            var jsonresult = await HttpRequest.Instance.SendRequest(
                path, null, "GET", true);

            CommonResultHandler(jsonresult, path);
        }

        /// <summary>
		/// 试卷-教师/学科+单元批改分页列表 /paper/userExamAnswer
		/// </summary>
		/// <param name="userId"></param>
        /// <param name="subjectId"></param>
        /// <param name="unitId"></param>
        /// <param name="current">页数</param>
        /// <param name="pageSize">每页数量</param>
		/// <returns></returns>
        public async VeryFS.Utilities.Async.FSTask LoadPaperUserExamAnswer(long userId,int subjectId,int unitId,int current,int pageSize)
        {
            // Paging values go straight into the query. current and pageSize keep the server's
            // paging convention, since nothing here adjusts them.
            var path = string.Format(
                string.Format("{0}/enhanced-learning/v1/paper/userExamAnswer?userId={1}&subjectId={2}&unitId={3}&current={4}&pageSize={5}",
                    strHost, userId, subjectId, unitId, current, pageSize));

            var jsonresult = await HttpRequest.Instance.SendRequest(
                path, null, "GET", true);

            CommonResultHandler(jsonresult, path);
        }

        /// <summary>
		/// 查询金币(热桃)记录列表（中心）
		/// </summary>
		/// <param name="_userId"></param>
		/// <param name="currentPage">页数</param>
		/// <param name="itemCountPerPage">每页数量</param>
		/// <param name="currentTabIndex">标签页索引</param>
		/// <returns></returns>
        public async VeryFS.Utilities.Async.FSTask LoadGetUserCurrencyChangeDetail(long _userId, int currentPage, int itemCountPerPage,int currentTabIndex)
        {
			// Tab index maps to the event type filter: 0 sends 0, 1 sends 13, and every other
			// index, negative ones included, sends 11.
			int _eventType = 0;
			if (currentTabIndex == 0)
			{
                _eventType = 0;
            }
			else if (currentTabIndex == 1)
			{
                _eventType = 13;
			}
			else
			{
                _eventType = 11;
			}
            // currencyType is fixed at 1, so only that currency's history is ever requested. The
            // page number and size pass through unchecked.
            var path =
                $"{strHost}/bill-service/v1/getUserCurrencyChangeDetail?userId={_userId}&currencyType=1&current={currentPage}&pageSize={itemCountPerPage}&eventType={_eventType}";

            var jsonresult = await HttpRequest.Instance.SendRequest(
            path, (JsonData)null, "GET", false);

            // This handler call is given an empty string where the other calls pass the request
            // path.
            CommonResultHandler(jsonresult,"");
        }

        /// <summary>
        /// 查询个人商城装扮列表
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public async VeryFS.Utilities.Async.FSTask GetUserShelfInfo(long userId)
        {
            // Course and shelf type are fixed, so only Scratch costume items are listed.
            var path =
                $"{strHost}/mall-service/v1/userShelfInfo?userId={userId}&userCourse=Scratch&shelfType=Costume";
            // This call passes an explicit timeout of 5, while most calls here use the request
            // helper's default.
            var jsonresult = await HttpRequest.Instance.SendRequest(
                path, null, "GET", true, timeout: 5);
            CommonResultHandler(jsonresult, path);
        }

        /// <summary>
        /// 初始化一个穿搭会员资源
        /// </summary>
        /// <param name="body"></param>
        /// <returns></returns>
        public async VeryFS.Utilities.Async.FSTask CreateResourceAvatarInit(JsonData body)
        {
            // The path has no query string. All avatar data comes from the caller's JSON body in
            // the POST.
            var path =
                string.Format($"{strHost}/einstein-logic/uauth/v1/virtual/avatar/init");
            var jsonresult = await HttpRequest.Instance.SendRequest(
                path, body, "POST", true);
            CommonResultHandler(jsonresult, path);
        }


        public async VeryFS.Utilities.Async.FSTask GetResourceOutfits(long userId)
        {
            var path =
                $"{strHost}/einstein-logic/uauth/v1/outfits/list?userId={userId}";

            // The outfit list gets a longer explicit timeout of 8 than the shelf query.
            var jsonresult = await HttpRequest.Instance.SendRequest(
                path, null, "GET", true, timeout: 8);
            CommonResultHandler(jsonresult, path);
        }

        #region The exam pages' names for the calls above
        /// <summary>The exam list's sort order of its labels (<see cref="LoadTagOrderData"/>).</summary>
        public VeryFS.Utilities.Async.FSTask GetLabelSortOrder(long userId)
        {
            return LoadTagOrderData(userId);
        }

        /// <summary>The exam papers' mistakes book, filtered (<see cref="LoadPaperMistakeQuestionBookByFilterAsync"/>).</summary>
        public VeryFS.Utilities.Async.FSTask GetExamPaperMistakeQuestionList(long userId, int courseCategoryId, int subjectId, string mistakeType, int page, int pageSize, int levelId, int unitId)
        {
            return LoadPaperMistakeQuestionBookByFilterAsync(userId, courseCategoryId, subjectId, mistakeType, page, pageSize, levelId, unitId);
        }

        /// <summary>The exam papers' level catalogue of mistakes (<see cref="LoadMistakeStaticLevelCatalogue"/>).</summary>
        public VeryFS.Utilities.Async.FSTask GetExamPaperLevelCatalogue(long userId, int subjectId, int courseCategoryId)
        {
            return LoadMistakeStaticLevelCatalogue(userId, subjectId, courseCategoryId);
        }

        /// <summary>One page of the user's submitted exam papers (<see cref="LoadPaperUserExamAnswer"/>).</summary>
        public VeryFS.Utilities.Async.FSTask GetExamPaperSubmitRecordList(long userId, int subjectId, int unitId, int current, int pageSize)
        {
            return LoadPaperUserExamAnswer(userId, subjectId, unitId, current, pageSize);
        }

        /// <summary>One page of the coin account's changes for a tab (<see cref="LoadGetUserCurrencyChangeDetail"/>).</summary>
        public VeryFS.Utilities.Async.FSTask GetAccountBillList(long userId, int currentPage, int itemCountPerPage, int currentTabIndex)
        {
            return LoadGetUserCurrencyChangeDetail(userId, currentPage, itemCountPerPage, currentTabIndex);
        }
        #endregion

        #region 3D avatar and its shop
        // The 3D avatar's wardrobe and shop. Each call leaves the answer in errorCode, errorMsg
        // and requestedData (its "data" holds the items), as the avatar's proxies read them. The
        // paths are those of the mall service on the API host.

        /// <summary>Sends a request of the avatar's and reads its answer with CommonResultHandler.</summary>
        private async VeryFS.Utilities.Async.FSTask AvatarRequest(string path, JsonData body = null)
        {
            var url = strHost + "/mall-service/v1/avatar/" + path;
            var result = body == null
                ? await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true)
                : await HttpRequest.Instance.SendRequest(url, body, "POST", true);
            CommonResultHandler(result, url);
        }

        /// <summary>The equipment the user wears: data maps each part to its item id.</summary>
        public VeryFS.Utilities.Async.FSTask RequestEquipsOnDress(long userId)
        {
            return AvatarRequest($"dress?userId={userId}");
        }

        /// <summary>The equipment the user wears in class (data as in <see cref="RequestEquipsOnDress"/>).</summary>
        public VeryFS.Utilities.Async.FSTask RequestEquipsOnDressInClass(long userId)
        {
            return AvatarRequest($"dress/class?userId={userId}");
        }

        /// <summary>The makeup the user wears: data maps each part to its itemId and colorId.</summary>
        public VeryFS.Utilities.Async.FSTask RequestMakeupOnDress(long userId)
        {
            return AvatarRequest($"makeup?userId={userId}");
        }

        /// <summary>The items the user owns: data maps each part to its list of items (itemId).</summary>
        public VeryFS.Utilities.Async.FSTask RequestCupboardList(long userId)
        {
            return AvatarRequest($"cupboard?userId={userId}");
        }

        /// <summary>The shop items the user has looked at.</summary>
        public VeryFS.Utilities.Async.FSTask RequestViewedShopList(long userId)
        {
            return AvatarRequest($"shop/viewed?userId={userId}");
        }

        /// <summary>The avatar shop's items and the user's coins for it.</summary>
        public VeryFS.Utilities.Async.FSTask GetPlayer3DShopInfo(long userId)
        {
            return AvatarRequest($"shop?userId={userId}");
        }

        /// <summary>The user's avatar at a glance (what is worn, free makeups left, new items).</summary>
        public VeryFS.Utilities.Async.FSTask RequestPlayer3DSummary(long userId)
        {
            return AvatarRequest($"summary?userId={userId}");
        }

        /// <summary>Marks shop items as looked at (body: userId and the items).</summary>
        public VeryFS.Utilities.Async.FSTask ViewShopItem(JsonData json)
        {
            return AvatarRequest("shop/view", json);
        }

        /// <summary>Gives a new user the avatar's first outfit (body: userId and the parts).</summary>
        public VeryFS.Utilities.Async.FSTask InitAvatar(JsonData json)
        {
            return AvatarRequest("init", json);
        }

        /// <summary>Puts on equipment (body: userId and partItems).</summary>
        public VeryFS.Utilities.Async.FSTask WearEquip(JsonData json)
        {
            return AvatarRequest("wear", json);
        }

        /// <summary>Puts on equipment for class (body as in <see cref="WearEquip"/>).</summary>
        public VeryFS.Utilities.Async.FSTask WearEquipInClass(JsonData json)
        {
            return AvatarRequest("wear/class", json);
        }

        /// <summary>Buys equipment with coins (body: userId and the items).</summary>
        public VeryFS.Utilities.Async.FSTask BuyEquip(JsonData json)
        {
            return AvatarRequest("buy", json);
        }

        /// <summary>Saves the makeup (body: userId and partItems with their colours).</summary>
        public VeryFS.Utilities.Async.FSTask SaveMakeup(JsonData json)
        {
            return AvatarRequest("makeup/save", json);
        }
        #endregion
    }
}
