namespace Scripts.Application
{
    /// <summary>A firmware or library binary to transfer to a board in binary mode.</summary>
    public class HardwareBinFileInfo
    {
        public string FileName { get; }
        public byte[] FileData { get; }

        public HardwareBinFileInfo(string fileName, byte[] fileData)
        {
            FileName = fileName;
            FileData = fileData;
        }

        public override string ToString()
        {
            return FileName + " (" + (FileData == null ? 0 : FileData.Length) + " bytes)";
        }
    }
}
