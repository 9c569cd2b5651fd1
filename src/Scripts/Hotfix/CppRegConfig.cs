/*
 * Empty C++ subclasses of the common rule item and rule config, adding no members.
 */
using Scripts.Hotfix;
using UnityEngine;
using VeryFS.Framework.App;

namespace Scripts.Hotfix
{
    public class CPPRegItem : CodeCommonRegItem
    {
        public CPPRegItem() { }
    }

    public class CPPRegConfig : CodeCommonRegConfig
    {
        public CPPRegConfig() { }
    }
}
