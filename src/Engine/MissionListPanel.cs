namespace WPPXNA.Engine
{
    /// <summary>
    /// List of the missions a selected task force may take against a target base. MapBoard keeps
    /// one only to take it down again when a mission is set; missions are now chosen by clicking
    /// the target on the map.
    /// </summary>
    public class MissionListPanel : ListPanel
    {
        public MissionListPanel(WPP app)
            : base(app)
        {
            ButtonWidth = 200;
            ButtonHeight = 40;
            ButtonXMargin = 5;
            MaxVisibleEntries = 3;
            _isModal = true;
        }
    }
}
