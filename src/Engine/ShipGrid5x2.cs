namespace WPPXNA.Engine
{
    /// <summary>
    /// Full-width strip of the battle boards: a header and one row of ship buttons, 150 high.
    /// The number of columns follows the screen width (SetWidthAndColumns).
    /// </summary>
    public class ShipGrid5x2 : ShipGrid
    {
        public ShipGrid5x2(WPP app)
            : base(app)
        {
            _numColumns = 5;
            // One ship row; the group header comes on top of it.
            _numRows = 1;

            _bScrollVert = false;
            _XMargin = 12;
            _YMargin = 11;
            _Height = 150;
            _Width = 1024;

            _scrollButtonWidth = 40;
            _scrollButtonHeight = 150;
            _AreButtonsDraggable = false;
            _provideOurOwnBackground = false;
        }
    }
}
