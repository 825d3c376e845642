/*
 * Button that shows one air squadron as an aircraft picture with name and plane-count labels,
 * carrying SelectSquadron as its command and SquadronInfo as its hover command. Assigning Squadron
 * makes it the subject element and runs SetAircraft, which chooses the picture variant and side
 * background, then UpdateDisplay for the text. bTopView and bRotate are read only in SetAircraft,
 * so changes to them show after the next Squadron assignment. ShowNumberOfPlanes refreshes the
 * text at once, and Disconnect drops both squadron references before the base teardown.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Elements;
using WPPXNA.Disp;

namespace WPPXNA.Engine
{
    public class AircraftButton : DispButton
    {
        private bool _showNumberOfPlanes;
        /// <summary>
        /// Top view uses the "_Top" image, puts the count into the name text and hides the number
        /// label.
        /// </summary>
        public bool bTopView, bRotate;
        private WPP theApp;                     // reference to the app object 

        protected DispNode _AircraftGraphicDispNode;
        protected DispNode _NameDispNode;
        protected DispNode _NumberDispNode;

        protected AirSquadron _squadron;

        public AircraftButton(WPP app)  {
            theApp = app;

            DontHistTestChildren = true;
            _showNumberOfPlanes = true;

            TextColor = Color.White;

            // All state colours are white, so selection and hover do not tint the button.
            Alpha = 220;
            NormalColor = Color.White;
            HighlightColor = Color.White;
            SelectedColor = Color.White;
            DisabledColor = Color.White;

            bTopView = false;
            bRotate = false;


            _AircraftGraphicDispNode = new DispNode();
            // Child layout: picture in a 100x29 box, name label below it from y 35, count label
            // over the top-left corner.
            _AircraftGraphicDispNode.DispRect = new Rectangle(20, 3, 100, 29);
            _AircraftGraphicDispNode.PictureColor = Color.White;
            AddChild(_AircraftGraphicDispNode);

            _NameDispNode = new WPPXNA.Disp.DispNode();
            _NameDispNode.DispRect = new Rectangle(0, 35, 120, 25);
            _NameDispNode.TextColor = Color.White;
            _NameDispNode.Font = theApp.NormalFont;
            AddChild(_NameDispNode);

            _NumberDispNode = new WPPXNA.Disp.DispNode();
            _NumberDispNode.DispRect = new Rectangle(0, 0, 40, 35);
            _NumberDispNode.TextColor = Color.White;
            _NumberDispNode.Font = theApp.PanelHeading;
            AddChild(_NumberDispNode);

            cmdID = WPP.CommandID.SelectSquadron;
            hoverCmdID = WPP.CommandID.SquadronInfo;
        }

        public override void Disconnect()
        {
            _squadron = null;
            SubjectElement = null;
            base.Disconnect();
        }

        public bool ShowNumberOfPlanes {
            get {  return _showNumberOfPlanes; }
            set {
                _showNumberOfPlanes = value;
                UpdateDisplay();
            }
        }

        private void SetAircraft() 
        {
            // A null squadron leaves the button as it was.
            if (_squadron != null) {
                string aircraftImage = _squadron._Image;

                if (bTopView) {
                    aircraftImage += "_Top";
                    // In top view the name sits on a gradient at alpha 190 and the number label is
                    // hidden, since UpdateDisplay puts the count into the name.
                    _NameDispNode.Picture = theApp.BlueGradient1Texture;
                    _NameDispNode.PictureColor = new Color (255, 255, 255, 190);
                    _NumberDispNode.IsVisible = false;
                }
                else {
                    _NameDispNode.Picture = null;
                    _NameDispNode.PictureColor = new Color(255, 255, 255, 255);
                    _NumberDispNode.IsVisible = true;
                }
                _AircraftGraphicDispNode.Picture = theApp.GetAircraftTexture2D(aircraftImage);
                // The picture is turned upside down while bRotate is set, and upright otherwise.
                if (bRotate)
                    _AircraftGraphicDispNode.PictureRotation = (float)Math.PI;
                else
                    _AircraftGraphicDispNode.PictureRotation = 0f;

                // Background by side: Japanese land-based green, other Japanese red, Allied
                // land-based tan, other Allied blue, any other side none; top view keeps whatever
                // background was set before.
                if (!bTopView) {
                    if (_squadron._side == sides.Japan) {
                        if (_squadron.IsLandBased)
                            this.Picture = theApp.GameContent.Load<Texture2D>(@"Content\Backgrounds\AirButtonBackGreen");
                        else
                            this.Picture = theApp.GameContent.Load<Texture2D>(@"Content\Backgrounds\AirButtonBackRed");
                    }
                    else
                    if (_squadron._side == sides.Allies) {
                        if (_squadron.IsLandBased)
                            this.Picture = theApp.GameContent.Load<Texture2D>(@"Content\Backgrounds\AirButtonBackTan");
                        else
                            this.Picture = theApp.GameContent.Load<Texture2D>(@"Content\Backgrounds\AirButtonBackBlue");
                    }
                    else
                        this.Picture = null;
                }
                UpdateDisplay();
            }
        }

        public void UpdateDisplay()
        {
            if (_squadron == null)
                return;

            if (_showNumberOfPlanes)
            {
                // Top view counts NumDisplayPlanes. Names under 7 characters get spaces around the
                // x, so 12 and "ABCD" give "12 x ABCD"; longer names are joined with no spaces.
                if (bTopView) {
                    if (_squadron._Name.Length < 7)
                        _NameDispNode.Text = _squadron.NumDisplayPlanes.ToString() + " x " + _squadron._Name;
                    else
                        _NameDispNode.Text = _squadron.NumDisplayPlanes.ToString() + "x" + _squadron._Name;
                }
                else {
                    // Side view shows _numPlanes in its own label, widened from 40 to 60 pixels
                    // for counts of three digits or more.
                    if (_squadron._numPlanes > 99) {
                        _NumberDispNode.DispRect = new Rectangle(2, 0, 60, 35);
                    }
                    else {
                        _NumberDispNode.DispRect = new Rectangle(2, 0, 40, 35);
                    }

                    
                    _NumberDispNode.Text = _squadron._numPlanes.ToString();
                    _NameDispNode.Text = _squadron._Name;
                }

            }
            else
            {
                // With counts hidden only the name shows and the number label is emptied.
                _NameDispNode.Text = _squadron._Name;
                _NumberDispNode.Text = "";
            }
        }

        public AirSquadron Squadron
        {
            get 
            {
                return _squadron;
            }

            set
            {
                _squadron = value;
                this.SubjectElement = value;
                SetAircraft();
            }
        }
    }
}
