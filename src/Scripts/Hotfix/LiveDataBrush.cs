/*
 * Forwards the expand payload of every live message straight to the EVT_BRUSH_RAMOTE_OPERATE
 * notification, sent immediately and without logging; heartbeats and null payloads are dropped.
 */
using Common;
using LitJson;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public class LiveDataBrush : LiveDataBase
    {
        public override void UpdateLiveData(Msg msg, JsonData expand)
        {
            if (expand == null)
            {
                return;
            }

            if (msg.MsgType == MsgType.HEART_BEAT)
            {
                return;
            }
            VeryFacade.Instance.SendNoLogNotificationImmediately("EVT_BRUSH_RAMOTE_OPERATE", expand);
        }
    }
}
