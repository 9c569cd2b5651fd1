namespace Scripts.Application.Models
{
    /// <summary>Quality grade of an equipment; EMPTY (the first filter tab) means any grade.</summary>
    public enum EquipQuality
    {
        EMPTY = 0,
        Normal = 1,
        Rare = 2,
        Epic = 3,
        Legend = 4
    }
}
