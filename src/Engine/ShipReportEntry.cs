namespace WPPXNA.Engine
{
    /// <summary>
    /// Row of a ship report list: the ship button's name, icon and damage line, plus the date the
    /// ship was sunk when it has been.
    /// </summary>
    public class ShipReportEntry : ShipButton
    {
        public ShipReportEntry(WPP app)
            : base(app)
        {
        }

        protected override string StatusText()
        {
            if (_ship.IsSunk && _ship.TurnSunk != 0 && theApp.ActiveGame != null)
            {
                return _ship.Type.ToString() + "  sunk " + theApp.ActiveGame.DateDisplay(_ship.TurnSunk);
            }

            return base.StatusText();
        }
    }
}
