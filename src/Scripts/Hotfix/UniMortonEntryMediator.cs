/*
 * Binds the base entry mediator, unchanged, to the universal login view.
 */
using VeryFS.Framework.Runtime.MVC;
using UnityEngine;
using FairyGUI;
using Scripts.Application;
using VeryFS.Framework.App;


namespace Scripts.Hotfix
{
	[View("Login.Universal")]
	public class UniMortonEntryMediator : MortonEntryMediator
	{
	}
}
