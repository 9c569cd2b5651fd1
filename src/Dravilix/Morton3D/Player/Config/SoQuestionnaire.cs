using System;

namespace Dravilix.Morton3D.Player.Config
{
    /// <summary>
    /// A questionnaire scene object: a page of choices whose images (first page, option anchor
    /// points) the live course shows. It has no actions of its own.
    /// </summary>
    public class SoQuestionnaire : SceneObject
    {
        public SoQuestionnaire(IConfig config) : base(config)
        {
            actions = new ObjectAction[0];
        }
    }
}
