/*
 * Prefetches upcoming course videos through a local streaming proxy, so a player can start a video
 * from data that has already been fetched. TryCacheNextVideo sets the starting object. Update then
 * polls every running VideoCacheTrigger. Each time the active trigger succeeds, CacheNextVideo
 * searches for the next uncached video and starts a trigger for it: first in the current scene's
 * autoExecLogic, then in its listenEvents, then in the next course node's scene or in the node's
 * child scenes. Take turns a video that has a trigger into a proxy URL. A quality change disposes
 * all triggers and restarts the search from the last starting object.
 */
using System.Collections.Generic;
using Dravilix.Morton3D.Player;
using Dravilix.Morton3D.Player.Config;
using Scripts.Hotfix;
using UnityEngine;

namespace Dravilix.Morton3D.Player
{
    public class VideoPlayerStreaming
    {
        public const string TAG = "[VideoPlayerStreaming]";
        
        public const bool EnableDebug = false;
        
        /// <summary>
        /// Local proxy on port 28080 with the "VideoCache" folder; Dispose and
        /// HandleApplicationQuitting set it to null.
        /// </summary>
        private StreamingVideoProxy _proxy;
        private global::VideoQualityManage _videoQualityManage;
        private MortonPlayer _player;
        /// <summary>
        /// Scene of the object passed to TryCacheNextVideo; CanStopCache never skips this scene.
        /// </summary>
        private Scene _fromScene;
        /// <summary>
        /// First later scene in which the search found a video; once it is set, CanStopCache skips
        /// every other scene.
        /// </summary>
        private Scene _nextScene;
        /// <summary>
        /// Kept so RecacheNextVideo can restart the search from the same object after a quality
        /// change.
        /// </summary>
        private SceneObject _fromSource;
        private VideoPlayerStreamingDebug _debug;
        
        /// <summary>
        /// The trigger whose successful finish makes Update look for the next video.
        /// </summary>
        VideoCacheTrigger _activeTrigger = null;
        /// <summary>
        /// Videos whose triggers finished with success; the search skips them, and HasCache reads
        /// them.
        /// </summary>
        private List<SoVideo> _cachedVideos = new List<SoVideo>();
        /// <summary>
        /// Triggers that are running or finished with success, kept across TryCacheNextVideo calls
        /// so earlier downloads can be reused; Update and StartNewTrigger remove the ones that
        /// failed.
        /// </summary>
        private List<VideoCacheTrigger> _inprogressTriggers = new List<VideoCacheTrigger>();
        /// <summary>
        /// Triggers started since the last TryCacheNextVideo; that call clears the list without
        /// disposing its entries, and only RecacheNextVideo disposes them.
        /// </summary>
        private List<VideoCacheTrigger> _triggers = new List<VideoCacheTrigger>();
        /// <summary>
        /// Set when a search finds nothing, so Update stops starting new searches until
        /// TryCacheNextVideo or RecacheNextVideo clears it.
        /// </summary>
        private bool _cacheStopped = false;
        /// <summary>
        /// Zero means no seek start is recorded.
        /// </summary>
        private float _lastSeekStart;
        
        public StreamingVideoProxy Proxy => _proxy;

        /// <summary>
        /// Starts the proxy at once and subscribes to quality changes and application quit; Dispose
        /// removes both subscriptions.
        /// </summary>
        public VideoPlayerStreaming(MortonPlayer player)
        {
            _videoQualityManage = new global::VideoQualityManage();
            _proxy = new StreamingVideoProxy(28080, "VideoCache");
            _proxy.Start();
            _player = player;
            
            VideoPlayerType.OnQualityChanged += HandleVideoQualityChanged;
            Application.quitting += HandleApplicationQuitting;
        }

