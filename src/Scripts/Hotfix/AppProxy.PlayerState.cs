using System;
using System.Collections.Generic;
using Scripts.Application;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public partial class AppProxy
    {
        private readonly PlayerState _playerState = new PlayerState();

        /// <summary>Named values of the learner's state in the running course.</summary>
        public PlayerState PlayerState
        {
            get { return _playerState; }
        }

        /// <summary>What the home page tells of the room the learner came from (null: none).</summary>
        public HomeDataProxy HomeDataProxy { get; set; }

        /// <summary>
        /// The unit that the launch argument's unit info names when it is not the unit being
        /// opened, with the launch's template; empty when the launch names no other unit.
        /// </summary>
        public List<OtherUnitIdAndTemplateId> GetOtherUnitIdAndTemplateIdFromPrepareCourseArgument()
        {
            List<OtherUnitIdAndTemplateId> units = new List<OtherUnitIdAndTemplateId>();
            PrepareCourseArgument argument = AppModule.LaunchArgument as PrepareCourseArgument;
            if (argument == null || argument.data == null || argument.data.unitInfo == null)
            {
                return units;
            }
            int otherUnitId = argument.data.unitInfo.unitId;
            if (otherUnitId > 0 && otherUnitId != argument.data.unitId)
            {
                units.Add(new OtherUnitIdAndTemplateId { unitId = otherUnitId, templateId = argument.data.templateId });
            }
            return units;
        }
    }
}
