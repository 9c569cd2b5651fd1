/*
 * Keeps the screen-lock state for the current class and unit: a forced full-screen flag and, per
 * chapter, the nodes that are locked. LockScreen combines the forced flag with the course proxy's
 * view of the current node. IsNodeLocked answers only for the class and unit given last to
 * SetClassAndUnitId.
 */
using System.Collections.Generic;
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;


namespace Scripts.Hotfix
{
    public class LockScreenData
    {
        //服务器下发锁屏的时间
        public long ScreenLockMsgTime { get; set; }
        public long NodeLockMsgTime { get; set; }
        //强制全屏锁屏
        public bool LockFullScreen { get; set; } = false;

        public int classId;
        public int unitId;

        //当前节点 是否锁屏
        public bool LockScreen
        {
            // Looks up CourseProxy through the facade each time it is read, so the answer follows
            // whichever node the learning proxy treats as current.
            get
            {
                var courseProxy = VeryFacade.Instance.RetrieveProxy("CourseProxy") as Proxies.CourseProxy;
                //优先强制全屏
                var isCurLock = courseProxy.LearningProxy.IsCurNodeLockedScreen();

                return LockFullScreen || isCurLock;
            }
        }

        //锁 非全屏
        public Dictionary<int, List<int>> lockNodes = new Dictionary<int, List<int>>();

        /// <summary>
        /// Clears the lock state and the class and unit ids but leaves NodeLockMsgTime unchanged.
        /// </summary>
        public void Reset()
        {
            ScreenLockMsgTime = 0;
            LockFullScreen = false;
            this.classId = 0;
            this.unitId = 0;
            lockNodes = new Dictionary<int, List<int>>();
            
        }
        public void SetClassAndUnitId(int clId, int unId)
        {
            this.classId = clId;
            this.unitId = unId;
        }

        //判断章节节点流程是否处于锁屏流程中
        public bool IsNodeLocked(int classId, int unitId,int chapterId, int nodeId)
        {
            // Locks recorded under another class or unit never count, so SetClassAndUnitId must
            // run before any locks are queried.
            if (this.classId != classId || this.unitId != unitId)
            {
                return false;
            }
            if (!lockNodes.ContainsKey(chapterId))
            {
                return false;
            }

            return lockNodes[chapterId].Contains(nodeId);
        }

        /// <summary>
        /// Each chapter's list holds a node id at most once; the first lock in a chapter creates
        /// the list.
        /// </summary>
        public void AddLockNode(int chapterId,int nodeId)
        {
            if(lockNodes.ContainsKey(chapterId))
            {
                if (!lockNodes[chapterId].Contains(nodeId))
                {
                    lockNodes[chapterId].Add(nodeId);
                }
            }
            else
            { 
                List<int> nodes = new List<int>() { nodeId };
                lockNodes.Add(chapterId, nodes);
            }
            
        }

        /// <summary>
        /// Leaves the chapter's list in place even when it becomes empty; IsNodeLocked then returns
        /// false for that chapter.
        /// </summary>
        public void RemoveLockNode(int chapterId, int nodeId)
        {
            if (lockNodes.ContainsKey(chapterId))
            {
                lockNodes[chapterId].Remove(nodeId);
            }
        }
    }
}
