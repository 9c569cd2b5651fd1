using System;
using System.Collections.Generic;
using System.Text;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A request for one unit of a live room's course (the same endpoint as
    /// WebAPI.RequestRoomUnitData), sent with the given extra headers; its answer is parsed into
    /// a unit.
    /// </summary>
    public class UnitResp
    {
        private readonly Dictionary<string, string> _header;
        private readonly int _subjectId;
        private readonly int _templateId;
        private readonly int _levelId;
        private readonly int _unitId;

        public UnitResp(Dictionary<string, string> header, int subjectId, int templateId, int levelId, int unitId)
        {
            _header = header;
            _subjectId = subjectId;
            _templateId = templateId;
            _levelId = levelId;
            _unitId = unitId;
        }

        /// <summary>
        /// Sends the request; completes with the unit, or null when no answer came, the answer
        /// carries an error code or holds no valid unit.
        /// </summary>
        public async FSTask<UnitItemMoton> SendReqAsync()
        {
            JsonData body = new JsonData();
            body["subjectId"] = _subjectId;
            body["templateId"] = _templateId;
            body["levelId"] = _levelId;
            body["unitId"] = _unitId;
            byte[] upload = Encoding.UTF8.GetBytes(JsonMapper.ToJson(body));
            string url = WebAPI.Instance.strHost + "/courseware/course/unit/showSchool";
            var data = await HttpRequest.Instance.AsyncRequest(url, upload: upload, contentType: "application/json", extraHeader: _header);
            if (string.IsNullOrEmpty(data.response))
                return null;
            try
            {
                JsonData reply = JsonMapper.ToObject(data.response);
                if (reply.ContainsKey("code") && (int)reply["code"] != 0)
                {
                    Debug.LogErrorFormat("[UnitResp] errorCode {0}", (int)reply["code"]);
                    return null;
                }
                if (!reply.ContainsKey("data") || reply["data"] == null || !reply["data"].ContainsKey("unitInfo"))
                    return null;
                var unit = new UnitItemMoton();
                if (!unit.TryParse(reply["data"]["unitInfo"]))
                    return null;
                unit.subjectId = _subjectId;
                unit.templateId = _templateId;
                unit.levelId = _levelId;
                return unit;
            }
            catch (Exception e)
            {
                Debug.LogErrorFormat("[UnitResp] exception {0}", e.Message);
                return null;
            }
        }
    }
}
