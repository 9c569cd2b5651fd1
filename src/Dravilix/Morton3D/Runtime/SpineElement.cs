/*
 * Stage element that shows a Spine skeleton prefab inside a FairyGUI Loader3D, paired with a
 * transparent graph box sized to the skeleton; the box takes the clicks because the loader is not
 * touchable. The prefab loads asynchronously, either in the constructor or through LoadImpl, and a
 * version counter lets newer loads or unloads discard stale results. Play calls made before
 * loading finishes are stored and replayed once the skeleton is ready. A non-looping animation
 * that finishes raises onComplete, and Stop falls back to the looping idle animation.
 */
using Spine.Unity;
using System;
using FairyGUI;
using UnityEngine;
using VeryFS.Framework.Runtime;

namespace Dravilix.Morton3D.Runtime
{
    public class SpineElement : GUIElement, IPlayable, ILoadable, ITicket
    {
        private const string DEFAULT_ANIMATION = "idle";
        public readonly EventListener onComplete;
        private string url = null;
        private AssetLoader mLoader;
        private SkeletonAnimation mSkeletonAnim;

        private GGraph mBox;
        public GGraph FrameBox { get { return mBox; } }

        /// <summary>
        /// ticket id to check timeout of request
        /// </summary>
        private int sessionId;
        /// <summary>
        /// loadVersion is bumped by every load start and every unload. An async load only finishes
        /// its work while its own version is still the current one.
        /// </summary>
        private int loadVersion;
        private bool loaded = false;
        private string defaultAnim = "";
        private bool defaultLoop = false;
        /// <summary>
        /// The box starts at 100 by 100 and is resized to the skeleton once loading finishes. Its
        /// scale includes DesignScale, which matches what SetScale applies later.
        /// </summary>
        public SpineElement(string url) : base(UIObjectFactory.NewObject(ObjectType.Loader3D))
        {
            onComplete = GetEventListener("onComplete");
            go.touchable = false;
            mBox = UIObjectFactory.NewObject(ObjectType.Graph).asGraph;
            mBox.SetPivot(0.5f, 0.5f);
            mBox.SetSize(100, 100);
            mBox.pivotAsAnchor = true;
            mBox.onClick.Add(GBboxOnClick);
            mBox.touchable = true;
            mBox.SetScale(AVGStage.DesignScale, AVGStage.DesignScale);

            this.url = url;
            // When enableLoadUnload is set, nothing loads here, and loading is left to LoadImpl.
            if (!enableLoadUnload)
            {
                loaded = false;
                CreateObjectAsync(url);
            }
        }

        public override void SetSortingOrder(int value)
        {
            go.sortingOrder = value;
            mBox.sortingOrder = value;
        }

        public override float Height => mBox.height;
        public override float Width => mBox.width;

        private void GBboxOnClick(FairyGUI.EventContext ctx)
        {
            Debug.LogFormat("OnClick {0} IsLoop {1} IsPlaying {2} ", name,IsLoop,IsPlaying);
            // Clicks reach listeners only while the animation loops or after a one-shot animation
            // has finished.
            if (!IsLoop && IsPlaying) return;
            Debug.Log("OnClick 2 "+name);
            DispatchEvent("onClick", this, ctx);
        }

        public override void SetScale(float scale)
        {
            base.SetScale(scale);
            // The box gets the element's scale multiplied by DesignScale; for example, a scale of
            // 2 with a DesignScale of 0.5 gives the box a scale of 1.
            scale *= AVGStage.DesignScale;
            mBox.SetScale(scale, scale);
        }

        protected override void LoadImpl()
        {
            loaded = false;
            CreateObjectAsync(url);
        }

        protected override void UnloadImpl()
        {
            // Bumping the version makes any load still awaiting its asset return without
            // instantiating the prefab.
            loadVersion++;
            mLoader?.Release();
            mLoader = null;
            if (null != mSkeletonAnim)
            {
                GameObject.Destroy(mSkeletonAnim.gameObject);
                mSkeletonAnim = null;
            }
        }

