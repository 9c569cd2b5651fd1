/*
 * Holds one practice run's behaviour values, where -1 marks a value as not set. ToJson writes only
 * the values that are zero or above and turns the two flags into booleans. Build copies all four
 * values into a target object and creates that object first if the reference is null.
 */
using LitJson;

namespace Dravilix.Morton3D.Player
{
    //行为信息，基于一次作答全过
    public class BehaviorInfo
    {
        public int isFirstTry = -1; // 是否首次作答，指用户是否一次作答
        public int isAllCorrect = -1; // 是否全对，针对整个练习，是否所有题目的都达到正确答案（灰箱到白箱）
        public int remainingSecond = -1; // 指完成这个练习还剩余多长时间，这个可能需要增加限时限制，系统上报练习限时，学生完成练习的用时上报，那么剩余时间就能计算出来
        public int bonusNum = -1; // 获得的星星个数，整个练习一共获得多少颗星星
        public JsonData ToJson()
        {
            var json = new JsonData();
            // For example, isFirstTry 2 becomes true, 0 becomes false, and -1 leaves the key out
            // entirely, so the server never sees the sentinel.
            if (isFirstTry >= 0)
            {
                json["isFirstTry"] = isFirstTry != 0;//0否
            }

            if (isAllCorrect >= 0)
            {
                json["isAllCorrect"] = isAllCorrect != 0;//0否
            }

            if (remainingSecond >= 0)
            {
                json["remainingSecond"] = remainingSecond;
            }

            if (bonusNum >= 0)
            {
                json["bonusNum"] = bonusNum;
            }

            return json;
        }

        /// <summary>Copies this question's behaviour values into <paramref name="target"/>.</summary>
        public void Build(ref BehaviorInfo target)
        {
            if (target == null)
            {
                target = new BehaviorInfo();
            }
            target.isFirstTry = isFirstTry;
            target.isAllCorrect = isAllCorrect;
            target.remainingSecond = remainingSecond;
            target.bonusNum = bonusNum;
        }
    }
}
