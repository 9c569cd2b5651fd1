namespace Scripts.Hotfix
{
    /// <summary>
    /// Command ids that the IDE events carry as "file". The server's numbers are not known here:
    /// the members take their natural order.
    /// </summary>
    public enum McPartConfig
    {
        CAMERA_CMD_OPEN_PYTHON_FILE,
    }
}
