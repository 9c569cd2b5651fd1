/*
 * Reads the current source text from the code editor popup that matches CodeIdeType. It finds the
 * popup's mediator by name on VeryFacade and awaits the editor's GetEditorString. If no mediator
 * or view controller of the expected type is registered, or the IDE type is none of the four
 * handled ones, the result stays an empty string. Each branch passes its own argument to
 * GetEditorString, and some pass none.
 */
namespace Scripts.Hotfix
{
	using System;
	using FairyGUI;
	using UnityEngine;
	using VeryFS.Framework.Runtime.MVC;
	using VeryFS.Utilities.Async;

	public partial class AppProxy : VeryProxy
	{
		public async FSTask<String> GetIDECode()
		{
			string code = "";
			if (CodeIdeType == CodeIDEType.PythonSoft)
			{
				var pphalf = VeryFacade.Instance.RetrieveMediator("PopupPythonIDESoftMediator") as PopupPythonIDESoftMediator;
				if (pphalf != null)
				{
					// If the view controller is of another type, the branch is skipped and the
					// empty string is kept.
					if (pphalf.ViewController is PythonMortonSoftViewController vpphalf)
					{
						code = await vpphalf.GetEditorString(500);
					}
				}
			}
			else if (CodeIdeType == CodeIDEType.CPP)
			{
				// For CPP the code editor popup is tried first, and the hardware IDE is used only
				// when that mediator is not registered.
				var ccpp = VeryFacade.Instance.RetrieveMediator("PopupCppCodeIDEMediator") as PopupCppCodeIDEMediator;
				if (ccpp != null)
				{
					code = await ccpp.ViewController.GetEditorString(5);
				}
				else
				{
					var cpp = VeryFacade.Instance.RetrieveMediator("PopupCppHardIDEMediator") as PopupCppHardIDEMediator;
					if (cpp != null)
					{
						if (cpp.ViewController is CppHardwareViewController vpp)
						{
							code = await vpp.GetEditorString();
						}
					}

				}
			}
			else if (CodeIdeType == CodeIDEType.CPPNew)
			{
				// CPPNew uses the same fallback order, from the code editor popup to the hardware
				// popup.
				var ccppnew = VeryFacade.Instance.RetrieveMediator("PopupCppNewCodeIDEMediator") as PopupCppNewCodeIDEMediator;
				if (ccppnew != null)
				{
					code = await ccppnew.ViewController.GetEditorString(5);
				}
				else
				{
					var cppnew = VeryFacade.Instance.RetrieveMediator("PopupCppNewHardwareIDEMediator") as PopupCppNewHardwareIDEMediator;
					// The null-conditional covers both a missing mediator and a mediator without a
					// view controller.
					if (cppnew?.ViewController != null)
					{
						code = await cppnew.ViewController.GetEditorString(500);
					}
				}
			}
			else if (CodeIdeType == CodeIDEType.Python)
			{
				var ppy = VeryFacade.Instance.RetrieveMediator("PopupPythonIDEMediator") as PopupPythonIDEMediator;
				if (ppy != null)
				{
					if (ppy.ViewController is PythonMortonViewController vpy)
					{
						code = await vpy.GetEditorString();
					}
				}
			}
			return code;
		}
	}
}
