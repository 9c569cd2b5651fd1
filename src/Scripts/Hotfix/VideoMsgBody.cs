/*
 * Builds a video message body from JSON, taking the url and, when present, backgroundImage.
 */
using System;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

namespace Scripts.Hotfix
{
    public class VideoMsgBody : MsgBody
    {
        public String backgroundImage;
        
        public String videoUrl;
        
        public static VideoMsgBody FromJson(JsonData jsonData)
        {
            try
            {
                // The body is created inside the try, so any failure produces null rather than a
                // partly filled body.
                VideoMsgBody videoMsgBody = new VideoMsgBody();
                //目前业务只要两个数据
                videoMsgBody.videoUrl = (string)jsonData["url"];
                if (jsonData.ContainsKey("backgroundImage"))
                {
                    videoMsgBody.backgroundImage = (string)jsonData["backgroundImage"];
                }

                return videoMsgBody;
            }
            catch (Exception e)
            {
                Debug.LogError("VideoMsgBody exception " + e.Message);
                return null;
            }
        }
    }
}
