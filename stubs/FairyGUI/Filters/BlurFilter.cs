// Stand-in for FairyGUI's BlurFilter (the UI library is not here): a blur of an object (nothing is drawn).
namespace FairyGUI
{
    /// <summary>Blurs an object.</summary>
    public class BlurFilter : IFilter
    {
        public float blurSize = 1;

        public DisplayObject target { get; set; }

        public void Update()
        {
        }

        public void Dispose()
        {
            target = null;
        }
    }
}
