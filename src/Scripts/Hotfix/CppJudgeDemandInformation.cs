namespace Scripts.Hotfix
{
    /// <summary>What a C++ lesson's program needs: plain, an MQTT broker or sockets.</summary>
    public class CppJudgeDemandInformation
    {
        public CppCodeType demandType = CppCodeType.None;

        public CppCodeType getDemandType()
        {
            return demandType;
        }
    }
}
