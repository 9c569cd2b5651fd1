namespace Scripts.Hotfix
{
    /// <summary>A point of the turtle's sprite map.</summary>
    public struct Vec2
    {
        public float x;
        public float y;

        public Vec2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
