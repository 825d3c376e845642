/*
 * A modal yes/no menu: Initialize sets the layout fields, runs the base Initialize, then adds the
 * question text and the two buttons. OnCommand acts on the Yes, No or Back command that comes in.
 */
using Microsoft.Xna.Framework;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    /// <summary>
    /// Asks before an unsaved game is dropped. Yes abandons it and goes on to
    /// YesTransitionsToPanel, or exits the program when there is none; No closes the question.
    /// </summary>
    public class AbandonGamePanel : Menu
    {
        /// <summary>
        /// Panel shown in this one's place after Yes. OnCommand initializes it, so the caller only
        /// has to set it.
        /// </summary>
        public Panel YesTransitionsToPanel;

        DispButton yesButton;
        DispButton noButton;

        public AbandonGamePanel(WPP app)
            : base(app)
        {
        }

        public override void Initialize()
        {
            Title = "Abandon Game?";
            Margin_Top = 10;
            Margin_Side = 30;
            Margin_Title = 10;
            Margin_Bottom = 25;
            Margin_Button = 5;
            ButtontWidth = 340;
            SelfCenterOnScreen(209);
            Height = 250;
            TitleFont = theApp.PanelHeading;
            ButtonFont = theApp.MenuFont;
            MenuFontColor = Color.White;
            bModal = true;
            base.Initialize();

            StaticText question = new StaticText();
            question.DispRect = new Rectangle(Margin_Side, _nextButtonY, ButtontWidth, 60);
            question.Text = "The current game has not been saved. Abandon it?";
            question.TextColor = Color.White;
            question.Font = theApp.SmallFont;
            _menuBack.AddChild(question);
            // Moves the next-button position past the 60-high question plus a 10 gap, so the
            // buttons added next start below the text.
            _nextButtonY += 70;

            yesButton = AddButton("Yes, abandon the game", WPP.CommandID.CofirmYes, null, null);
            noButton = AddButton("No", WPP.CommandID.ConfirmNo, null, null);
            // No is added first, so it is the first stop in the tab order ahead of Yes.
            AddButtonToTabOrderList(noButton);
            AddButtonToTabOrderList(yesButton);
            SetCurrentButton(null);
        }

        public override void OnCommand(Point mousePt, WPP.CommandID CommandID, Element eSubject, Element eObject)
        {
            switch (CommandID)
            {
                case WPP.CommandID.CofirmYes:
                    OnMenuOut();
                    theApp.AbandonGame();
                    if (YesTransitionsToPanel == null)
                    {
                        theApp.ExitGame();
                    }
                    else
                    {
                        // The owner is saved before TellOwnerToCloseUs, so the next panel can
                        // still be stacked on that screen after this one closes.
                        Screen owner = _owningScreen;
                        // The next panel copies this one's background dimming.
                        YesTransitionsToPanel.DimBackground = DimBackground;
                        YesTransitionsToPanel.Initialize();
                        TellOwnerToCloseUs();
                        if (owner != null)
                        {
                            owner.OpenStackedPanel(YesTransitionsToPanel);
                        }
                    }
                    break;
                case WPP.CommandID.ConfirmNo:
                // Back is handled like No, so the game is kept.
                case WPP.CommandID.Back:
                    OnMenuOut();
                    TellOwnerToCloseUs();
                    break;
            }
        }
    }
}
