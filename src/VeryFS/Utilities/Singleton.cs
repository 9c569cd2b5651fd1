using System;

namespace VeryFS.Utilities
{
    /// <summary>
    /// One shared instance of <typeparamref name="T"/>, made on first use with its parameterless
    /// constructor (public or not).
    /// </summary>
    public class Singleton<T> where T : class
    {
        private static readonly object Gate = new object();
        private static T _instance;

        protected Singleton()
        {
        }

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (Gate)
                    {
                        if (_instance == null)
                        {
                            _instance = (T)Activator.CreateInstance(typeof(T), true);
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>Another name of <see cref="Instance"/>.</summary>
        public static T Inst
        {
            get { return Instance; }
        }
    }
}
