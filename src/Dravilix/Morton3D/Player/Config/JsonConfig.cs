/*
 * Implements IConfig over a LitJson object, treating it as a dictionary from keys to nested
 * wrappers. The single-argument readers require the key, throwing through SafetyCheck when the
 * wrapper or key is missing, and return a zero value (false, 0, empty string or empty array) when
 * the key holds null. The two-argument overloads return the given default for both a missing key
 * and a null value. Read and ReadArray wrap nested values in new JsonConfig instances, so nested
 * reads follow the same rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using LitJson;

namespace Dravilix.Morton3D.Player.Config
{
    public class JsonConfig : IConfig
    {
        /// <summary>
        /// May be null; Has and isNull then report the key absent, and the required readers throw.
        /// </summary>
        LitJson.IJsonWrapper m_Raw = null;

        public JsonConfig(LitJson.IJsonWrapper raw)
        {
            this.m_Raw = raw;
        }

        public bool Has(string key)
        {
            // True even when the key maps to null; isNull tells the two cases apart.
            return m_Raw != null && ((IDictionary)m_Raw).Contains(key);
        }

        public bool ReadBool(string key)
        {
            SafetyCheck(key);
            if(isNull(key)) return false;
            return Access(key).GetBoolean();
        }

        public bool ReadBool(string key, bool defaultValue)
        {
            // isNull already covers a null wrapper and a missing key, so the Has check after it
            // always finds the key; every default overload works this way.
            if(isNull(key)) return defaultValue;
            return Has(key) ? ReadBool(key) : defaultValue;
        }


        public int ReadInt(string key)
        {
            SafetyCheck(key);

            if(isNull(key)) return 0;

            IJsonWrapper item = Access(key);
            return item.GetInt();
        }

        public int ReadInt(string key, int defaultValue)
        {
            if(isNull(key)) return defaultValue;
            return Has(key) ? ReadInt(key) : defaultValue;
        }


        public long ReadLong(string key)
        {
            SafetyCheck(key);
            if(isNull(key)) return 0;
            IJsonWrapper item = Access(key);
            return item.GetLong();
        }

        public long ReadLong(string key, long defaultValue)
        {
            if(isNull(key)) return defaultValue;
            return Has(key) ? ReadLong(key) : defaultValue;
        }


        public float ReadSingle(string key)
        {
            SafetyCheck(key);
            if(isNull(key)) return 0;
            // The value is read as a double and narrowed to float, so precision beyond float is
            // lost.
            return (float)Access(key).GetDouble();
        }

        public float ReadSingle(string key, float defaultValue)
        {
            if(isNull(key)) return defaultValue;
            return Has(key) ? ReadSingle(key) : defaultValue;
        }


        public string ReadString(string key)
        {
            SafetyCheck(key);
            if(isNull(key)) return "";
            return Access(key)?.GetString();
        }

        public string ReadString(string key, string defaultValue)
        {
            if(isNull(key)) return defaultValue;
            return Has(key) ? ReadString(key) : defaultValue;
        }
        
        public string[] ReadStringArray(string key)
        {
            SafetyCheck(key);
            if (isNull(key))
                return Array.Empty<string>();
            IJsonWrapper arr = Access(key);

            string[] ret = new string[arr.Count];
            // The loop fills from the end, but element i still lands in ret[i], so JSON order is
            // kept; each element must be a non-null string wrapper.
            for (int i = ret.Length - 1; i >= 0; i--) ret[i] = ((IJsonWrapper)((IList)arr)[i]).GetString();

            return ret;
        }

        public string[] ReadStringArray(string key, string[] defaultValue)
        {
            if (isNull(key))
            {
                return defaultValue;
            }
            return Has(key) ? ReadStringArray(key) : defaultValue;
        }

        public IConfig Read(string key)
        {
            SafetyCheck(key);
            // Nothing checks for null here: a key holding null gives a JsonConfig over null, whose
            // Has and isNull report nothing and whose required readers throw.
            return new JsonConfig(Access(key));
        }

        /// <summary>
        /// True for a null wrapper, a missing key or a stored null; unlike SafetyCheck it never
        /// throws.
        /// </summary>
        public bool isNull(string key)
        {
            if(m_Raw == null)
            {
                return true;
            }
            if(!((IDictionary)m_Raw).Contains(key))
            {
                return true;
            }
            if(((IDictionary)m_Raw)[key] == null)
            {
                return true;
            }
            if(((object)((IDictionary)m_Raw)[key]) == "null")
            {
                return true;
            }
            return false;
        }

        public IConfig[] ReadArray(string key)
        {
            SafetyCheck(key);
            if(isNull(key)) return Array.Empty<IConfig>();
            IJsonWrapper arr = Access(key);

            IConfig[] ret = new IConfig[arr.Count];
            for (int i = ret.Length - 1; i >= 0; i--) ret[i] = new JsonConfig((IJsonWrapper)((IList)arr)[i]);

            return ret;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private IJsonWrapper Access(string key) { return (IJsonWrapper)((IDictionary)m_Raw)[key]; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void SafetyCheck(string key) {
            if(m_Raw == null) throw new NullReferenceException();
            // The message carries the whole object's JSON so the keys that are present can be
            // seen.
            if (!((IDictionary)m_Raw).Contains(key)) throw new KeyNotFoundException("key not exist: "+ key + "," + m_Raw.ToJson());
        }


        /// <summary>
        /// WebRes takes a config's ToString as its URL; for a JsonConfig that is this JSON text,
        /// whose quotes WebRes then strips.
        /// </summary>
        public override string ToString() { return m_Raw.ToJson(); }

        /// <summary>
        /// Like the other array readers, a key holding null gives an empty array.
        /// </summary>
        public int[] ReadIntArray(string key)
        {
            SafetyCheck(key);
            if(isNull(key)) return Array.Empty<int>();
                IJsonWrapper arr = Access(key);

                int[] ret = new int[arr.Count];
                for (int i = ret.Length - 1; i >= 0; i--) ret[i] = ((IJsonWrapper)((IList)arr)[i]).GetInt();

                return ret;

        }
    }
}
