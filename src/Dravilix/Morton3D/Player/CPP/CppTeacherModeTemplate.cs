/*
 * Creates a teacher-mode C++ common info object and opens the code IDE window with it, showing the
 * loading popup first if it isn't already visible.
 */
using UnityEngine;
using VeryFS.Framework.Runtime.MVC;
using Scripts.Hotfix;

namespace Dravilix.Morton3D.Player.CPP
{
	public class CppTeacherModeTemplate : ICodeCommonTeacherTemplate
	{ 
		public CodeCommonInfo commonInfo { get; set; } // CPP实例化
		public CppTeacherModeTemplate()
		{
			commonInfo = new CPPCommonInfo();
			commonInfo.isTeacherMode = true;
		}
		
		/// <summary>
		/// UI弹出控制
		/// </summary>
		public async void ShowQuestionUI()
		{
			if (!PopupLoadingMediator.IsVisible) VeryFacade.Instance.ShowWindowAsync("PopupLoading.Common", null, true);
			VeryFacade.Instance.ShowWindowAsync("PopupCppCodeIDE.PythonIDE", new object[] { commonInfo }, false);
		}
	}
}
