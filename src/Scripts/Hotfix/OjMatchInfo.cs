/*
 * Reads a match's completion status and run state from JSON, resetting each to a fixed fallback
 * when its key is absent.
 */
using LitJson;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class OjMatchInfo
    {
        public OJMatchStatus status = OJMatchStatus.STARTED;
        public OJMatchCompletionStatus completionStatus = OJMatchCompletionStatus.NotParticipated;
        public void FromJson(JsonData json)
        {
            if(json.ContainsKey("completionStatus"))
            {
                // The stored integer is cast directly to the enum.
                completionStatus = (OJMatchCompletionStatus)json.ReadInt("completionStatus", 0);
            }
            else
            {
                // Reset here so that a reused instance does not keep an old value.
                completionStatus = OJMatchCompletionStatus.NotParticipated;
            }

            // Only the exact strings NOT_STARTED and STARTED map to their own states. An absent
            // key means NOT_STARTED, unlike the field's initial STARTED.
            if (json.ContainsKey("ojMatchStatus"))
            {
                string matchStatus = json.ReadString("ojMatchStatus","");
                if (matchStatus == "NOT_STARTED")
                {
                    status = OJMatchStatus.NOT_STARTED;
                }
                else if(matchStatus == "STARTED")
                {
                    status = OJMatchStatus.STARTED;
                }
                else
                {
                    // Any other string, including an empty one, counts as ENDED (finished).
                    status = OJMatchStatus.ENDED;
                }
            }
            else
            {
                status = OJMatchStatus.NOT_STARTED;
            }
        }
    }
}
