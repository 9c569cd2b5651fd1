/*
 * Keeps disposable sessions in a dictionary under increasing integer ids handed out by Add, and
 * disposes each one when it is removed or when the whole set is cleared.
 */
using System;
using System.Collections.Generic;

namespace Scripts.Hotfix.PuppyBot.Core
{
    public class SessionManager<T> where T : IDisposable
    {
        public int Add(T session)
        {
            // Ids start at 1 and are never reused, so a removed id cannot later point at a
            // different session.
            int id = _nextId++;
            _sessions[id] = session;
            return id;
        }

        public bool TryGet(int id, out T session) => _sessions.TryGetValue(id, out session);

        public void Remove(int id)
        {
            if (_sessions.TryGetValue(id, out var session))
            {
                session.Dispose();
                _sessions.Remove(id);
            }
        }

        public void Clear()
        {
            foreach (var session in _sessions.Values)
                session.Dispose();
            _sessions.Clear();
        }
        private int _nextId = 1;
        private readonly Dictionary<int, T> _sessions = new Dictionary<int, T>();
    }
}
