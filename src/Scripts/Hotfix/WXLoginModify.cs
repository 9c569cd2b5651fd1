using System;

namespace Scripts.Hotfix
{
    /// <summary>State of a WeChat login that is being changed over to a token login.</summary>
    public static class WXLoginModify
    {
        /// <summary>Whether the current login came from a WeChat number; reset before a token change.</summary>
        public static bool IsWXNumber;
    }
}
