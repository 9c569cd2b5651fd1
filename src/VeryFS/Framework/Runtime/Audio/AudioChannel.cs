namespace VeryFS.Framework.Runtime
{
    /// <summary>The channels sounds play on; a channel can be paused, stopped or turned down as one.</summary>
    public enum AudioChannel
    {
        Default,
        BGM,
        Background,
        Backgroud,
        Music,
        Effect,
        Effects,
        SFX,
        Sfx,
        SoundFx,
        Sound,
        UI,
        UIVoice,
        Voice,
        VO,
        Dialogue,
        PopupDialog,
        Cartoon,
        Collection,
        Course,
        Driving,
        Interact,
        Main,
        B,
    }
}
