namespace WPPXNA.Disp
{
    /// <summary>
    /// A button that is never drawn. Set as a board's OverrideHitTestTarget, it receives every
    /// click and sends its cmdID to its cmdTarget.
    /// </summary>
    public class CmdRouter : DispButton
    {
    }
}
