using FairyGUI;

namespace Scripts.Hotfix
{
    /// <summary>
    /// A component holding Spine animations (in GLoader3D children) that start again from their
    /// first frame each time it is put on the stage (the packages' "SpineOnEnable" items).
    /// </summary>
    public class SpineOnEnable : GComponent
    {
        public SpineOnEnable()
        {
            onAddedToStage.Add(Restart);
        }

        private void Restart()
        {
            for (int i = 0; i < numChildren; i++)
            {
                GLoader3D loader = GetChildAt(i) as GLoader3D;
                if (loader != null)
                {
                    loader.frame = 0;
                    loader.playing = true;
                }
            }
        }
    }
}