        async void CreateObjectAsync(string url)
        {
            int version = 0;
            try
            {
                // The version is taken after Unload, so it belongs to this load. Any earlier load
                // still awaiting its asset then sees a different number and returns.
                Unload();
                version = ++loadVersion;

                mLoader = AssetLoader.StartLoad(url);
                var prefab = await mLoader.WaitForCompletion() as GameObject;
                if (version != loadVersion) return;
                GameObject inst = prefab != null ? GameObject.Instantiate(prefab) : null;
                if (inst == null)
                {
                    throw new Exception("CreatePrefabInstance: prefab, instance is null," + url);
                }

                StageCamera sc = StageCamera.main.GetComponent<StageCamera>();
                Vector3 size = inst.GetComponent<MeshRenderer>().bounds.size;
                // Renderer bounds in world units are converted to pixels using the stage camera's
                // units per pixel and the UI content scale factor. The result sizes both the
                // wrapped target and the hit box.
                size = size / sc.unitsPerPixel / UIContentScaler.scaleFactor;
                Vector3 scale = GRoot.inst.displayObject.cachedTransform.lossyScale;
                // Dividing by the root's lossy scale cancels the UI scaling on the instance. This
                // scale is overwritten below when the skeleton data has a positive scale.
                inst.transform.localScale = new Vector3(1f / scale.x, 1f / scale.y, 1);
                var g3d = go.asLoader3D;
                g3d.SetWrapTarget(inst, false, (int)size.x, (int)size.y);
                mBox.SetSize(size.x, size.y);
                mBox.DrawRect(size.x, size.y, 1, new Color(0, 0, 0, 0), new Color(0, 0, 0, 0));

                //initAnimationState
                mSkeletonAnim = inst.GetComponent<SkeletonAnimation>();
                if (null != mSkeletonAnim && null != mSkeletonAnim.skeletonDataAsset && mSkeletonAnim.skeletonDataAsset.scale > 0)
                {
                    float s = 1f / mSkeletonAnim.skeletonDataAsset.scale;
                    inst.transform.localScale = new Vector3(s, s, 1);
                }
                // Once loaded is true, Play acts immediately instead of storing its arguments.
                loaded = true;
                if (mSkeletonAnim == null || mSkeletonAnim.AnimationState==null)
                {
                    Debug.LogError("SpineElement: AnimationState==null , " + url);
                    return;
                }
                mSkeletonAnim.AnimationState.Complete +=  OnStateComplete;
                // This replays the last animation that was requested before loading finished.
                if(!string.IsNullOrEmpty(defaultAnim))
                {
                    Play(defaultAnim, defaultLoop);
                }
            }
            catch (ResourceLoaderException e)
            {
                // The failed loader is released only if this load is still current, and mLoader is
                // cleared only if it still points at that same loader.
                if (version == loadVersion) e.loader.Release();
                if(e.loader==mLoader)
                {
                    mLoader = null;
                }
                Debug.LogError("SpineElement: " + e.Message + " , " + url);
            }
            catch (Exception e)
            {
                if (version == loadVersion)
                {
                    mLoader?.Release();
                    mLoader = null;
                }
                Debug.LogError("SpineElement: " + e.Message + " , " + url);
            }
        }


        public override void AddToStage()
        {
            base.AddToStage();
            go.parent.AddChild(mBox);
            mBox.SetXY(go.x, go.y);
            mBox.AddRelation(go, RelationType.Center_Center);
            mBox.AddRelation(go, RelationType.Middle_Middle);
        }

        public override void RemoveFromStage()
        {
            base.RemoveFromStage();
            mBox.relations.ClearAll();
            mBox.RemoveFromParent();
        }

