// Stand-in for the block IDE's IDEGUI.Data.DataManager (the block IDE is not here): the IDE's data:
// learner, guide progress, open chapter and shop.
namespace IDEGUI.Data
{
    /// <summary>The IDE's data, one shared instance.</summary>
    public class DataManager
    {
        private static DataManager sInstance;

        public static DataManager Instance => sInstance ?? (sInstance = new DataManager());

        public DataUser User = new DataUser();
        public DataIDE IDEData = new DataIDE();
        public DataChapter Chapter = new DataChapter();

        /// <summary>The shop's products.</summary>
        public DataMaterials Materials = new DataMaterials();

        /// <summary>The shop's products of the newer role library.</summary>
        public DataMaterials Materials3 = new DataMaterials();
    }
}
