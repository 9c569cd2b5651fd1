namespace Scripts.Hotfix
{
    /// <summary>The unit that a reward jumps to.</summary>
    public class JumpUnitInfo
    {
        public long UnitId;
    }
}
