namespace WPPXNA.Engine
{
    public class ShipGridBattleReport : ShipGrid5x3
    {
        public ShipGridBattleReport(WPP app)
            : base(app)
        {
            // Don't allow dragging
            _AreButtonsDraggable = false;

            // A battle report needs a third row, so this overrides the base grid's two.
            _numRows = 3;   // Make enough room for three ship size columns.
        }
    }

}
