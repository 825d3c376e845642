namespace WPPXNA.Engine
{
    /// <summary>A map point with fractional coordinates.</summary>
    public struct FloatPoint
    {
        public float X;
        public float Y;
    }
}
