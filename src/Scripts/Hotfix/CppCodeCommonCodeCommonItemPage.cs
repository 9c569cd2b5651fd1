/*
 * C++ item page that only passes its controller and view to CodeCommonItemPage.
 */
using FairyGUI;
using UnityEngine;
namespace Scripts.Hotfix
{
    public class CppCodeCommonCodeCommonItemPage : CodeCommonItemPage
    {
        public CppCodeCommonCodeCommonItemPage(ICodeIdeViewController ideViewController, GComponent viewCom) : base(ideViewController, viewCom)
        {

        }
    }
}
