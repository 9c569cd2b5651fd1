/*
 * Builds and sends the HTTP requests for class teacher info and instant messaging. Each method
 * joins ClassInfoHost or IMHost with a fixed path and fills a LitJson body where one is needed. It
 * then awaits HttpRequest.Instance.SendRequest and passes the response and URL to
 * CommonResultHandler with false, so no method returns data to its caller. The message senders
 * share one envelope (sender, receivers array, business, appId, sessionId, optional clientMsgId)
 * and differ in msgBody contentType and endpoint. TXT, AI_START and AI_END go to the sensitive
 * msgSend path with a bizCode; IMG and AUDIO go to plain msgSend without one.
 */
using System;
using System.Runtime.CompilerServices;
using LitJson;
using Scripts.Application.Models;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime;
using VeryFS.Utilities;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public partial class WebAPI
    {
        //教师信息
        public async FSTask Api_GetClassInfoTeacher(int classId)
        {
            // The class id goes into the query string rather than a body, so this GET sends a null
            // string body; classId 42 yields ClassInfoHost +
            // "/live-api/v1/crm/teacherInfo?classId=42".
            var url = ClassInfoHost + string.Format("/live-api/v1/crm/teacherInfo?classId={0}",classId);
            var kek = await HttpRequest.Instance.SendRequest(url, (string)null, "GET", true, "application/json", true,
                type: MsgBoxType.Loading);
            // The response is not returned here; anything done with it happens inside
            // CommonResultHandler, which receives the URL alongside it.
            CommonResultHandler(kek, url, false);
        }

        /// 开通IM服务
        public async FSTask Api_EnterRoom(int classId, int userId, int unitId, int teacherId)
        {
            var url = IMHost + "/im-business/v1/enterRoom";
            JsonData jsonData = new JsonData();
            jsonData["classId"] = classId;
            // Ids are sent as role-prefixed strings, so userId 123 becomes "student:123" and
            // teacherId 7 becomes "teacher:7" on the next lines.
            jsonData["userId"] = "student:" + userId;
            jsonData["unitId"] = unitId;
            jsonData["targetUserId"] = "teacher:" + teacherId;
            // This overload asks for the "imStatusSync" room type, while the long overload below
            // sends an empty roomType.
            jsonData["roomType"] = "imStatusSync";
            var kek = await HttpRequest.Instance.SendRequest(url, jsonData, "POST", true, "application/json", false,
                type: MsgBoxType.Loading);
            CommonResultHandler(kek, url, false);
        }
        
        /// <summary>
        /// C# picks this overload when classId or userId is passed as a long; all-int arguments
        /// bind to the overload above. Here the user prefix comes from
        /// GlobalSettings.IMReveiverPrefix instead of a fixed "student", and the sixth SendRequest
        /// argument is true rather than false.
        /// </summary>
        public async FSTask Api_EnterRoom(long classId, long userId, int unitId, int teacherId)
        {
            var url = IMHost + "/im-business/v1/enterRoom";
            JsonData jsonData = new JsonData();
            jsonData["classId"] = classId;
            // With a prefix value of P and userId 123 the result is "P:123", the same colon form
            // as the fixed prefix above.
            jsonData["userId"] = GlobalSettings.IMReveiverPrefix + ":" + userId;
            jsonData["unitId"] = unitId;
            jsonData["targetUserId"] = "teacher:" + teacherId;
            jsonData["roomType"] = "";
            var kek = await HttpRequest.Instance.SendRequest(url, jsonData, "POST", true, "application/json", true,
                type: MsgBoxType.Loading);
            CommonResultHandler(kek, url, false);
        }
        /// <summary>
        /// 消息历史
        /// </summary>
        /// <param name="user">用户 格式解析为 student:123</param>
        /// <returns></returns>
        public async FSTask Api_GetMsgHistory(string user, int page, int pageSize, string[] targets,string type,string msgId,long lastMaxId,int roleId)
        {
            var url = IMHost + "/im-business/v1/msgHistory";
            JsonData jsonData  = new JsonData();
            jsonData["user"] = user;
            jsonData["current"] = page;
            jsonData["pageSize"] = pageSize;
            // lastMaxId is sent together with the page number, and useV2 is always true regardless
            // of the arguments.
            jsonData["lastMaxId"] = lastMaxId;
            jsonData["useV2"] = true; //V2的获取方式
            jsonData["role"] = roleId;
            // msgId is copied as given; callers are expected to pass an empty string when no
            // message id applies.
            jsonData["msgId"] = msgId; //默认传空字符串
            var targetUsers = new JsonData();
            // Forcing the array type makes an empty targets array go out as an empty JSON array; a
            // null targets array throws in the foreach before any request is made.
            targetUsers.SetJsonType(JsonType.Array);
            foreach (var target in targets)
            {
                targetUsers.Add(target);
            }

            jsonData["targetUsers"] = targetUsers;
            jsonData["type"] = type;
            // recall is always sent as 1; no parameter controls it.
            jsonData["recall"] = 1;
            var kek = await HttpRequest.Instance.SendRequest(url, jsonData, "POST", true, "application/json", false,
                type: MsgBoxType.Loading);
            CommonResultHandler(kek, url, false);
        }

        /// <summary>
        /// 发送敏感文本消息
        /// </summary>
        /// <param name="learningInfo">用于辨别课程信息的JSON对象</param>
        /// <param name="sender">消息发送者的ID</param>
        /// <param name="targets">消息接受者的ID数组</param>
        /// <param name="content">发送的消息内容</param>
        /// <param name="clientMsgId">客户端消息的ID</param>
        /// <param name="sessionId">会话的唯一ID</param>
        /// <param name="codeMsg">代码信息（可能为null）</param>
        //发送文字
        public async FSTask Api_MsgSendTextSensitive(JsonData learningInfo, string sender, string[] targets,
            string content, string clientMsgId, string sessionId, string codeMsg,bool ignoreNotify)
        {
            // Text goes to the sensitive msgSend endpoint, unlike image and audio, which use plain
            // msgSend.
            var url = this.IMHost + "/im-business/v1/sensitive/msgSend";
        
            // 创建JSON对象，用于发送消息
        
            JsonData jsonData = new JsonData();
            jsonData["sender"] = sender;
            JsonData targetUsers = new JsonData();
            targetUsers.SetJsonType(JsonType.Array);
            foreach (var target in targets)
            {
                targetUsers.Add(target);
            }
            jsonData["receivers"] = targetUsers;
            jsonData["business"] = "online_class";
            jsonData["appId"] = "im-business";
            // bizCode is set only on the sensitive-endpoint requests: text, AI_START and AI_END.
            jsonData["bizCode"] = "OnlineClass-IM-U3D";
            jsonData["sessionId"] = sessionId;
        
            JsonData msgBody = new JsonData();
            msgBody["contentType"] = "TXT"; // 标记消息类型为文本消息
            msgBody["txtMsg"] = new JsonData();
            msgBody["txtMsg"]["txt"] = content; // 消息内容
            // codeMsg is stored as passed, including null.
            msgBody["aiCodeMsg"] = codeMsg;
            jsonData["msgBody"] = msgBody;
            
            // clientMsgId is left out of the body entirely when it is null or empty, rather than
            // being sent as an empty value.
            if (!string.IsNullOrEmpty(clientMsgId))
                jsonData["clientMsgId"] = clientMsgId; // 如果客户端消息ID存在，则添加到JSON对象中
        
            JsonData extra = new JsonData();
            extra["learningInfo"] = learningInfo; // 学习信息
            // The bool is sent as an integer flag: true becomes 1 and false becomes 0.
            extra["ignoreNotify"] = ignoreNotify ? 1 : 0;
            msgBody["extra"] = extra;
        
            var result = await HttpRequest.Instance.SendRequest (url, jsonData, "POST", true, "application/json", false,
                type: MsgBoxType.Loading);
            
            CommonResultHandler(result, url,false);
        }
        
        
        /// <summary>
        /// Same envelope as the text sender but without bizCode, posted to plain msgSend; the
        /// uploaded file's URL goes under imgMsg.url with contentType "IMG".
        /// </summary>
        public async FSTask Api_MsgSendImage(JsonData learningInfo, string sender, string[] targets,string ossUrl,
            string clientMsgId, string sessionId, string codeMsg)
        {
            var url = this.IMHost + "/im-business/v1/msgSend";
        
            // 创建JSON对象，用于发送消息
        
            JsonData jsonData = new JsonData();
            jsonData["sender"] = sender;
            JsonData targetUsers = new JsonData();
            targetUsers.SetJsonType(JsonType.Array);
            foreach (var target in targets)
            {
                targetUsers.Add(target);
            }
            jsonData["receivers"] = targetUsers;
            jsonData["business"] = "online_class";
            jsonData["appId"] = "im-business";
            jsonData["sessionId"] = sessionId;
        
            JsonData msgBody = new JsonData();
            msgBody["contentType"] = "IMG";
            msgBody["imgMsg"] = new JsonData();
            msgBody["imgMsg"]["url"] = ossUrl; // 消息内容
            msgBody["aiCodeMsg"] = codeMsg;
            jsonData["msgBody"] = msgBody;
            
            if (!string.IsNullOrEmpty(clientMsgId))
                jsonData["clientMsgId"] = clientMsgId; // 如果客户端消息ID存在，则添加到JSON对象中
        
            JsonData extra = new JsonData();
            extra["learningInfo"] = learningInfo; // 学习信息
            msgBody["extra"] = extra;
        
            var result = await HttpRequest.Instance.SendRequest (url, jsonData, "POST", true, "application/json", false,
                type: MsgBoxType.Loading);
            
            CommonResultHandler(result, url,false);
        }
        /// <summary>
        /// Audio uses the image layout with contentType "AUDIO" and the URL under audioMsg.url, and
        /// it also reports the clip length in extra.
        /// </summary>
        public async FSTask Api_MsgSendAuido(JsonData learningInfo, string sender, string[] targets,string ossUrl,
            float duration,string clientMsgId, string sessionId, string codeMsg)
        {
            var url = this.IMHost + "/im-business/v1/msgSend";
        
            // 创建JSON对象，用于发送消息
        
            JsonData jsonData = new JsonData();
            jsonData["sender"] = sender;
            JsonData targetUsers = new JsonData();
            targetUsers.SetJsonType(JsonType.Array);
            foreach (var target in targets)
            {
                targetUsers.Add(target);
            }
            jsonData["receivers"] = targetUsers;
            jsonData["business"] = "online_class";
            jsonData["appId"] = "im-business";
            jsonData["sessionId"] = sessionId;
        
            JsonData msgBody = new JsonData();
            msgBody["contentType"] = "AUDIO";
            msgBody["audioMsg"] = new JsonData();
            msgBody["audioMsg"]["url"] = ossUrl; // 消息内容
            msgBody["aiCodeMsg"] = codeMsg;
            JsonData extra = new JsonData();
            extra["learningInfo"] = learningInfo; // 学习信息
            // The float widens to double and is rounded to one decimal with Math.Round's default
            // to-even midpoint rule, then sent as a string: 3.46f gives "3.5", and 2.25f (exact in
            // binary) gives "2.2".
            extra["audioLen"] = Math.Round(duration,1).ToString();
            msgBody["extra"] = extra;
            
            // Unlike the other senders, extra is filled before msgBody is attached to the request.
            jsonData["msgBody"] = msgBody;
            
            if (!string.IsNullOrEmpty(clientMsgId))
                jsonData["clientMsgId"] = clientMsgId; // 如果客户端消息ID存在，则添加到JSON对象中
        
            var result = await HttpRequest.Instance.SendRequest (url, jsonData, "POST", true, "application/json", false,
                type: MsgBoxType.Loading);
            
            CommonResultHandler(result, url,false);
        }
        
        //开始提问
        public async FSTask Api_IMMsgSendAiStart(JsonData learningInfo, string sender, string[] targets, string sessionId,bool isThisQuestion,string clientMsgId)
        {
            // AI start shares the sensitive endpoint and bizCode with text messages but carries no
            // text; the session id is sent both at the top level and inside msgBody.
            var url = this.IMHost + "/im-business/v1/sensitive/msgSend";

            // 创建JSON对象，用于发送消息

            JsonData jsonData = new JsonData();
            jsonData["sender"] = sender;
            JsonData targetUsers = new JsonData();
            targetUsers.SetJsonType(JsonType.Array);
            foreach (var target in targets)
            {
                targetUsers.Add(target);
            }

            jsonData["receivers"] = targetUsers;
            jsonData["business"] = "online_class";
            jsonData["appId"] = "im-business";
            jsonData["bizCode"] = "OnlineClass-IM-U3D";
            jsonData["sessionId"] = sessionId;

            JsonData msgBody = new JsonData();
            msgBody["contentType"] = "AI_START";
            msgBody["sessionId"] = sessionId;
            // isThisQuestion is sent as a JSON boolean, not converted to 1/0 as ignoreNotify is in
            // the text sender.
            msgBody["isThisQuestion"] = isThisQuestion;
            jsonData["msgBody"] = msgBody;
            if (!string.IsNullOrEmpty(clientMsgId))
                jsonData["clientMsgId"] = clientMsgId; // 如果客户端消息ID存在，则添加到JSON对象中
            
            JsonData extra = new JsonData();
            extra["learningInfo"] = learningInfo; // 学习信息
            msgBody["extra"] = extra;

            var result = await HttpRequest.Instance.SendRequest (url, jsonData, "POST", true, "application/json", false,
                type: MsgBoxType.Loading);

            CommonResultHandler(result, url,false);
        }
        
        //结束提问
        public async FSTask Api_IMMsgSendAiEnd(JsonData learningInfo, string sender, string[] targets, string sessionId,string clientMsgId)
        {
            // The AI end request mirrors AI start except that contentType is "AI_END" and there is
            // no isThisQuestion field.
            var url = this.IMHost + "/im-business/v1/sensitive/msgSend";

            // 创建JSON对象，用于发送消息

            JsonData jsonData = new JsonData();
            jsonData["sender"] = sender;
            JsonData targetUsers = new JsonData();
            targetUsers.SetJsonType(JsonType.Array);
            foreach (var target in targets)
            {
                targetUsers.Add(target);
            }

            jsonData["receivers"] = targetUsers;
            jsonData["business"] = "online_class";
            jsonData["appId"] = "im-business";
            jsonData["bizCode"] = "OnlineClass-IM-U3D";
            jsonData["sessionId"] = sessionId;

            JsonData msgBody = new JsonData();
            msgBody["contentType"] = "AI_END";
            // The session id is repeated inside msgBody, as in AI start.
            msgBody["sessionId"] = sessionId;
            jsonData["msgBody"] = msgBody;
            if (!string.IsNullOrEmpty(clientMsgId))
                jsonData["clientMsgId"] = clientMsgId; // 如果客户端消息ID存在，则添加到JSON对象中
            
            JsonData extra = new JsonData();
            extra["learningInfo"] = learningInfo; // 学习信息
            msgBody["extra"] = extra;

            var result = await HttpRequest.Instance.SendRequest (url, jsonData, "POST", true, "application/json", false,
                type: MsgBoxType.Loading);

            CommonResultHandler(result, url,false);
        }
    }
}
