/*
 * Reads an audio resource from audioUrl and an integer repeat count from cycleTimes in the config.
 */
namespace Dravilix.Morton3D.Player.Config
{
    public class SoAudio : SceneObject
    {
        public OnlineRes audioRes;
        public int cycleTimes;

        public SoAudio(IConfig config) : base(config)
        {
            audioRes = new OnlineRes(config.Read("audioUrl"), true);
            cycleTimes = config.ReadInt("cycleTimes");
        }
    }
}
