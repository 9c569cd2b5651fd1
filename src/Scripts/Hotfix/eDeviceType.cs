namespace Scripts.Hotfix
{
    /// <summary>
    /// The kinds of device the live-room device popup lists (the page of its "state" controller):
    /// speakers, camera, microphone.
    /// </summary>
    public enum eDeviceType
    {
        eDeviceType_Play = 0,
        eDeviceType_Video = 1,
        eDeviceType_Rec = 2,
    }
}