        /// <summary>
        /// The quality handler is removed in finally, so it comes off even if disposing the debug
        /// view or the proxy throws; triggers are not disposed here.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Application.quitting -= HandleApplicationQuitting;
                _debug?.Dispose();
                _debug = null;
                _cachedVideos.Clear();
                _proxy?.Dispose();
                _proxy = null;
            }
            catch (System.Exception e)
            {
                HotLog.Debug($"{TAG}Dispose error={e}");
            }
            finally
            {
                VideoPlayerType.OnQualityChanged -= HandleVideoQualityChanged;
            }
        }
        
        /// <summary>
        /// Resets only the search state; _inprogressTriggers and _cachedVideos survive, so a video
        /// fetched earlier is reused rather than fetched again.
        /// </summary>
        public void TryCacheNextVideo(SceneObject actionObject)
        {
            _activeTrigger = null;
            _cacheStopped = false;
            _triggers.Clear();
            
            _fromSource = actionObject;
            _fromScene = actionObject.scene;
            _nextScene = null;

            _debug?.SetShowPlayingInfo(false, null);

            RestartFromSceneObject(actionObject);
        }

        public void HidePlayingInfo()
        {
            _debug?.SetShowPlayingInfo(false, null);
        }

        /// <summary>
        /// A video source gets its own trigger, which StartNewTrigger always makes active, so the
        /// next search waits for Update to see it finish; any other object starts the search at
        /// once.
        /// </summary>
        void RestartFromSceneObject(SceneObject sceneObject)
        {
            if (sceneObject is SoVideo video)
            {
                StartNewTrigger(video);
                HotLog.Debug("[VideoPlayerStreaming]RestartFromSceneObject from source " 
                             + sceneObject.uniqueName + ", it's video, so we wait for the video's buffering-finished!");
            }

            if (_activeTrigger == null)
            {
                HotLog.Debug("[VideoPlayerStreaming]RestartFromSceneObject from source " 
                             + sceneObject.uniqueName + ", it's not video, find next video to cache!");
                CacheNextVideo(sceneObject.scene, sceneObject);
            }
        }
        
        /// <summary>
        /// Reuses the trigger already held for this video unless it finished and failed. For
        /// example, a trigger with isDone true and success false is dropped and a fresh one is
        /// started. A reused trigger is not added to _triggers again.
        /// </summary>
        private void StartNewTrigger(SoVideo video)
        {
            VideoCacheTrigger inprogressTrigger = _inprogressTriggers.Find(x => x.video == video);
            if (inprogressTrigger != null && inprogressTrigger.isDone && !inprogressTrigger.success)
            {
                _inprogressTriggers.Remove(inprogressTrigger);
                inprogressTrigger = null;
            }
            
            if (inprogressTrigger == null)
            {
                inprogressTrigger = new VideoCacheTrigger();
                inprogressTrigger.Start(_proxy, video, _videoQualityManage);
                _triggers.Add(inprogressTrigger);
                _inprogressTriggers.Add(inprogressTrigger);
                _activeTrigger = inprogressTrigger;
            }
            else
            {
                _activeTrigger = inprogressTrigger;
            }
        }

        /// <summary>
        /// The index moves on only when the entry stays, so RemoveAt does not skip the element that
        /// slides down. Example: with [A failed, B pending], i=0 removes A, B moves to index 0 and
        /// is checked next.
        /// </summary>
        public void Update()
        {
            if (_inprogressTriggers.Count > 0)
            {
                for (int i = 0; i < _inprogressTriggers.Count;)
                {
                    VideoCacheTrigger trigger = _inprogressTriggers[i];
                    if (trigger.isDone)
                    {
                        if (trigger.success)
                        {
                            if (!_cachedVideos.Contains(trigger.video))
                            {
                                _cachedVideos.Add(trigger.video);
                            }
                            i++;
                        }
                        else
                        {
                            _inprogressTriggers.RemoveAt(i);
                        }
                    }
                    else
                    {
                        i++;
                    }
                }
                
                // CacheVideo makes the newly found video's trigger the active one, so the chain
                // moves one video at a time and only after a success; a failed active trigger
                // halts it.
                if (_activeTrigger != null && _activeTrigger.isDone && _activeTrigger.success && !_cacheStopped)
                {
                    HotLog.Debug("[VideoPlayerStreaming]current video player cache finished, trying to cache next video");
                    
                    CacheNextVideo(_activeTrigger.video.scene, _activeTrigger.video);
                }
            }
        }
        
        /// <summary>
        /// Pairs with RecordSeekEnd to measure seek time in real seconds.
        /// </summary>
        public void RecordSeekStart()
        {
            _lastSeekStart = Time.realtimeSinceStartup;
            Debug.Log($"{TAG}RecordSeekStart at {_lastSeekStart}");
        }
        
        public void RecordSeekEnd()
        {
            // An end with no recorded start is ignored; the reset to zero stops one start from
            // being counted twice.
            if (_lastSeekStart > 0)
            {
                var elapsed = Time.realtimeSinceStartup - _lastSeekStart;
                Debug.Log($"{TAG}RecordSeekEnd at {Time.realtimeSinceStartup}, elapsed={elapsed}");
                _debug?.SetLastSeekTime(elapsed);
                _lastSeekStart = 0;
            }
        }

        /// <summary>
        /// True only for a SoVideo whose trigger has finished with success; any other context gives
        /// false.
        /// </summary>
        public bool HasCache(object context)
        {
            if (context is SoVideo video)
            {
                if (_cachedVideos.Contains(video))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Also true for a trigger that finished with success, because those stay in
        /// _inprogressTriggers.
        /// </summary>
        public bool IsCacheInProgress(object context)
        {
            if (context is SoVideo video)
            {
                if (_inprogressTriggers.Find(x => x.video == video) != null)
                {
                    return true;
                }
            }

            return false;
        }
        
        /// <summary>
        /// The context must be a SoVideo; the direct cast throws for any other type. The method
        /// returns a proxy URL, or null when no trigger exists or when the cache lags too far
        /// behind.
        /// </summary>
        public string Take(UINewVideoPlayer p, object context)
        {
            SoVideo soVideo = (SoVideo)context;

            VideoCacheTrigger trigger = _inprogressTriggers.Find(x => x.video == soVideo);
            if (trigger != null)
            {
                if (p.enableExceptionRecover)
                {
                    // If no play record exists, the target is 0, so this check passes for any
                    // progress that is not below -10.
                    var targetProgress = VideoPlayRecords.inst.Current != null ? VideoPlayRecords.inst.Current.progress : 0; 
                    // Rejects a cache more than 10 progress units behind the recorded position.
                    // For example, progress 5 against target 20 gives -15, which is below -10, so
                    // the method returns null.
                    if ((trigger.progress - targetProgress) < -10)
                    {
                        HotLog.Debug($"{TAG}Take cached video trigger failed, cached video progress {trigger.progress} is far awary from target {targetProgress}!");
                        _debug?.SetShowPlayingInfo(true, null);
                        return null;
                    }
                }
                
                HotLog.Debug($"{TAG}Take cached video trigger success, target={trigger.video}, cache progress={trigger.progress}!");
                
                _debug?.SetShowPlayingInfo(true, trigger);
                // Selects the resource URL for the current quality and wraps it in a proxy URL, so
                // playback reads through the cache.
                _videoQualityManage.SetVideoUrl(soVideo.videoRes.GetURL(), VideoPlayerType.VideoQuality);
                return _proxy.BuildUrl(_videoQualityManage.getVideoUrl());
            }

            HotLog.Debug("[VideoPlayerStreaming]Take cached video trigger failed, no cached video trigger!");
            _debug?.SetShowPlayingInfo(true, null);
            
            return null;
        }
        
        private void HandleApplicationQuitting()
        {
            _proxy?.Dispose();
            _proxy = null;
        }

        /// <summary>
        /// For a group, the scan starts just after the ObjectCommand of currentObject, or from
        /// index 0 when there is none, since FindIndex then gives -1. Only direct ObjectCommand
        /// children are checked, so nested groups are passed over. For a single ObjectCommand, the
        /// method returns its SoVideo only if it has a resource, is not currentObject and is not
        /// cached.
        /// </summary>
        private SoVideo FindVideoInSceneCommand(Scene scene, SceneCommand sceneCmd, SceneObject currentObject)
        {
            if (sceneCmd is GroupCommand group)
            {
                var commands = group.commands;
                int index = -1;
                if (currentObject != null)
                {
                    index = commands.FindIndex(x => x is ObjectCommand objectCmd
                                                    && objectCmd.objectId == currentObject.id);
                }
                
                for (int i = index + 1; i < commands.Count; i++)
                {
                    SceneCommand c = commands[i];
                    
                    ObjectCommand objectCmd = c as ObjectCommand;
                    if (objectCmd != null)
                    {
                        var video = FindVideoInSceneCommand(scene, c, currentObject);
                        if (video != null)
                        {
                            if (!_cachedVideos.Contains(video))
                            {
                                return video;
                            }
                        }
                    }
                }
            }
            else if (sceneCmd is ObjectCommand objectCmd)
            {
                SceneObject senceObject = scene.FindObject(objectCmd.objectId);
                if (senceObject is SoVideo soVideo)
                {
                    if (soVideo.videoRes != null) // 视频如果没有绑定视频资源则忽略缓存
                    {
                        if (senceObject != currentObject)
                        {
                            if (!_cachedVideos.Contains(soVideo))
                            {
                                HotLog.Debug($"{TAG}CacheNextVideo, video is found! scene id={scene.id}, name={scene.name}, nodeId={scene.ParentId}" + ", video name=" + soVideo.uniqueName);
                                return soVideo;
                            }    
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true, meaning the scene is skipped, only after _nextScene is chosen and the
        /// target is a different scene; the source scene is never skipped.
        /// </summary>
        bool CanStopCache(Scene targetScene)
        {
            if (_fromScene == targetScene)
            {
                return false;
            }

            if (_nextScene != null)
            {
                return _nextScene != targetScene;
            }

            return false;
        }

        /// <summary>
        /// A found video gets its trigger started here and is returned. The recursive calls for
        /// later scenes pass a null currentObject, so they search each scene from its first
        /// command. Because the nested call already starts the trigger, the caller only records
        /// _nextScene.
        /// </summary>
        private SoVideo CacheNextVideo(Scene scene, SceneObject currentObject)
        {
            SoVideo foundVideo = null;
            
            if (scene != null)
            {
                if (scene.autoExecLogic != null)
                {
                    foundVideo = FindVideoInSceneCommand(scene, scene.autoExecLogic, currentObject);
                    if (foundVideo != null && _cachedVideos.Contains(foundVideo))
                    {
                        foundVideo = null;
                    }
                }


                if (foundVideo == null)
                {
                    if (scene.listenEvents != null)
                    {
                        // Stops at the first event whose logic yields an uncached video.
                        for (int i = 0; i < scene.listenEvents.Length; i++)
                        {
                            Scene.Event evt = scene.listenEvents[i];
                            if (evt != null)
                            {
                                if (evt.execLogic != null)
                                {
                                    foundVideo = FindVideoInSceneCommand(scene, evt.execLogic, currentObject);
                                    if (foundVideo != null)
                                    {
                                        if (_cachedVideos.Contains(foundVideo))
                                        {
                                            foundVideo = null;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    
                }
            }
            
            if (foundVideo == null)
            {
                if (scene != null)
                {
                    // When the course has no next node, the node's children are tried in order,
                    // and the first child scene that yields a video becomes _nextScene.
                    CourseNode node = _player.Course.GetNodeBySceneId(scene.id);
                    CourseNode nextNode = _player.Course.GetNextNode(node);
                    if (nextNode == null)
                    {
                        for (int i = 0; i < node.children.Count; i++)
                        {
                            CourseNode child = node.children[i];
                            if (child != null && child.scene != null)
                            {
                                if (CanStopCache(child.scene))
                                {
                                    continue;
                                }

                                foundVideo = CacheNextVideo(child.scene, null);
                                if (foundVideo != null)
                                {
                                    if (_cachedVideos.Contains(foundVideo))
                                    {
                                        foundVideo = null;
                                    }
                                    else
                                    {
                                        _nextScene = child.scene;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else if (nextNode.scene != null)
                    {
                        if (!CanStopCache(nextNode.scene))
                        {
                            foundVideo = CacheNextVideo(nextNode.scene, null);
                            if (foundVideo != null)
                            {
                                if (_cachedVideos.Contains(foundVideo))
                                {
                                    foundVideo = null;
                                }
                                else
                                {
                                    _nextScene = nextNode.scene;
                                }
                            }
                        }
                    }

                    // Nothing is left to fetch from this scene onward, so Update stops searching.
                    if (foundVideo == null)
                    {
                        _cacheStopped = true;
                    }
                }
                else
                {
                    _cacheStopped = true;
                    HotLog.Debug($"{TAG}CacheNextVideo, no scene now, terminate!");
                }
            }
            else
            {
                CacheVideo(foundVideo);
            }

            return foundVideo;
        }

        private void CacheVideo(SoVideo video)
        {
            StartNewTrigger(video);
        }

        /// <summary>
        /// Disposes every trigger and forgets every cached video, so that each video is fetched
        /// again at the new quality, starting from the last source object.
        /// </summary>
        void RecacheNextVideo()
        {
            _cachedVideos.Clear();
            _nextScene = null;

            for (int i = 0; i < _triggers.Count; i++)
            {
                _triggers[i].Dispose();
            }
            _triggers.Clear();
            _activeTrigger = null;
            _cacheStopped = false;

            for (int i = 0; i < _inprogressTriggers.Count; i++)
            {
                _inprogressTriggers[i].Dispose();
            }
            _inprogressTriggers.Clear();
            
            if (_fromSource != null)
            {
                RestartFromSceneObject(_fromSource);
            }
        }

        void HandleVideoQualityChanged()
        {
            RecacheNextVideo();
        }
    }
}
