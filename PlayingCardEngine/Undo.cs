/*
 * Stores a snapshot of one card's position, area and face-up state under a step number.
 */
using Microsoft.Xna.Framework;

namespace PlayingCardEngine
{
    public class Undo
    {
        public Card Card { get; set; }

        public Vector2 Position { get; set; }

        public int Area { get; set; }

        public bool FaceUp { get; set; }

        public int Step { get; set; }

        /// <summary>
        /// Overwrites all five properties, so an instance holds only one snapshot at a time.
        /// </summary>
        public void Add(int step,
                        Card card,
                        Vector2 position,
                        int area,
                        bool faceUp)
        {
            this.Step = step;
            this.Card = card;
            this.Position = position;
            this.Area = area;
            this.FaceUp = faceUp;
        }
    }
}
