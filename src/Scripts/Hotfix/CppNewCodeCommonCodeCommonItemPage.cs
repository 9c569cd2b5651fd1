/*
 * Hands the IDE view controller and FairyGUI component to the CodeCommonItemPage base, then
 * overrides the creation, registration, removal and notification hooks with empty bodies, so none
 * of them adds any behaviour here.
 */
using PureMVC.Interfaces;

using FairyGUI;
using UnityEngine;

namespace Scripts.Hotfix
{
	public class CppNewCodeCommonCodeCommonItemPage : CodeCommonItemPage
    {
		public CppNewCodeCommonCodeCommonItemPage (ICodeIdeViewController ideViewController, GComponent viewCom) : base (ideViewController, viewCom)
        {
        }

	    public override void OnCreate ()
	    {
	    }

	    public override void OnRegister (object[] args)
        {
	    }

        public override void OnRemove()
        {
        }

        public override void HandleNotification(INotification notification)
        {
        }
    }
}
