/*
 * Enumerates where a tip is placed and which icon it shows; in each enum, Invalid is the highest
 * value.
 */
namespace Dravilix.Morton3D.Player.Config
{
    public enum TipPos
    {
        Top = 0,
        Bottom = 1,
        Left = 2,
        Right = 3,
        Invalid = 4
    }

    public enum TipType
    {
        LampBulb = 0,
        QuestionMark = 1,
        ExclamationMark = 2,
        DynamicQuestionMark = 3,
        DynamicLampBulb = 4,
        DynamicHand = 5,
        DynamicEnlarge = 6,
        DynamicPhone = 7,
        DynamicEllipsis = 8,
        DynamicKnowledge = 9,
        Invalid = 10
    }
}
