// Stand-in for Unity's UnityEngine.Resolution (the engine is not here): a display size and refresh rate.
namespace UnityEngine
{
    /// <summary>A display size and refresh rate.</summary>
    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }
}
