/*
 * Gives each view's "Resource.Package" name as a constant named Resource_Package, so callers refer
 * to views without typing the strings. One resource can appear with several packages, as
 * LiveClassList does.
 */
namespace VeryFS.Framework.Runtime.MVC
{
    /// <summary>View names ("Resource.Package") as constants: Resource_Package.</summary>
    public static class ViewNames
    {
        public const string LiveClassList_Main = "LiveClassList.Main";
        public const string LiveClassList_Universal = "LiveClassList.Universal";
        public const string PopupLockNode_Main = "PopupLockNode.Main";
        public const string PopupLockScreen_Main = "PopupLockScreen.Main";
        public const string PopupNewHardwareAction_Hardware = "PopupNewHardwareAction.Hardware";
        public const string PopupOptionEditor_Morton = "PopupOptionEditor.Morton";
        public const string PopupOptionWhiteEditor_Morton = "PopupOptionWhiteEditor.Morton";
        public const string PopupTaskTextImg_Morton = "PopupTaskTextImg.Morton";
    }
}
