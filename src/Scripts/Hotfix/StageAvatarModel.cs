using System;
using System.Collections.Generic;

namespace Scripts.Hotfix
{
    /// <summary>The sprites and sounds a program made on the stage, with their events and the sound volume.</summary>
    public class StageAvatarModel
    {
        private readonly List<object> _sprites = new List<object>();
        private readonly List<object> _sounds = new List<object>();
        private readonly Dictionary<string, Action> _spriteEvents = new Dictionary<string, Action>();

        /// <summary>The volume (0..1) that sounds of the stage play at.</summary>
        public float CachedSoundVolume { get; private set; } = 1f;

        /// <summary>Keeps the volume that the next sounds play at (clamped to 0..1).</summary>
        public void SetCachedSoundVolume(float volume)
        {
            CachedSoundVolume = Math.Max(0f, Math.Min(1f, volume));
        }

        /// <summary>Forgets every sprite's event handler.</summary>
        public void ClearSpriteEvent()
        {
            _spriteEvents.Clear();
        }

        /// <summary>Lets go of the sprites and sounds of the last run.</summary>
        public void PoolSpriteAndSound()
        {
            _sprites.Clear();
            _sounds.Clear();
        }
    }
}
