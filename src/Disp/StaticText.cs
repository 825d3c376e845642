/*
 * Wraps a text string into lines that fit the node's width and draws them. MeasureText calls
 * WordBreak once Text, DispRect, Font and the parent are set. WordBreak splits the text on spaces,
 * measures each word with Font, and fills the lines list with Line records holding the text, its
 * screen position and its measured size. Draw then paints the lines for the matching z-order, and
 * DrawLine replaces each line's X to apply the alignment. Draw reads the list that WordBreak
 * built, so MeasureText must have run first.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WPPXNA.Disp
{
    /// <summary>
    /// One wrapped line: its text, the screen position where WordBreak placed its top-left corner,
    /// and its size as measured by the font.
    /// </summary>
    public class Line
    {
        public string text;
        public Vector2 pos;
        public Vector2 size;
        public Line(string _text, Vector2 _pos, Vector2 _size)
        {
            text = _text;
            pos = _pos;
            size = _size;
        }
    }

    public class StaticText : DispNode
    {
        /// <summary>
        /// Filled by WordBreak and read by Draw; it is created on the first wrap and cleared on
        /// each later one.
        /// </summary>
        List<Line> lines;

        public StaticText()
        {
        }

        /// <summary>
        /// Greedy wrap: a word joins the current line unless the line width plus a space plus the
        /// word would exceed DispRect.Width. A word wider than the whole rectangle still gets a
        /// line of its own.
        /// </summary>
        private void WordBreak()
        {
            if (lines == null)
            {
                lines = new List<Line>();
            }
            lines.Clear();
            if (Text.Length == 0)
                return;
            char[] seperator = { ' ' };
            string[] words = Text.Split(seperator);
            string curLine = "";
            Vector2 curSize = new Vector2(0.0f, 0.0f);
            Vector2 spaceSize = Font.MeasureString(" ");
            Vector2 sizeOfWord;
            // Lines are placed in screen coordinates: the parent's screen rect offset by DispRect.
            // For example, a parent at (100, 50) and a DispRect at (10, 20) start the first line
            // at (110, 70).
            Rectangle parentRect = _parent.ScreenRect;
            Vector2 curPos = new Vector2( parentRect.Left + DispRect.Left,
                parentRect.Top + DispRect.Top);

            foreach (string word in words)
            {
                // Only a token that is exactly "\n" counts, so a break must stand between spaces,
                // as in "end \n start". A newline joined to a word stays part of that word.
                if (word == "\n")
                {
                    // paragraph break;
                    if (curLine.Length > 0)
                    {
                        lines.Add(new Line(curLine, curPos, curSize));
                        // The next line goes down 1.1 times this line's height, truncated to whole
                        // pixels: a 20-pixel line moves 22.
                        curPos.Y += (int)(curSize.Y * 1.100);
                        curLine = "";
                    }
                    else
                    {
                        // An empty line, such as a second break in a row, adds a gap of 1.5 times
                        // the height of a space.
                        curPos.Y += (int)(spaceSize.Y * 1.500);
                    }
                    curSize = Vector2.Zero;
                }
                else
                {
                    sizeOfWord = Font.MeasureString(word);
                    if (curLine.Length == 0)
                    {
                        curLine = word;
                        curSize = sizeOfWord;
                    }
                    else if (curSize.X + spaceSize.X + sizeOfWord.X > DispRect.Width)
                    {
                        lines.Add(new Line(curLine, curPos, curSize));
                        curPos.Y += (int)(curSize.Y * 1.100);
                        curLine = word;
                        curSize = sizeOfWord;
                    }
                    else
                    {
                        curLine += (" " + word);
                        curSize.X += (spaceSize.X + sizeOfWord.X);
                        // The line is as tall as its tallest word.
                        if (sizeOfWord.Y > curSize.Y)
                        {
                            curSize.Y = sizeOfWord.Y;
                        }
                    }
                }
            }
            // Adds the last line, which no break has written yet.
            if (curLine.Length > 0)
            {
                lines.Add(new Line(curLine, curPos, curSize));
            }
        }

        protected override void MeasureText()
        {
            if (Text != null)
            {
                if (DispRect != null && Font != null && _parent != null)
                {
                    WordBreak();
                }
            }
        }

        protected void DrawLine(SpriteBatch spriteBatch, Line l)
        {
            // Y always comes from WordBreak. X is replaced for Center, Left and Right, and kept
            // from WordBreak for any other alignment. Center example: left 100 and width 300, with
            // a line width of 80, give X = 250 - 40 = 210.
            Vector2 drawPos = l.pos;
            switch (_textAlign)
            {
                case Alignment.Center:
                    drawPos.X = _screenRect.Left + _screenRect.Width / 2;
                    drawPos.X -= l.size.X / 2.0f;
                    break;
                case Alignment.Left:
                    drawPos.X = _screenRect.Left;
                    break;
                case Alignment.Right:
                    drawPos.X = _screenRect.Right - l.size.X;
                    break;
            }
            spriteBatch.DrawString(Font, l.text, drawPos, TextColor);
        }

        public override void Draw(SpriteBatch spriteBatch, uint zOrder)
        {
            if (zOrder == ZOrder)
            {
                foreach (Line l in lines)
                {
                    // Lines are in top-to-bottom order, so the first one whose top is at or below
                    // the node's bottom ends the loop, and every line after it is left undrawn.
                    if (l.pos.Y >= ScreenRect.Bottom)
                    {
                        break;
                    }
                    DrawLine(spriteBatch, l);
                }
            }
        }

    }
}