        /// <summary>
        /// sessionId increases with every call, including calls made before loading, and is exposed
        /// as TicketId. Before loading, the arguments only overwrite the pending default. After
        /// loading, the track is cleared, the speed is applied, an empty key sets an empty
        /// animation, and Update(0) applies the new state at once.
        /// </summary>
        public void Play(string animationKey, bool isLoop = false)
        {
            sessionId++;
            if (!loaded)
            {
                defaultAnim = animationKey;
                defaultLoop = isLoop;
                return;
            }
            if (mSkeletonAnim == null)
            {
                MortonLog.Info($"{name} mSkeletonAnim is null");
                return;
            }
            var stateService = mSkeletonAnim.AnimationState;
            stateService.TimeScale = Speed;


            mSkeletonAnim.ClearState();
            if (string.IsNullOrEmpty(animationKey))
            {
                stateService.SetEmptyAnimation(0, 0);
            }
            else
            {
                stateService.SetAnimation(0, animationKey, isLoop);
            }

            mSkeletonAnim.Update(0);
            mSkeletonAnim.loop = isLoop;


        }

        void OnStateComplete(Spine.TrackEntry trackEntry)
        {
            // Looping tracks never raise onComplete; only one-shot animations report their name.
            if (trackEntry.Loop) return;
            MortonLog.Info(string.Format("OnStateComplete: {0},{1}", trackEntry.Animation.Name, trackEntry.TrackIndex));
            DispatchEvent("onComplete", this, trackEntry.Animation.Name);
        }

        public void Stop()
        {
            if (null == mSkeletonAnim) return;
            try
            {
                // If idle is already the current animation, nothing changes, so repeated Stop
                // calls do not restart it. If setting idle throws, the track is emptied and
                // looping is turned off instead.
                if (CurrentTrackEntry == null || CurrentTrackEntry.Animation.Name != DEFAULT_ANIMATION)
                {
                    mSkeletonAnim.ClearState();
                    mSkeletonAnim.state.SetAnimation(0, DEFAULT_ANIMATION, true);
                }
            }
            catch
            {
                mSkeletonAnim.loop = false;
                mSkeletonAnim.state.SetEmptyAnimation(0,0);
            }
        }



        private Spine.TrackEntry CurrentTrackEntry => mSkeletonAnim.state.GetCurrent(0);

        public bool IsLoading => mLoader != null && !mLoader.isCompleted;
        public bool IsLoop => null != mSkeletonAnim ? mSkeletonAnim.loop : false;
        /// <summary>
        /// Playing means the asset loaded successfully and track 0 has an entry that has not
        /// completed.
        /// </summary>
        public bool IsPlaying => mLoader != null && mLoader.isSuccess && CurrentTrackEntry != null && !CurrentTrackEntry.IsComplete;

        public string CurrentKey
        {
            get
            {
                return mLoader != null && mLoader.isSuccess && CurrentTrackEntry != null ? CurrentTrackEntry.Animation.Name : string.Empty;
            }
        }

        public float Speed { get; set; } = 1f;

        public int TicketId => sessionId;

        public override void Dispose()
        {
            mBox?.Dispose();
            mLoader?.Release();
            if (null != mSkeletonAnim)
            {
                GameObject.Destroy(mSkeletonAnim.gameObject);
                mSkeletonAnim = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// 解除跟随关系，让go跟随FrameBox变化
        /// </summary>
        public void GoFollowFrameBox()
        {
            // Clearing the box's relations drops the ones that AddToStage set up, so after this,
            // moving the box drives go.
            mBox.relations.ClearAll();
            this.go.AddRelation(mBox, RelationType.Center_Center);
            this.go.AddRelation(mBox, RelationType.Middle_Middle);
        }

        /// <summary>
        /// 解除跟随关系，让FrameBox跟随go变化
        /// </summary>
        public void FrameBoxFollowGo()
        {
            go.relations.ClearAll();
            mBox.AddRelation(go, RelationType.Center_Center);
            mBox.AddRelation(go, RelationType.Middle_Middle);
        }
    }
}
