// Stand-in for the block IDE's IDEGUI.Data.DataModule (the block IDE is not here): the creation
// modules of the collection.
using System;
using System.Collections.Generic;

namespace IDEGUI.Data
{
    /// <summary>The creation modules of the collection (empty until the app adds them).</summary>
    public class DataModule
    {
        public readonly List<ModuleData> ModuleList = new List<ModuleData>();

        /// <summary>When the module list was last brought up to date.</summary>
        public DateTime LastUpdate { get; private set; }

        /// <summary>Brings the module list up to date: drops modules without sprites. (The list comes from the app; nothing is fetched here.)</summary>
        public void UpdateData()
        {
            ModuleList.RemoveAll(m => m == null || m.sprites == null || m.sprites.Length == 0);
            LastUpdate = DateTime.Now;
        }

        /// <summary>The modules that need the sprite with <paramref name="materialId"/>.</summary>
        public List<ModuleData> GetModulesUseThisMaterialId(string materialId)
        {
            return ModuleList.FindAll(m => Array.IndexOf(m.sprites, materialId) >= 0);
        }
    }
}
