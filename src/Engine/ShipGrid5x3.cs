/*
 * Sets up a ShipGrid as a 1024 by 173 strip with five columns and two ship rows plus a header row.
 * It has no vertical scrolling, draggable buttons and its own background. Initialize then sizes
 * the root display node to that strip at the grid's position.
 */
using Microsoft.Xna.Framework;

namespace WPPXNA.Engine
{
    public class ShipGrid5x3 : ShipGrid
    {
        public ShipGrid5x3(WPP app)
            : base(app)
        {
            _numColumns = 5;
            _numRows = 2;     // plus one for the group header

            _bScrollVert = false;
            _XMargin = 12;
            _YMargin = 11 ;
            _Height = 173;
            _Width = 1024;

            _scrollButtonWidth = 40;
            _scrollButtonHeight = 173;
            _AreButtonsDraggable = true;
            _provideOurOwnBackground = true;
        }

        public override void Initialize()
        {
            base.Initialize();

            _rootDispNode.DispRect = new Rectangle(_position.X, _position.Y, 1024, 173);
        }
    }
}
