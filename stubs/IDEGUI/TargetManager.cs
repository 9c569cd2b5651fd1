// Stand-in for the block IDE's IDEGUI.TargetManager (the block IDE is not here): the project's
// targets (sprites and stage) and the one being edited.
using System.Collections.Generic;
using IDEGUI.Data;
using Newtonsoft.Json.Linq;

namespace IDEGUI
{
    /// <summary>The costumes and sounds of the target being edited, and the sprites loaded into the project.</summary>
    public class TargetManager
    {
        /// <summary>The costumes (and backdrops) added to the current target, in order.</summary>
        public List<CostumeData> CurrentCostumes { get; } = new List<CostumeData>();

        /// <summary>The sounds added to the current target, in order.</summary>
        public List<SoundData> CurrentSounds { get; } = new List<SoundData>();

        /// <summary>The sprites loaded into the project (their saved project text), in order.</summary>
        public List<JObject> Sprites { get; } = new List<JObject>();

        /// <summary>Adds <paramref name="costume"/> to the current target (null: nothing).</summary>
        public void AddCostumeToCurrentTarget(CostumeData costume)
        {
            if (costume != null)
            {
                CurrentCostumes.Add(costume);
            }
        }

        /// <summary>Adds <paramref name="sound"/> to the current target (null: nothing).</summary>
        public void AddSoundToCurrentTarget(SoundData sound)
        {
            if (sound != null)
            {
                CurrentSounds.Add(sound);
            }
        }
    }
}
