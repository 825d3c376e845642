namespace WPPXNA.Elements
{
    /// <summary>
    /// The side an element belongs to. Both matches every side except None.
    /// </summary>
    public enum sides
    {
        None,
        Allies,
        Japan,
        Both
    }
}
