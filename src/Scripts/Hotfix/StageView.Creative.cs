/*
 * Holds three small pieces for the creative stage view: an init context that carries a url, a
 * camera state that hides or shows a given camera, and a lookup that returns text from Resources
 * for a fixed set of ids.
 */
using UnityEngine;

namespace Scripts.Hotfix
{
    #region Context
    /// <summary>
    /// StageViewCreative的初始化上下文
    /// </summary>
    public class StageViewCreativeInitContext : StageViewInitContext
    {
        public string url;
    }
    #endregion

    #region CameraState
    internal class StageCameraState : CameraState
    {
        public override void PushState()
        {
            // With a null camera, both PushState and PopState do nothing, and Camera.main is left
            // untouched.
            if(null != camera)
            {
                HotLog.Debug($"[StageViewCreative]PushState=>{camera.name}");
                camera.gameObject.SetActive(false);
            }
        }

        public override void PopState()
        {
            if (null != camera)
            {
                HotLog.Debug($"[StageViewCreative]PopState=>{camera.name},old={Camera.main?.name}");
                // Camera.main only returns an enabled camera, so the previous main camera is found
                // and hidden before this camera is shown.
                Camera.main?.gameObject?.SetActive(false);
                camera.gameObject.SetActive(true);
            }
        }

        public StageCameraState(Camera camera):base(camera){}
    }
    #endregion

    #region LocalTesting
    public static class LocalTesting
    {
        /// <summary>
        /// Returns the text of the Resources TextAsset named by the id in decimal, for the two
        /// listed ids only. Any other id, or a listed id with no asset, gives string.Empty.
        /// </summary>
        public static string Inject(int mortonId)
        {
            switch (mortonId)
            {
                case 13691:
                case 13692:
                    {
                        TextAsset textAsset = Resources.Load<TextAsset>(string.Format("{0}", mortonId));
                        if (null != textAsset)
                        {
                            return textAsset.text;
                        }
                        HotLog.Debug($"[StageViewCreative]mortonId={mortonId} is not found in Resources");
                        break;
                    }
                default:
                    break;
            }
            return string.Empty;
        }

    }
    #endregion
}
