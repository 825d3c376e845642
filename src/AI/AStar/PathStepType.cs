namespace WPPXNA.AI.AStar
{
    /// <summary>
    /// Result of checking one path segment (or a whole path), plus the drawing-only styles the map
    /// uses for route lines. Checks rank Blocked over BeyondRange over NoReturn over Ok.
    /// </summary>
    public enum PathStepType
    {
        Null,
        Ok,
        NoReturn,
        BeyondRange,
        Blocked,
        Background,
        OkBackground,
        OkBackgroundBold
    }
}
