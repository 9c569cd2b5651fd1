/*
 * Wraps one teacher intro video entry. It holds the parsed record in Data and lazily creates a
 * non-pausable media player in Init. AddChild attaches that player's display container under a UI
 * component the caller supplies, sized to the root UI rectangle, and UnInit tears both down. Id
 * reads through to Data, so lookups by id match the record last passed to ReadData. Init must run
 * before AddChild, because AddChild takes the container from MainPlayer.
 */
using Common;
using LitJson;
using UnityEngine;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;
using FairyGUI;

namespace Scripts.Hotfix
{
    public class LiveDataTeacherIntroVideo
    {
        /// <summary>
        /// Created along with the wrapper, so Id can always read Data.Id. ReadData feeds JSON into
        /// this same instance rather than replacing it.
        /// </summary>
        public LiveDataVideoShowMp4 Data = new LiveDataVideoShowMp4();
        public LiveReplayMediaPlayer MainPlayer = null;
        /// <summary>
        /// Stays empty until a caller assigns it after fetching the address.
        /// </summary>
        public string Url = "";
        public string Id { get => Data.Id; }
        public LiveDataTeacherIntroVideo()
        {

        }

        public void ReadData(JsonData _json)
        {
            Data.ReadData(_json);
        }

        public void Init()
        {
            // Repeated calls keep the existing player instead of creating a second one.
            if (MainPlayer != null) return;
            MainPlayer = new LiveReplayMediaPlayer(null, false);
            MainPlayer.CanPause = false;
            MainPlayer.GetContainer().updatePixelPerfect = true;
        }

        /// <summary>
        /// With false, the player is still destroyed and released, but the container is not
        /// detached here, and container and parentContainer keep their values.
        /// </summary>
        public void UnInit(bool _destroyContainer)
        {
            if (MainPlayer != null)
            {
                MainPlayer.Destroy(_destroyContainer);
            }

            MainPlayer = null;
            if (_destroyContainer && container != null)
            {
                parentContainer.RemoveChild(container, true);
                container = null;
                parentContainer = null;
            }
        }

        GComponent container = null;
        GComponent parentContainer = null;
        public void AddChild(GComponent _container)
        {
            // When moving to a different parent, the container is first removed and disposed (the
            // true argument) from the old one. Both links are then reset so the new container is
            // taken fresh from MainPlayer.
            if(parentContainer != null && parentContainer != _container)
            {
                parentContainer.RemoveChild(container, true);
                parentContainer = null;
                container = null;
            }
            // Adding to the same parent again does nothing, so repeated calls neither stack
            // children nor resize.
            if (parentContainer == _container) return;
            parentContainer = _container;
            container = MainPlayer.GetContainer();
            parentContainer.AddChild(container);
            container.position = new Vector3(0, 0, 1);
            Vector2 size = GetForceFitWH();
            container.SetSize(size.x, size.y);
        }

        public void UpdateSize()
        {
            Vector2 size = GetForceFitWH();
            container.SetSize(size.x, size.y);
        }

        public void Close()
        {
            if (MainPlayer != null && MainPlayer.State == LiveReplayMediaPlayerState.Playing)
            {
                MainPlayer.Close(false);
            }
        }

        /// <summary>
        /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right. Subtracting corner
        /// 0 from corner 2 gives the width and height, so (0,0) and (1280,720) yield 1280 x 720 in
        /// world units.
        /// </summary>
        private Vector2 GetForceFitWH()
        {
            RectTransform rect = GRoot.inst.displayObject.cachedTransform as RectTransform;
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            return new Vector2(corners[2].x - corners[0].x, corners[2].y - corners[0].y);
        }
    }
}
