/*
 * Holds shared constants and global settings read across the engine: suit codes used by Card,
 * effect codes with EFFECT_NONE marking a finished effect, sound codes for Deck.PlaySound, and
 * screen scaling applied when drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlayingCardEngine
{
    public static class Engine
    {
        public const int CLUBS = 1;
        public const int DIAMONDS = 2;
        public const int HEARTS = 3;
        public const int SPADES = 4;
        /// <summary>
        /// Pixels of width changed per update while a card turns, independent of frame time.
        /// </summary>
        public const int TURNSPEED = 10;
        public const int EFFECT_NONE = 0;
        public const int EFFECT_FADEIN = 1;
        public const int EFFECT_FADEOUT = 2;
        public const int EFFECT_FADEINFADEOUT = 3;
        public const int EFFECT_GROW = 4;
        public const int EFFECT_GROWSHRINK = 5;
        public const int SFX_DEALCARD = 1;
        public const int SFX_SMALL_APPLAUSE = 2;
        public const int SFX_LARGE_APPLAUSE = 3;
        public static float ScreenOffsetX;
        public static float ScreenOffsetY;

        /// <summary>
        /// Seconds between releases from the deal queue.
        /// </summary>
        public static double Dealspeed = 0.1;
        public static bool SoundEnabled = true;
        public static float ScreenScaleX = 1;
        public static float ScreenScaleY = 1;
        public static int PresentationWidth;
        public static int PresentationHeight;

        public static Matrix UiTransform = Matrix.Identity;

        public static readonly RasterizerState UiRasterizer = new()
        {
            CullMode = CullMode.None,
            ScissorTestEnable = true
        };

        public static int LogicalToPositionTextX(int logicalX)
        {
            // Divides by the scale and rounds, e.g. 300 with ScreenScaleX 1.5 gives 200;
            // Math.Round by default rounds halves to the even integer.
            return (int)Math.Round(logicalX / ScreenScaleX);
        }

        public static int LogicalToPositionTextY(int logicalY)
        {
            return (int)Math.Round(logicalY / ScreenScaleY);
        }
    }
}
