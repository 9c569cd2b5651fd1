using System;
using System.Collections.Generic;
using LitJson;
using VeryFS.Framework.Utility;

namespace Scripts.Hotfix
{
    /// <summary>
    /// One user's queue of learning events (JSON texts) that wait to be sent, oldest first. The
    /// queue is kept on disk in the user's cache area, written at each change, so events that
    /// could not be sent survive a restart.
    /// </summary>
    public class LearningEventCacheUtil
    {
        private const string QueueFile = "queue.json";

        private readonly UserCacheUtil _cache;
        private readonly List<string> _queue = new List<string>();

        /// <summary>The queue <paramref name="name"/> of the user <paramref name="userId"/>.</summary>
        public LearningEventCacheUtil(string userId, string name)
        {
            _cache = new UserCacheUtil(userId, name);
            Load();
        }

        /// <summary>Whether no event waits.</summary>
        public bool Empty
        {
            get { return _queue.Count == 0; }
        }

        /// <summary>Adds a new event at the end.</summary>
        public void PushNewData(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return;
            }
            _queue.Add(data);
            Save();
        }

        /// <summary>Adds events at the end, in their order.</summary>
        public void PushCacheData(List<string> dataList)
        {
            if (dataList == null || dataList.Count == 0)
            {
                return;
            }
            foreach (string data in dataList)
            {
                if (!string.IsNullOrEmpty(data))
                {
                    _queue.Add(data);
                }
            }
            Save();
        }

        /// <summary>The oldest event (null if none), left in the queue.</summary>
        public string GetNextData()
        {
            return _queue.Count > 0 ? _queue[0] : null;
        }

        /// <summary>Removes the oldest event.</summary>
        public void PopData()
        {
            PopRangeData(1);
        }

        /// <summary>Up to <paramref name="count"/> oldest events, left in the queue.</summary>
        public List<string> GetRangeData(int count)
        {
            return _queue.GetRange(0, Math.Max(0, Math.Min(count, _queue.Count)));
        }

        /// <summary>Removes up to <paramref name="count"/> oldest events.</summary>
        public void PopRangeData(int count)
        {
            count = Math.Max(0, Math.Min(count, _queue.Count));
            if (count == 0)
            {
                return;
            }
            _queue.RemoveRange(0, count);
            Save();
        }

        /// <summary>The batch to send next: the oldest event (empty if none), left in the queue.</summary>
        public List<string> GetFirstEvents()
        {
            return GetRangeData(1);
        }

        /// <summary>Removes the <paramref name="count"/> oldest events, once they were sent.</summary>
        public void RemoveFirstEvents(int count)
        {
            PopRangeData(count);
        }

        /// <summary>Takes up to <paramref name="count"/> oldest events out of the queue.</summary>
        public List<string> ReadCachedDataWithCountAndClear(int count)
        {
            List<string> taken = GetRangeData(count);
            PopRangeData(taken.Count);
            return taken;
        }

        private void Load()
        {
            string text = _cache.Read(QueueFile);
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            try
            {
                JsonData list = JsonMapper.ToObject(text);
                if (!list.IsArray)
                {
                    return;
                }
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i] != null && list[i].IsString)
                    {
                        _queue.Add((string)list[i]);
                    }
                }
            }
            catch (JsonException)
            {
                // A damaged file holds no events that can still be sent.
                _queue.Clear();
            }
        }

        private void Save()
        {
            JsonData list = new JsonData();
            list.SetJsonType(JsonType.Array);
            foreach (string data in _queue)
            {
                list.Add(data);
            }
            _cache.Save(QueueFile, list.ToJson());
        }
    }
}
