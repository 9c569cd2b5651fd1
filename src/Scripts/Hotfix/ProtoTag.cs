namespace Scripts.Hotfix
{
    /// <summary>Keys of the learning service's JSON answers; each member's name is the key (use ToString()).</summary>
    public enum ProtoTag
    {
        errcode,
        msg,
        data,
        unitId,
        userAnswerByUnits,
    }
}
