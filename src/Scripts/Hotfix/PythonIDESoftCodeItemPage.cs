/*
 * Python IDE item page that adds nothing to CodeCommonItemPage except requiring a
 * PythonMortonSoftViewController.
 */
using FairyGUI;
using PureMVC.Interfaces;
using Scripts.Hotfix;
using Scripts.Hotfix.Proxies;

namespace Scripts.Hotfix
{
    public class PythonIDESoftCodeItemPage : CodeCommonItemPage
    {
        public PythonIDESoftCodeItemPage(PythonMortonSoftViewController ideViewController, GComponent viewCom) : base(ideViewController, viewCom)
        {
        }
    }
}
