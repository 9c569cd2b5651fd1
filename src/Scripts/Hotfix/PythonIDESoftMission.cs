/*
 * Python IDE mission panel that requires a PythonMortonSoftViewController and defers everything
 * else to CodeCommonMission.
 */
using FairyGUI;

namespace Scripts.Hotfix
{
    public class PythonIDESoftMission : CodeCommonMission
    {
        public PythonIDESoftMission(PythonMortonSoftViewController ideViewController, GComponent viewCom) : base(ideViewController, viewCom)
        {
        }
    }
}
