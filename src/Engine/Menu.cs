using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WPPXNA.Disp;
using WPPXNA.Elements;

namespace WPPXNA.Engine
{
    /// <summary>
    /// A titled box with a column of buttons. Subclasses set the title, margins, ButtontWidth,
    /// SelfCenterOnScreen and Height, then call Initialize, which builds _menuBack, and then add
    /// their buttons with AddButton.
    /// </summary>
    public class Menu : Panel
    {
        /// <summary>Tallest a title image is drawn; wider images are scaled down to the buttons.</summary>
        const int MaxTitleImageHeight = 64;

        public string Title;
        public Texture2D TitleImage;
        public SpriteFont TitleFont;
        public SpriteFont ButtonFont;
        public Color MenuFontColor;
        public int Margin_Top;
        public int Margin_Side;
        public int Margin_Title;
        public int Margin_Bottom;
        public int Margin_Button;
        public int ButtontWidth;
        public int Height;

        protected int _buttonHeight = 30;
        protected DispNode _menuBack;
        protected DispNode _titleNode;
        protected Point _position;
        protected int _centerY768 = -1;
        /// <summary>Y inside _menuBack of the next button AddButton places.</summary>
        protected int _nextButtonY;

        public Menu(WPP app)
            : base(app)
        {
            MenuFontColor = app.TitleColor;
        }

        /// <summary>Box width: the buttons plus a side margin on each side.</summary>
        protected int MenuWidth
        {
            get { return ButtontWidth + 2 * Margin_Side; }
        }

        /// <summary>
        /// Centres the box across the screen (pinned left when it is wider) and puts its top at
        /// y768 given for a 768-pixel-high screen.
        /// </summary>
        public void SelfCenterOnScreen(int y768)
        {
            _centerY768 = y768;
            int x = (theApp.ScreenRect.Width - MenuWidth) / 2;
            _position = new Point(x > 0 ? x : 0, (int)(y768 / 768.0 * theApp.ScreenRect.Height));
            if (_menuBack != null)
            {
                Rectangle r = _menuBack.DispRect;
                r.Location = _position;
                _menuBack.DispRect = r;
            }
        }

        /// <summary>Re-centres the box; a root stretched over the screen is stretched again.</summary>
        public override void Resize()
        {
            if (_centerY768 >= 0)
            {
                SelfCenterOnScreen(_centerY768);
            }
            if (_rootDispNode != null && _rootDispNode.DispRect.Width > 0)
            {
                _rootDispNode.DispRect = theApp.ScreenRect;
            }
            base.Resize();
        }

        /// <summary>Lays out the box from the position, size and margins, with the title on top.</summary>
        public override void Initialize()
        {
            base.Initialize();
            _menuBack = new DispNode();
            _menuBack.DispRect = new Rectangle(_position.X, _position.Y, MenuWidth, Height);
            _menuBack.Picture = theApp.GameContent.Load<Texture2D>("Content\\Backgrounds\\FrostedBack");
            _rootDispNode.AddChild(_menuBack);

            _titleNode = new DispNode();
            int titleHeight = 0;
            if (TitleImage != null)
            {
                float scale = System.Math.Min(1f, System.Math.Min((float)ButtontWidth / TitleImage.Width,
                    (float)MaxTitleImageHeight / TitleImage.Height));
                int w = (int)(TitleImage.Width * scale);
                titleHeight = (int)(TitleImage.Height * scale);
                _titleNode.Picture = TitleImage;
                _titleNode.DispRect = new Rectangle(Margin_Side + (ButtontWidth - w) / 2, Margin_Top, w, titleHeight);
            }
            else if (TitleFont != null)
            {
                titleHeight = TitleFont.LineSpacing;
                _titleNode.Font = TitleFont;
                _titleNode.TextColor = MenuFontColor;
                _titleNode.Text = Title;
                _titleNode.DispRect = new Rectangle(Margin_Side, Margin_Top, ButtontWidth, titleHeight);
            }
            _menuBack.AddChild(_titleNode);
            _nextButtonY = Margin_Top + titleHeight + Margin_Title;
        }

        /// <summary>
        /// Adds a standard menu button in the next slot of the column. The box grows when the
        /// column runs past its bottom margin. It is not put in the tab order.
        /// </summary>
        protected DispButton AddButton(string text, WPP.CommandID id, Element subject, Element obj)
        {
            DispButton button = CreateMenuButton(text, id, ButtonFont);
            button.SubjectElement = subject;
            button.ObjectElement = obj;
            button.DispRect = new Rectangle(Margin_Side, _nextButtonY, ButtontWidth, _buttonHeight);
            _menuBack.AddChild(button);
            _nextButtonY += _buttonHeight + Margin_Button;

            int bottom = button.DispRect.Bottom + Margin_Bottom;
            if (bottom > _menuBack.DispRect.Height)
            {
                Rectangle r = _menuBack.DispRect;
                r.Height = bottom;
                _menuBack.DispRect = r;
            }
            return button;
        }
    }
}
