namespace Scripts.Hotfix
{
    /// <summary>The turtle's drawing area of the stage.</summary>
    public class FlashMaterial : FlashArea
    {
    }
}
