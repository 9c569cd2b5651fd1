namespace Scripts.Hotfix
{
    /// <summary>
    /// The devices of the recording-device popup; each is also its slot in the recorder's
    /// CurSelectDevice (slot 1 the camera, slot 2 the microphone).
    /// </summary>
    public enum PopupRecordDeviceType
    {
        Camera = 1,
        Mic = 2,
    }
}
