namespace Scripts.Hotfix
{
    /// <summary>The kind of network program a C++ question asks for (its judge's demand).</summary>
    public enum CppCodeType
    {
        /// <summary>A plain program.</summary>
        None = 0,

        /// <summary>A program talking to an MQTT broker.</summary>
        MQTT = 1,

        /// <summary>A program using sockets.</summary>
        SOCKET = 2,
    }
}
