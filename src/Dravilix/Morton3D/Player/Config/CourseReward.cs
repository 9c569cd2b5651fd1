/*
 * Two small records read from config: display details for a reward, with defaults, and a required
 * reward key with its count.
 */
using LitJson;

namespace Dravilix.Morton3D.Player.Config
{
    public class CourseRewardDetail
    {
        public string animationType;
        public string copyWriting;

        public CourseRewardDetail(IConfig config)
        {
            this.animationType = config.ReadString("animationType", "default");
            this.copyWriting = config.ReadString("copyWriting", "");
        }
    }

    public class CourseReward
    {
        public string rewardKey;
        public int numberOfRewards;

        public CourseReward(IConfig config)
        {
            // Both keys are required, and a missing one throws; a null value gives an empty string
            // or 0.
            this.rewardKey = config.ReadString("rewardKey");
            this.numberOfRewards = config.ReadInt("numberOfRewards");
        }
    }
}
