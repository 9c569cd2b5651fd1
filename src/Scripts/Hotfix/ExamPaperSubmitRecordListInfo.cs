/*
 * Pages through a user's exam paper submission history and accumulates it in list.
 * RequestNewRecordListInfo works out the next page from how many records are already held and
 * awaits WebAPI. It passes the response's data object to Parse, which appends only the records not
 * already present. Changing subject or unit clears the list first, and requests stop once the held
 * count reaches the server's total.
 */
using System.Collections.Generic;
using Type = System.Type;
using VeryFS.Framework.App;
using Object = System.Object;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities.Async;


namespace Scripts.Hotfix
{
    /// <summary>
    /// 试卷提交历史记录项
    /// </summary>
    public struct ExamPaperSubmitRecordItem
    {
        public int id;
        public long userId;
        public int classId;
        public int templateId;
        public string businessKey;
        public string businessType;
        public int subjectId;
        public string eventData;
        public int score;
        public long costTime;
        public long eventTime;
        public long clientTime;
        public string ctime; // 作答日期

        public void Parse(LitJson.JsonData data){
            
            id = (int)data.ReadInt("id");
            userId = (long)data.ReadLong("userId");
            classId = (int)data.ReadInt("classId");
            templateId = (int)data.ReadInt("templateId");
            businessKey  = data.ReadString("businessKey");
            businessType = data.ReadString("businessType");
            subjectId = (int)data.ReadInt("subjectId");
            eventData  = data.ReadString("eventData");
            score   = (int)data.ReadInt("score");
            costTime = (long)data.ReadLong("costTime");
            eventTime = (long)data.ReadLong("eventTime");
            clientTime = (long)data.ReadLong("clientTime");
            ctime      = data.ReadString("ctime");
        }
    }

    /// <summary>
    /// 试卷历史作答记录 列表
    /// </summary>
    public class ExamPaperSubmitRecordListInfo
    {
        /// <summary>
        /// 每次拉取数量 服务端支持30
        /// </summary>
        public int pageSize = 30;
        /// <summary>
        /// 拉取历史记录总数量
        /// </summary>
        public int total = -1;

        /// <summary>
        /// 历史记录列表
        /// </summary>
        public List<ExamPaperSubmitRecordItem> list = new List<ExamPaperSubmitRecordItem>();

        /// <summary>
        /// 上一次的请求参数
        /// </summary>
        private int subjectId;
        private int unitId;

        /// <summary>
        /// 从数据中解析
        /// </summary>
        /// <param name="data"></param>
        public void Parse(LitJson.JsonData data){
            // current is the 1-based page number returned by the server; pageSize is overwritten
            // with the server's pagesize.
            int current = (int)data.ReadInt("current");
            pageSize = (int)data.ReadInt("pagesize");
            total = (int)data.ReadInt("total");
            
            var jsonList = data["list"];
            
            // found is the number of records before this page, and start skips the ones already
            // held. Example: pageSize 30, page 2 and 35 records held give found 30 and start 5, so
            // only items from index 5 on are appended.
            int found = (current - 1) * pageSize;
            int start = Count() - found;
            for(int i = start; i < jsonList.Count; i++){
                LitJson.JsonData item = jsonList[i];
                ExamPaperSubmitRecordItem d;
                d = new ExamPaperSubmitRecordItem();
                d.Parse(item);
                list.Add(d);
            }
        }

        /// <summary>
        /// 获取历史记录数量
        /// </summary>
        /// <returns></returns>
        public int Count(){
            return list.Count;
        }

        /// <summary>
        /// 总数量
        /// </summary>
        /// <returns></returns>
        public int GetTotalCount(){
            return total;
        }

        /// <summary>
        /// 请求历史记录列表
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="subjectId"></param>
        /// <param name="unitId"></param>
        /// <returns>是否请求到数据</returns>
        public async FSTask<bool> RequestNewRecordListInfo(long userId, int subjectId, int unitId){
            // The previous subject and unit are remembered so that switching either one starts a
            // fresh list. userId is not remembered, so a change of user alone keeps the old
            // records.
            if(this.subjectId != subjectId || this.unitId != unitId){
                Clear();
            }
            this.subjectId = subjectId;
            this.unitId = unitId;

            //如果有数据，并且数量已经和总数量相等，则不发送请求
            if(total > 0 && total <= Count()){
                return false;
            }
            
            // Integer division picks the page holding the next missing record. With 35 records
            // held and pageSize 30, page 2 is requested, and Parse skips its overlap.
            int current = (int)Count() / pageSize + 1;
            var webAPI = WebAPI.Instance;
            await webAPI.GetExamPaperSubmitRecordList(userId, subjectId, unitId, current, pageSize);
            // On any other error code nothing is parsed and the held list is kept.
            if(webAPI.errorCode == (int)WebAPI.ErrorCode.SUCCEED){
                var data = webAPI.requestedData["data"];
                Parse(data);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 清空
        /// </summary>
        public void Clear(){
            // Resetting total to -1 marks the count as unknown, so the next request is sent; the
            // remembered subject and unit are not reset.
            total = -1;
            list.Clear();
        }

    }
}
