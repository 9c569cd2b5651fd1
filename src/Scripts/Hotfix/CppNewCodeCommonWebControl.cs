namespace Scripts.Hotfix
{
    /// <summary>The C++ IDE's connection part: what the program needs (plain, MQTT, socket) and whether it connects.</summary>
    public class CppNewCodeCommonWebControl
    {
        /// <summary>The C++ IDE view this part serves.</summary>
        public CppNewCodeViewController Controller { get; }

        public CppNewCodeCommonWebControl(CppNewCodeViewController controller)
        {
            Controller = controller;
        }

        /// <summary>What the lesson's program needs.</summary>
        public CppCodeType DemandType { get; private set; } = CppCodeType.None;

        /// <summary>Whether the program's web socket is to be connected.</summary>
        public bool ConnectWebSocket { get; private set; }

        /// <summary>Sets what the program needs and whether it connects; returns this part.</summary>
        public CppNewCodeCommonWebControl SetBaseDemand(CppCodeType demandType, bool connectWebSocket)
        {
            DemandType = demandType;
            ConnectWebSocket = connectWebSocket;
            return this;
        }

        /// <summary>Back to the start state: nothing connected.</summary>
        public void ResetView()
        {
            ConnectWebSocket = false;
        }
    }
}
