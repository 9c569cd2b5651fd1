namespace Scripts.Hotfix
{
    /// <summary>Whether a lesson blocks its MQTT or socket connection.</summary>
    public static class CppMqttBlockInformation
    {
        /// <summary>True when the lesson has no MQTT server to connect to.</summary>
        public static bool CheckMqttBlock(CPPNewCommonInfo info)
        {
            if (info == null)
            {
                return true;
            }
            return string.IsNullOrEmpty(info.overMqttData.GetTestItemStatic(0).mqttServerCode);
        }

        /// <summary>True when the lesson's demand is not a socket program.</summary>
        public static bool CheckSocketBlock(CPPNewCommonInfo info)
        {
            if (info == null)
            {
                return true;
            }
            return info.judgeDemandInformation.getDemandType() != CppCodeType.SOCKET;
        }
    }
}
