/*
 * Holds the offline classroom's "jump to node" state and carries the course player to a preset
 * node once, when that node is unfinished and the course is ready. The owner calls Update
 * regularly, which runs CheckJumpNode. CheckJumpNode acts only when JumpToNode is set and
 * IsJumpNodeReady is true. The scene and question-view callbacks switch that readiness flag and
 * drop the courseware's jump action. After one attempt, JumpToNode is cleared, so a new target
 * must be set through SetJumpToNode or the property. On reconnect the class asks the app and
 * learning proxies to fetch lock-screen, jump-node and exam data again.
 */
using Dravilix.Morton3D.Player;
using System;
using UnityEngine;
using Dravilix.Morton3D.Runtime;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    /// <summary>
    /// 离线课堂数据
    /// </summary>
    public partial class OfflineClassData
    {
        private const string TAG = "[OfflineClassData]";
        /// <summary>
        /// 是否准备好跳转指定节点
        /// </summary>
        public bool IsJumpNodeReady { get; set; }

        /// <summary>
        /// The pending jump target; null means nothing to do, and CheckJumpNode sets it back to
        /// null after one attempt or once the player already stands on the target node.
        /// </summary>
        public JumpToNodeData JumpToNode { get; set; }

        /// <summary>
        /// Looked up once in the constructor and used by CheckJumpNode for the current chapter,
        /// current node and course graph.
        /// </summary>
        CourseProxy courseProxy;
        AppProxy appProxy;

        /// <summary>
        /// 课件实现跳转方法
        /// </summary>
        public Action<int> JumpToSceneAction;

        /// <summary>
        /// 中台端设置的跳转方案
        /// </summary>
        public Action<int> DefaultJumpToSceneAction;

        /// <summary>
        /// Time of the last check that passed every guard, on Unity's real-time clock; it limits
        /// the node lookup to about once per second.
        /// </summary>
        private float lastCheckJumpTime;

        public void SetJumpToNode(JumpToNodeData jumpToNodeData)
        {
            JumpToNode = jumpToNodeData;
        }

        public OfflineClassData()
        {
            // Both proxies are fetched from the facade at construction, so they must already be
            // registered when this object is created.
            appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;

            courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
        }

        /// <summary>
        /// Clears the jump target and both jump actions, so a later Update does nothing until a new
        /// target and action are set.
        /// </summary>
        public void Dispose()
        {
            JumpToNode = null;
            JumpToSceneAction = null;
            DefaultJumpToSceneAction = null;
        }

        public void Update()
        {
            CheckJumpNode();
        }

        //监测跳转节点
        private void CheckJumpNode()
        {
            //次课设置了跳转节点信息
            if (JumpToNode == null)
                return;

            //课件已准备好跳转的条件
            if (!IsJumpNodeReady)
                return;

            // The one-second throttle comes after the cheap guards but before the loading-popup
            // guard. Only checks that pass every guard reset the timer.
            if (Time.realtimeSinceStartup - lastCheckJumpTime < 1)
                return;

            var unitItem = appProxy.GetLearningUnit();
            if (unitItem == null)
                return;

            if (PopupLoadingMediator.IsVisible)
                return;

            // The timestamp is taken here, so calls that returned early above (no unit, loading
            // popup shown) do not delay the next check.
            lastCheckJumpTime = Time.realtimeSinceStartup;
            
            var currChapterId = courseProxy.LearningProxy.ChapterId;
            var currNodeId = courseProxy.LearningProxy.CurrentNodeId;
            
            var currNode = courseProxy.Player?.Course?.GetNodeById(currNodeId);
            var jumpNode = courseProxy.Player?.Course?.GetNodeById(JumpToNode.nodeId);
            // A jump happens only when both nodes exist in the loaded course and the target's
            // class, unit and chapter match what is being learned now. Otherwise the target is
            // kept and checked again on a later tick.
            if (currNode != null && jumpNode != null
                && unitItem?.classId == JumpToNode.classId
                && unitItem.unitId == JumpToNode.unitId
                && currChapterId == JumpToNode.chapterId)
            {
                //需要跳转到指定节点且节点未完成
                var complteTime = courseProxy.LearningProxy.ChapterLearningProcess?.GetNodeCompleteTime(jumpNode.id);
                // The completion time is divided by 1000 before it is compared with
                // JumpToNode.time. Example: 45000 becomes 45, which is below a target time of 60,
                // so the jump proceeds. If ChapterLearningProcess is null the value is null, the
                // lifted comparison is false, and no jump happens.
                if (currNode.id != jumpNode.id && (complteTime / 1000) < (JumpToNode.time))
                {
                    //跳转
                    try
                    {
                        // Falls back to scene 0 if the player or course is missing, though the
                        // earlier currNode check already needs both to be present.
                        var sceneId = courseProxy.Player?.Course?.ConvertNodeIdToSceneId(jumpNode.id) ?? 0;

                        // The courseware's own action wins over the default one. Either way the
                        // tree runner is unpaused and any lock-node popup is closed before the
                        // jump.
                        if(JumpToSceneAction!=null)
                        {
                            AVGStage.Instance.PauseTreeRunner = false;
                            if (PopupLockNodeMediator.IsVisible)
                                VeryFacade.Instance.SendNotificationImmediately("EVT_CLOSE_LOCK_NODE_VIEW");
                            JumpToSceneAction(sceneId);
                        }
                        else
                        {
                            if (DefaultJumpToSceneAction != null)
                            {
                                AVGStage.Instance.PauseTreeRunner = false;
                                if (PopupLockNodeMediator.IsVisible)
                                    VeryFacade.Instance.SendNotificationImmediately("EVT_CLOSE_LOCK_NODE_VIEW");
                                DefaultJumpToSceneAction(sceneId);
                            }
                        }
                        

                    }
                    catch(Exception e)
                    {
                        Debug.LogError($"{TAG}CheckJumpNode exception:{e}");
                    }
                    //仅尝试一次,已执行跳转或者跳转异常也置空,不再尝试
                    JumpToNode = null;
                    // Only the courseware action is dropped; DefaultJumpToSceneAction survives, so
                    // it stays available for a later target.
                    JumpToSceneAction = null;
                }
                else if(currNode.id == jumpNode.id)
                {
                    //当前节点就是跳转的节点,则侦测失去意义,停止检测
                    JumpToNode = null;
                }
            }
        }

        #region 监听场景及页面切换 回调

        /// <summary>
        /// Leaving for another scene makes the courseware action stale, so readiness and the action
        /// are both cleared.
        /// </summary>
        public void OnJump2Scene(int sceneId)
        {
            IsJumpNodeReady = false;
            JumpToSceneAction = null;
        }

        public void OnExitMorton()
        {
            IsJumpNodeReady = false;
            JumpToSceneAction = null;
        }

        /// <summary>
        /// The only callback that sets readiness, so jumps can only fire while a question view is
        /// on screen.
        /// </summary>
        public void OnQuestionViewAppear()
        {
            IsJumpNodeReady = true;
        }

        /// <summary>
        /// Pauses jump checks without dropping JumpToSceneAction, unlike the disappear and
        /// scene-change callbacks.
        /// </summary>
        public void OnQuestionWillFinish()
        {
            IsJumpNodeReady = false;
        }

        public void OnQuestionViewDisappear()
        {
            IsJumpNodeReady = false;
            JumpToSceneAction = null;
        }

        /// <summary>
        /// Acts only on the transition to Connected and ignores every other status.
        /// </summary>
        public void OnConnecStatusChanged(ConnectionStatus connectStatus)
        {
            if (connectStatus == ConnectionStatus.Connected)
            {
                // Local lookups here shadow the fields of the same names.
                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as CourseProxy;
                var appProxy = VeryFacade.Instance.RetrieveProxy("AppProxy") as AppProxy;
                var learningProxy = courseProxy.LearningProxy;
                var unitItem = appProxy.GetLearningUnit();

                if (unitItem != null)
                {
                    appProxy.GetLockScreenData(unitItem.classId, unitItem.unitId);

                    // Requests the jump-node data for the current unit and chapter; this method
                    // does not set JumpToNode itself.
                    learningProxy.RequestJumpToNodeData(unitItem.classId, unitItem.unitId, learningProxy.ChapterId,
                        unitItem.teacherId);

                    // Exam distribution data is requested only when the learning proxy has a
                    // non-empty calculus key.
                    if (!string.IsNullOrEmpty(learningProxy.CurrentCalculusKey))
                    {
                        learningProxy.RequestExamDistributeData(appProxy.UserId, unitItem.classId, unitItem.unitId, learningProxy.ChapterId,
                            learningProxy.CurrentNodeId, learningProxy.CurrentCalculusKey);
                    }
                }
            }
        }

        #endregion
    }
}
