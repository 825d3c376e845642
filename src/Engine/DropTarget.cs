using Microsoft.Xna.Framework;
using WPPXNA.Disp;

namespace WPPXNA.Engine
{
    /// <summary>
    /// A button that is also a target: the right mouse button sends CmdID_B, and a background
    /// button (the backdrop of a modal list) never changes colour.
    /// </summary>
    public class DropTarget : DispButton
    {
        public bool BackgroundButton;
        public WPP.CommandID CmdID_B;

        public override Color StateColor()
        {
            return BackgroundButton ? _normalColor : base.StateColor();
        }
    }
}
