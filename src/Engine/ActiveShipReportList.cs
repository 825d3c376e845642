/*
 * Shows a list of ship report entries. Choosing an entry closes the list and opens the map board's
 * location panel for that ship's group. CreateButton builds hidden, disabled entries that send
 * SelectShip back to this list. OnCommand sends Resume and Back to HandleDismiss, SelectShip to
 * HandleSelectShip, and all other commands to the base class. Both handlers touch the map board
 * only when it is the current state.
 */
using Microsoft.Xna.Framework;

using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    public class ActiveShipReportList : ShipReportList
    {
        public ActiveShipReportList(WPP app)
            : base(app)
        {
        }

        protected override void CreateButton(int nextY)
        {
            // Entries start hidden and disabled with no ObjectElement; they are filled in and
            // shown later.
            ActiveShipReportEntry button = new ActiveShipReportEntry(theApp);

            // The entry is 5 pixels shorter than the row height, which leaves a gap between rows.
            button.DispRect = new Rectangle(ButtonXMargin, nextY, ButtonWidth, ButtonHeight - 5);
            button.IsVisible = false;
            button.Enabled = false;
            button.cmdTarget = this;
            button.UseNameBackground = false;
            button.cmdID = WPP.CommandID.SelectShip;
            button.ObjectElement = null;    // only fill when this becomes a real button
            button.cmdTarget = this;
            button.Dragable = false;    // completely clears the inherited behaviour
            button.ParentGrid = null;

            _menuBack.AddChild(button);
            _buttons.Add(button);
        }
        protected override void OnSetOwningScreen()
        {
            // The list is rebuilt each time it is attached to a screen.
            RecalcList();
            base.OnSetOwningScreen();
        }

        // user has chosen to select a ship and center the location in the bigmap
        protected void HandleSelectShip(Ship s)
        {
            // A ship with no current group is ignored and the list stays open.
            if (s != null && s.currentGroup != null)
            {
                State currentState = theApp.CurrentState();

                if (currentState is MapBoard)
                {
                    OnMenuOut();
                    TellOwnerToCloseUs();
                    MapBoard mb = currentState as MapBoard;
                    mb.InvokeLocationPanelForShipGroup(s.currentGroup, this);
                }
            }
        }

        protected override void HandleDismiss()
        {
            State currentState = theApp.CurrentState();

            if (currentState is MapBoard)
            {
                MapBoard mb = currentState as MapBoard;
                // The sticky list panel is cleared only on the map board; the menu closes in every
                // state.
                mb.ClearStickyListPanel();
            }
            OnMenuOut();
            TellOwnerToCloseUs();
        }

        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
            switch (CommandID)
            {
                case WPP.CommandID.Resume:		//  cancel menu 
                case WPP.CommandID.Back:		//  cancel menu
                    HandleDismiss();
                    break;

                case WPP.CommandID.SelectShip:
                    // A subject that is not a Ship becomes null through the "as" cast, and
                    // HandleSelectShip then does nothing.
                    HandleSelectShip(eSubject as Ship);
                    break;

                default:
                    base.OnCommand(mousePt, CommandID, eSubject, eObject);
                    break;
            }
        }
    }
}
