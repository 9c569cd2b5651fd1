using System;
using UnityEngine;

namespace Scripts.Hotfix
{
    /// <summary>Holds the key store of the app.</summary>
    public static class KeysProvider
    {
        /// <summary>
        /// Integer values kept per <see cref="Providers.Key"/>, stored in PlayerPrefs under
        /// "KeyProvider." and the key's name; a key never set reads 0.
        /// </summary>
        public class KeyProvider
        {
            private static KeyProvider _instance;

            /// <summary>The one key store.</summary>
            public static KeyProvider Instance
            {
                get
                {
                    if (_instance == null)
                    {
                        _instance = new KeyProvider();
                    }

                    return _instance;
                }
            }

            private static string PrefsName(Providers.Key key)
            {
                return "KeyProvider." + key;
            }

            /// <summary>The value kept for <paramref name="key"/>, or 0.</summary>
            public int GetKeyIntValue(Providers.Key key)
            {
                return PlayerPrefs.GetInt(PrefsName(key), 0);
            }

            /// <summary>Keeps <paramref name="value"/> for <paramref name="key"/>.</summary>
            public void SetKey(Providers.Key key, int value)
            {
                PlayerPrefs.SetInt(PrefsName(key), value);
            }
        }
    }
}
