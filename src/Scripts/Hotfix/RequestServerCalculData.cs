using System.Collections.Generic;
using Dravilix.Morton3D.Player.Config;

namespace Scripts.Hotfix
{
    /// <summary>A request to calculate course variables: the course and the variables' names.</summary>
    public class RequestServerCalculData
    {
        public Course course;
        public List<string> variables;
    }
}
