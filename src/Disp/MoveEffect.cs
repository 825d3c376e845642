namespace WPPXNA.Disp
{
    /// <summary>
    /// An effect that would move a node across the screen. Nothing creates one: the type is kept
    /// only for the three MoveEffect fields of Battle, which stay null.
    /// </summary>
    public class MoveEffect : DispEffectObject
    {
    }
}
