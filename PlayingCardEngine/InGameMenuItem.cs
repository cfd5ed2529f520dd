/*
 * Holds one menu button's state: its index, position, caption, three state textures and current
 * status.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PlayingCardEngine
{
    internal class InGameMenuItem
    {
        /// <summary>
        /// The 1-based index assigned by CreateMenu.
        /// </summary>
        public int Index { get; set; }

        public bool Enabled { get; set; }

        public Vector2 Position { get; set; }

        public ScreenText MenuText { get; set; }

        public Texture2D ButtonNormal { get; set; }
        public Texture2D ButtonMouseOver { get; set; }
        public Texture2D ButtonDown { get; set; }

        /// <summary>
        /// Holds one of InGameMenu's BUTTON_ constants.
        /// </summary>
        public int Status { get; set; }
    }
}
