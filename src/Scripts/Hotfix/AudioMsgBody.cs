/*
 * Holds a voice message's remote URL, its length and its downloaded local path.
 */
namespace Scripts.Hotfix
{
    public class AudioMsgBody : MsgBody
    {
        public string ossUrl;
        
    
        public float length;
        
        public string localUrl;
    }
}
