// Stand-in for the 3D creation engine's VeryFS.Creation.Runtime.ImageSet (the engine is not here):
// a 2D sprite made of costume images.
using FairyGUI;

namespace VeryFS.Creation.Runtime
{
    /// <summary>A 2D sprite made of costume images; shown by a loader.</summary>
    public class ImageSet : UIObject
    {
        private readonly StringProperty mCostume = new StringProperty("Costume", string.Empty);

        public ImageSet(ObjectDefine define, string id)
            : base(define, id)
        {
            RegisterProperty(PropertyGroup.Property, mCostume);
        }

        /// <summary>The URL of the costume shown.</summary>
        public string Costume { get => mCostume.Value; set => mCostume.Value.Assign(value); }

        public override void OnInitialize()
        {
            var loader = new GLoader();
            loader.url = Costume;
            mGO = loader;
            context?.global.ui?.AddChild(mGO);
            SyncGO();
        }

        public override void OnPropertyValueChanged(Property prop)
        {
            if (prop == mCostume && mGO is GLoader loader)
            {
                loader.url = Costume;
                return;
            }
            base.OnPropertyValueChanged(prop);
        }
    }
}
