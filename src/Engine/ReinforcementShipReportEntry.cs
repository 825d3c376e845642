namespace WPPXNA.Engine
{
    /// <summary>
    /// Row of a reinforcement list: the ship with the date and port of its arrival.
    /// </summary>
    public class ReinforcementShipReportEntry : ShipReportEntry
    {
        public ReinforcementShipReportEntry(WPP app)
            : base(app)
        {
        }

        protected override string StatusText()
        {
            string text = _ship.Type.ToString();
            if (theApp.ActiveGame != null)
            {
                text += "  arrives " + theApp.ActiveGame.DateDisplay(_ship.Arrives);
            }

            if (!string.IsNullOrEmpty(_ship.locName))
            {
                text += " at " + _ship.locName;
            }

            return text;
        }
    }
}
