namespace Scripts.Hotfix
{
    public enum ContentType
    {
        TEXT = 0,
        IMAGES = 1,
        VIDEO = 2,
        AUDIO = 3,
        IMG_TXT_MIX = 4,
        RICHTEXT = 5
    }
}
