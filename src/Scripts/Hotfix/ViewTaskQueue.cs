/*
 * A single shared queue that runs view-level HEAD requests and plain requests. Each call creates a
 * private ViewRequestTask subtype, passes it through Add and continues with the task that Add
 * returns. The wrapper awaits that task and calls Finished unless the reply carries the -1 failure
 * mark. CheckNetwork sends a HEAD probe to a fixed host and turns the outcome into a network-error
 * or network-normal notification, with a flag so only one probe runs at a time.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using VeryFS.Framework.Runtime.MVC;
using LitJson;
using VeryFS.Utilities.Async;

namespace Scripts.Hotfix
{
    public class ViewTaskQueue : RequestTaskQueue<ViewRequestTask>
    {
        static ViewTaskQueue _instance;
        /// <summary>
        /// Created lazily on the first access.
        /// </summary>
        public static ViewTaskQueue Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ViewTaskQueue();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Set while a probe is awaited, so repeated CheckNetwork calls return at once instead of
        /// starting another probe.
        /// </summary>
        bool isCheckingNetwork = false;

        public async void CheckNetwork()
        {
            if (isCheckingNetwork)
                return;

            isCheckingNetwork = true;
            HotLog.Debug("[ViewRequestTask]CheckNetwork");
            await CheckNetwork("www.baidu.com");
            isCheckingNetwork = false;
        }

        /// <summary>
        /// Kept out of the failed queue, unlike the ViewRequestTask default.
        /// </summary>
        class HeadAsyncViewTask : ViewRequestTask
        {
            public override bool addToFailedQueue { get { return false; } }
        }
        class CheckNetworkViewTask : HeadAsyncViewTask
        {
            /// <summary>
            /// Each raw status is forwarded as EVENT_CHECK_NETWORK.
            /// </summary>
            protected override void OnStatusChanged(Status status)
            {
                Facade.SendNotification("EVENT_CHECK_NETWORK", status);
            }
        }
        async FSTask<ViewRequestResponse> CheckNetwork(string url)
        {
            var task = new CheckNetworkViewTask();
            task = Add(task) as CheckNetworkViewTask;
            var response = await task.HeadAsync(url);
            task.Finished();
            // A null reply or any nonzero errorCode counts as unreachable. For example, a parse
            // failure gives -1 and sends EVENT_NETWORK_ERROR.
            if (response == null || response.errorCode != 0)
            {
                HotLog.Info("[ViewRequestTask]Retry failed, internet can not be reached!");
                VeryFacade.Instance.SendNotification("EVENT_NETWORK_ERROR");
            }
            else
            {
                VeryFacade.Instance.SendNotification("EVENT_NETWORK_NORMAL");
            }
            return response;
        }

        public async FSTask<ViewRequestResponse> HeadAsync(string url, float timeout = 3f)
        {
            var task = new HeadAsyncViewTask();
            task = Add(task) as HeadAsyncViewTask;
            var response = await task.HeadAsync(url, timeout);
            // ViewRequestTask.HeadAsync already finishes the task in its finally block, so -1
            // replies need no further call here.
            if (response != null && response.errorCode != -1)
            {
                task.Finished();
            }

            return response;
        }

        public async FSTask<ViewRequestResponse> RequestAsync(string url, string host = "")
        {
            var task = new FailedNoRetryViewTask();
            task = Add(task) as FailedNoRetryViewTask;
            var response = await task.RequestAsync(url, host);
            // RequestAsyncInternal never finishes its task, so a completed request is finished
            // here.
            if (response.errorCode != -1)
            {
                task.Finished();
            }
            return response;
        }

        public async FSTask<ViewRequestResponse> RequestAsync(string url, JsonData body, string host = "", string method = "")
        {
            var task = new FailedNoRetryViewTask();
            task = Add(task) as FailedNoRetryViewTask;
            var response = await task.RequestAsync(url, body, host, method);
            if (response.errorCode != -1)
            {
                task.Finished();
            }
            return response;
        }


        /// <summary>
        /// Each instance takes the next value of a static counter as its id, for example 0 and then
        /// 1. Equals matches equal ids first and otherwise defers to base.Equals. GetHashCode mixes
        /// the id into the base hash by XOR.
        /// </summary>
        class FailedNoRetryViewTask : ViewRequestTask
        {
            static int idGenerator = 0;
            int id = 0;

            public FailedNoRetryViewTask() : base()
            {
                id = idGenerator++;
            }

            public override bool addToFailedQueue { get { return false; } }

            public override bool Equals(object obj)
            {
                var task = obj as FailedNoRetryViewTask;
                if (task != null && task.id == id)
                    return true;

                return base.Equals(obj);
            }

            public override int GetHashCode()
            {
                return base.GetHashCode() ^ id.GetHashCode();
            }
        }
    }
}
