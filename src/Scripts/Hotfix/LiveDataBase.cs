/*
 * Base for live-room data handlers. Each constructor fetches the shared AppProxy from the facade
 * singleton. Subclasses override UpdateLiveData and OnErrorMsg to react to incoming messages, and
 * Clear drops the stored expand data.
 */
using Common;
using LitJson;
using VeryFS.Framework.App;
using VeryFS.Framework.Runtime.MVC;

namespace Scripts.Hotfix
{
    public abstract class LiveDataBase
    {
        /// <summary>
        /// Static, so it is shared by every subclass; nothing in this class assigns it.
        /// </summary>
        public static VeryFacade Facade;

        protected JsonData m_expand_data;
        protected AppProxy _appProxy;

        public string Version { get; set; }

        public LiveDataBase() 
        {
            _appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
        }

        public LiveDataBase(string _version)
        {
            Version = _version;
            _appProxy = (AppProxy)VeryFacade.Instance.RetrieveProxy("AppProxy");
        }

        public virtual void UpdateLiveData(Msg _msg, JsonData _expand)
        {

        }

        public virtual void OnErrorMsg(JsonData _json)
        {

        }

        public virtual void Clear()
        {
            // Subclasses that override Clear call this last, after resetting their own state.
            m_expand_data = null;
        }

    }
}
