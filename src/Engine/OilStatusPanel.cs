/*
 * Shows the panel for the Japanese oil reserve victory condition. Summary reports the current
 * supply and its monthly change, and OverviewText builds the rules text from what the game node
 * reports about oil and interdiction bases. Initialize sets the title and height, runs the base
 * setup, and then places an oil icon and an interdiction icon in the top corners of the
 * background.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using WPPXNA.Disp;

namespace WPPXNA.Engine
{
    public class OilStatusPanel : VictoryConditionPanel
    {
        public OilStatusPanel(WPP app)
            : base(app)
        {
            _resumeButtonYPos = 300;
        }
        protected override string Summary()
        {
            string status;
            uint score = gameNode.OilScore;
            // false means don't account for planned seiges
            int netChange = gameNode.OilSupplyChange(false);
            // Three branches are needed because the custom format "{1:#}" prints a negative sign
            // but no plus sign, and it prints nothing at all for zero. So -2 gives "-2 per month",
            // 3 needs an explicit "+" to give "+3", and 0 needs its own literal "+0".
            if (netChange < 0)
            {
                status = string.Format("Current Supply: {0} months, {1:#} per month", score, netChange);
            }
            else if (netChange == 0)
            {
                status = string.Format("Current Supply: {0} months, +0 per month", score);
            }
            else
            {
                status = string.Format("Current Supply: {0} months, +{1:#} per month", score, netChange);
            }
            return(status);
        }
        protected override string OverviewText()
        {
            string overview = "Oil reserves are essential to Japan.  If the reserves ever reach zero, Japan must surrender. \n ";
            overview += "\nEach turn consumes 1 month of oil. \n ";
            overview += "\nControl of ";
            overview += gameNode.OilBaseText();
            overview += " will add one each to the reserves";
            // The reduction clause appears only when interdiction bases exist. Otherwise the base
            // sentence is closed with a plain period.
            if (gameNode.OilInterdictionBasesExist())
            {
                overview += ", but these additions are reduced by one for each of ";
                overview += gameNode.OilInterdictionBaseText();
                overview += " controlled by the Allies.";
            } else
            {
                overview += ".";
            }
            overview += "  The base must be functional to contribute.";
            return(overview);
        }
        public override void Initialize()
        {
            Title = "Japanese Oil Reserves";
            Height = 350;

            base.Initialize();
            DispNode iconNode;

            // The width is read only after base.Initialize has run, so the right-hand icon is
            // placed from the background's width at that point.
            int panelWidth = _menuBack.DispRect.Width;

            iconNode = new DispNode();
            iconNode.DispRect = new Rectangle(28, 16, 32, 32);
            iconNode.Picture = theApp.GameContent.Load<Texture2D>(@"Content\Graphics\OilIcon");
            iconNode.PictureColor = Color.White;
            iconNode.IsVisible = true;
            _menuBack.AddChild(iconNode);


            iconNode = new DispNode();
            // The 60-pixel offset mirrors the left icon's 28-pixel margin (28 + 32 = 60). For a
            // width of 500 the icon spans 440 to 472, which leaves 28 pixels on the right.
            iconNode.DispRect = new Rectangle(panelWidth - 60, 16, 32, 32);
            iconNode.Picture = theApp.GameContent.Load<Texture2D>(@"Content\Graphics\OilInterdiction");
            iconNode.PictureColor = Color.White;
            iconNode.IsVisible = true;
            _menuBack.AddChild(iconNode);
        }
    }
}
