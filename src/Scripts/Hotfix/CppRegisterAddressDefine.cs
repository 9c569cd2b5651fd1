namespace Scripts.Hotfix
{
    /// <summary>
    /// The C++ control board's status registers that the run task polls. The board's own register
    /// map is not known here: the addresses follow the order in which the status is requested
    /// (0 to 3), and each register is taken as one byte, except the version (four bytes).
    /// </summary>
    public static class CppRegisterAddressDefine
    {
        /// <summary>The firmware version.</summary>
        public static readonly CPPRegisterAddress VersionAddress = new CPPRegisterAddress(0, 4);

        /// <summary>How many downloads the board has taken.</summary>
        public static readonly CPPRegisterAddress DownLoadCountAddress = new CPPRegisterAddress(1, 1);

        /// <summary>The run state (run mode 1 or 2: a runtime error).</summary>
        public static readonly CPPRegisterAddress RunStateAddress = new CPPRegisterAddress(2, 1);

        /// <summary>The battery level.</summary>
        public static readonly CPPRegisterAddress ElectricityAddress = new CPPRegisterAddress(3, 1);
    }
}
