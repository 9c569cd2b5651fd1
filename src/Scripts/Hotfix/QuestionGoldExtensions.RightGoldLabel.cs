using System;

namespace Scripts.Hotfix
{
public static partial class QuestionGoldExtensions
{
    /// <summary>Hides the gold label of the right view.</summary>
    public static void CloseRightView(this IQuestionGold gold)
    {
        gold?.SetGoldVisible(false);
    }

    /// <summary>
    /// Shows the gold label of a right answer (or hides it for a wrong one); <paramref name="onClose"/>
    /// is called when the label's close button is clicked.
    /// </summary>
    public static void SetRightgoldLabel(this IQuestionGold gold, Action onClose, bool isRight)
    {
        if (gold == null)
            return;
        gold.SetGoldVisible(isRight);
        var label = gold.GetGoldLabel();
        var btnClose = label?.GetChild("btn_close");
        if (btnClose != null)
            btnClose.onClick.Set(() => onClose?.Invoke());
    }
}
}
