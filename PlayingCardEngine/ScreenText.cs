/*
 * Holds one piece of on-screen text with its font, position, colour, alpha and scale, plus a list
 * of timed visual effects and a destination it can glide towards. PositionText places the text at
 * once, and MoveText sets a destination. ScreenTexts.Update performs the movement and calls
 * DoEffects, which advances each effect and copies its alpha and scale into this text.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace PlayingCardEngine
{
    public class ScreenText
    {
        /// <summary>
        /// Effects run in list order, so for Alpha and Scale the last effect that sets a value
        /// wins.
        /// </summary>
        public readonly List<VisualEffects> Effect = new List<VisualEffects>();

        public SpriteFont Font { get; set; }

        public Vector2 Position { get; set; }

        public Vector2 Destination { get; set; }

        public Vector2 Direction { get; set; }

        public Color Color { get; set; }

        public bool Centered { get; set; }

        public bool Visible { get; set; }

        public bool Moving { get; set; }

        public float MovementSpeed { get; set; }

        public string Text { get; set; }

        public float Alpha { get; set; }

        public float Scale { get; set; }

        public bool MouseOver { get; set; }

        /// <summary>
        /// Multiplies the logical coordinates by the screen scale. It sets Destination equal to
        /// Position and clears Direction, so no movement is pending.
        /// </summary>
        public void PositionText(int x,
                                 int y)
        {
            var posX = x * Engine.ScreenScaleX;
            var posY = y * Engine.ScreenScaleY;
            this.Position = new Vector2(posX, posY);
            this.Destination = new Vector2(posX, posY);
            this.Direction = Vector2.Zero;
        }

        public void MoveText(int x,
                             int y,
                             float speed)
        {
            var posX = x * Engine.ScreenScaleX;
            var posY = y * Engine.ScreenScaleY;
            this.Destination = new Vector2(posX, posY);
            this.Direction = this.Destination - this.Position;
            if (this.Direction.LengthSquared() > 0)
                this.Direction.Normalize();
            // Speed is multiplied by the larger of the two screen scales, so the motion keeps pace
            // with the scaled coordinates.
            this.MovementSpeed = speed * MathHelper.Max(Engine.ScreenScaleX, Engine.ScreenScaleY);
            this.Moving = true;
        }

        public void AddEffect(int effectNo,
                              float speed)
        {
            var visualEffects = new VisualEffects
            {
                Effect = effectNo,
                Speed = speed
            };
            this.Effect.Add(visualEffects);
        }

        public void AddEffect(int effectNo,
                              float speed,
                              float endValue)
        {
            // The initializer sets Effect before GenericValue, so the supplied end value replaces
            // the default that the Effect setter writes.
            var visualEffects = new VisualEffects
            {
                Effect = effectNo,
                Speed = speed,
                GenericValue = endValue
            };
            this.Effect.Add(visualEffects);
        }

        public void DoEffects()
        {
            foreach (var effect in this.Effect)
            {
                effect.DoEffect();
                // A negative value means the effect leaves that property alone.
                if (effect.Scale >= 0)
                    this.Scale = effect.Scale;
                if (effect.Alpha >= 0)
                    this.Alpha = effect.Alpha;
            }

            // Only one finished effect is removed per call. The break also stops the enumeration
            // right after Remove, because a List cannot be enumerated further once it has been
            // changed.
            foreach (var item in this.Effect.Where(effect => effect.Effect == Engine.EFFECT_NONE))
            {
                this.Effect.Remove(item);
                break;
            }
        }
    }
}
