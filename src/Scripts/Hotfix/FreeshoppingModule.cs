using System;
using LitJson;

namespace Scripts.Hotfix
{
    /// <summary>
    /// The free-shopping (member rights) module. It keeps the member-right info of the signed-in
    /// user; no caller here reads it yet, so asking for it only drops what was kept for the
    /// previous user.
    /// </summary>
    public class FreeshoppingModule
    {
        private static FreeshoppingModule _instance;

        /// <summary>The one module.</summary>
        public static FreeshoppingModule Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FreeshoppingModule();
                }

                return _instance;
            }
        }

        /// <summary>The member-right info kept for the current user; null until known.</summary>
        public JsonData MemberRightInfo { get; private set; }

        /// <summary>Called after the user changes: forgets the info kept for the previous user.</summary>
        public void GetMemberRightInfo()
        {
            MemberRightInfo = null;
        }
    }
}
