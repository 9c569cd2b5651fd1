namespace Scripts.Hotfix
{
    /// <summary>One status register of the C++ control board: its address and its width in bytes.</summary>
    public class CPPRegisterAddress
    {
        /// <summary>The register's address on the board.</summary>
        public readonly byte address;

        /// <summary>How many bytes the register holds.</summary>
        public readonly byte byteWidth;

        public CPPRegisterAddress(byte address, byte byteWidth)
        {
            this.address = address;
            this.byteWidth = byteWidth;
        }
    }
}
