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
        /// Sends the request through AppProxy.ReqUnitData, the app's own request of a live room's
        /// unit: it puts the answer's template, level and unit into the course data, where the
        /// live course looks the unit up (GetLiveCourseLearningUnitData). Completes with the unit,
        /// or null when no answer came or it holds no valid unit. The extra headers are not sent
        /// (that request takes none).
        /// </summary>
        public async FSTask<UnitItemMoton> SendReqAsync()
        {
            var appProxy = VeryFS.Framework.Runtime.MVC.VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
            return await appProxy.ReqUnitData(_subjectId, _templateId, _levelId, _unitId);
        }
    }
}
