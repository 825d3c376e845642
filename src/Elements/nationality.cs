namespace WPPXNA.Elements
{
    /// <summary>
    /// The navy a ship, group or squadron belongs to. None means unset; MIXED is a group of
    /// several navies.
    /// </summary>
    public enum nationality
    {
        None,
        USN,
        RN,
        RAN,
        DN,
        MIXED,
        IJN
    }
}
