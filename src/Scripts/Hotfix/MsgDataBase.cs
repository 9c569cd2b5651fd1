using System;
using System.Collections.Generic;
using System.IO;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The ids of the IM messages one learner has received, kept on disk (one id a line in the
    /// app's data folder) so a message seen in an earlier session is known again.
    /// </summary>
    public class MsgDataBase
    {
        private readonly HashSet<string> _ids = new HashSet<string>();
        private readonly string _path;

        /// <summary>Opens the id list of <paramref name="userId"/> (empty the first time).</summary>
        public MsgDataBase(long userId)
        {
            string dir = Path.Combine(UnityEngine.Application.persistentDataPath, "im");
            _path = Path.Combine(dir, $"msgids_{userId}.txt");
            try
            {
                if (File.Exists(_path))
                {
                    foreach (string line in File.ReadAllLines(_path))
                    {
                        if (line.Length > 0)
                        {
                            _ids.Add(line);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("[MsgDataBase] cannot read " + _path + ": " + e.Message);
            }
        }

        /// <summary>Whether the message <paramref name="msgId"/> was received before.</summary>
        public bool HaveMsgId(string msgId)
        {
            return !string.IsNullOrEmpty(msgId) && _ids.Contains(msgId);
        }

        /// <summary>Records the message <paramref name="msgId"/> as received (and writes it down).</summary>
        public void AddMsgId(string msgId)
        {
            if (string.IsNullOrEmpty(msgId) || !_ids.Add(msgId))
            {
                return;
            }
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.AppendAllText(_path, msgId + "\n");
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("[MsgDataBase] cannot write " + _path + ": " + e.Message);
            }
        }
    }
}
