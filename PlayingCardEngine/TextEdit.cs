/*
 * Builds a line of typed text from keyboard presses, taking at most one character per frame, and
 * writes it into a ScreenText with a blinking underscore cursor. The caller invokes GetInput every
 * frame after InputHelper.Update. It returns 1 on the frame Enter is first pressed and 0
 * otherwise, and the typed text stays in UserText.
 */
using Microsoft.Xna.Framework.Input;

namespace PlayingCardEngine
{
    public class TextEdit
    {
        /// <summary>
        /// Holds the accumulated input without the cursor. The caller can preset or clear it.
        /// </summary>
        public string UserText = "";

        /// <summary>
        /// Frame counter that drives the cursor blink.
        /// </summary>
        private int _counter;

        public int GetInput(ScreenText screenText,
                            int maxLength)
        {
            var add = "";
            // New characters are accepted only below maxLength. Backspace and Enter still work at
            // the limit.
            if (this.UserText.Length < maxLength)
            {
                // Each check overwrites add, so if several keys are first pressed in the same
                // frame, only the last one in this list is kept; for example, A and Z together
                // give "Z". Letters are always capitals, because Shift is never read.
                if (InputHelper.IsNewPress(Keys.A))
                    add = "A";
                if (InputHelper.IsNewPress(Keys.B))
                    add = "B";
                if (InputHelper.IsNewPress(Keys.C))
                    add = "C";
                if (InputHelper.IsNewPress(Keys.D))
                    add = "D";
                if (InputHelper.IsNewPress(Keys.E))
                    add = "E";
                if (InputHelper.IsNewPress(Keys.F))
                    add = "F";
                if (InputHelper.IsNewPress(Keys.G))
                    add = "G";
                if (InputHelper.IsNewPress(Keys.H))
                    add = "H";
                if (InputHelper.IsNewPress(Keys.I))
                    add = "I";
                if (InputHelper.IsNewPress(Keys.J))
                    add = "J";
                if (InputHelper.IsNewPress(Keys.K))
                    add = "K";
                if (InputHelper.IsNewPress(Keys.L))
                    add = "L";
                if (InputHelper.IsNewPress(Keys.M))
                    add = "M";
                if (InputHelper.IsNewPress(Keys.N))
                    add = "N";
                if (InputHelper.IsNewPress(Keys.O))
                    add = "O";
                if (InputHelper.IsNewPress(Keys.P))
                    add = "P";
                if (InputHelper.IsNewPress(Keys.Q))
                    add = "Q";
                if (InputHelper.IsNewPress(Keys.R))
                    add = "R";
                if (InputHelper.IsNewPress(Keys.S))
                    add = "S";
                if (InputHelper.IsNewPress(Keys.T))
                    add = "T";
                if (InputHelper.IsNewPress(Keys.U))
                    add = "U";
                if (InputHelper.IsNewPress(Keys.V))
                    add = "V";
                if (InputHelper.IsNewPress(Keys.W))
                    add = "W";
                if (InputHelper.IsNewPress(Keys.X))
                    add = "X";
                if (InputHelper.IsNewPress(Keys.Y))
                    add = "Y";
                if (InputHelper.IsNewPress(Keys.Z))
                    add = "Z";
                // Top-row digits and numeric-keypad digits map to the same character.
                if (InputHelper.IsNewPress(Keys.NumPad0) || InputHelper.IsNewPress(Keys.D0))
                    add = "0";
                if (InputHelper.IsNewPress(Keys.NumPad1) || InputHelper.IsNewPress(Keys.D1))
                    add = "1";
                if (InputHelper.IsNewPress(Keys.NumPad2) || InputHelper.IsNewPress(Keys.D2))
                    add = "2";
                if (InputHelper.IsNewPress(Keys.NumPad3) || InputHelper.IsNewPress(Keys.D3))
                    add = "3";
                if (InputHelper.IsNewPress(Keys.NumPad4) || InputHelper.IsNewPress(Keys.D4))
                    add = "4";
                if (InputHelper.IsNewPress(Keys.NumPad5) || InputHelper.IsNewPress(Keys.D5))
                    add = "5";
                if (InputHelper.IsNewPress(Keys.NumPad6) || InputHelper.IsNewPress(Keys.D6))
                    add = "6";
                if (InputHelper.IsNewPress(Keys.NumPad7) || InputHelper.IsNewPress(Keys.D7))
                    add = "7";
                if (InputHelper.IsNewPress(Keys.NumPad8) || InputHelper.IsNewPress(Keys.D8))
                    add = "8";
                if (InputHelper.IsNewPress(Keys.NumPad9) || InputHelper.IsNewPress(Keys.D9))
                    add = "9";
                if (InputHelper.IsNewPress(Keys.Space))
                    add = " ";
                if (InputHelper.IsNewPress(Keys.Decimal) ||
                    InputHelper.IsNewPress(Keys.OemPeriod))
                    add = ".";
                if (InputHelper.IsNewPress(Keys.OemComma))
                    add = ",";
                // OemTilde is mapped to an apostrophe.
                if (InputHelper.IsNewPress(Keys.OemTilde))
                    add = "'";
                if (InputHelper.IsNewPress(Keys.OemQuestion))
                    add = "?";
                if (InputHelper.IsNewPress(Keys.Subtract) ||
                    InputHelper.IsNewPress(Keys.OemMinus))
                    add = "-";
            }

            if (this.UserText.Length > 0 &&
                this.UserText.Substring(1) == "_")
                this.UserText = this.UserText.Substring(0,
                                                        this.UserText.Length - 1);
            // Backspace removes one character per new press. Holding it down does not repeat.
            if (InputHelper.IsNewPress(Keys.Back) &&
                this.UserText.Length > 0)
                this.UserText = this.UserText.Substring(0,
                                                        this.UserText.Length - 1);
            if (add.Length > 0)
            {
                this.UserText += add;
                // Restarting the blink counter shows the cursor right after each typed character.
                this._counter = 0;
            }

            // The counter runs from 1 to 15 with the cursor shown and from 16 to 30 without it,
            // then resets. At 60 frames per second the cursor is on for a quarter second and off
            // for a quarter second.
            this._counter++;
            if (this._counter > 15)
            {
                screenText.Text = this.UserText;
                if (this._counter == 30)
                    this._counter = 0;
            }
            else
            {
                screenText.Text = this.UserText + "_";
            }

            // On Enter the cursor is dropped from the display and 1 is returned. UserText is left
            // for the caller to read.
            if (!InputHelper.IsNewPress(Keys.Enter))
                return 0;
            screenText.Text = this.UserText;
            return 1;
        }
    }
}
