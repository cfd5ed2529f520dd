/*
 * A placeholder image marks a spot on the table and has the same effect queue as a card, so it can
 * fade or grow. The constructor loads it and positions it at full scale and alpha. Deck draws
 * holders beneath all cards and calls DoEffects on its effect timer.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PlayingCardEngine
{
    public class CardHolder
    {
        #region Fields
        public readonly List<VisualEffects> Effect = new();
        public Texture2D Image { get; set; }
        public Vector2 Position { get; set; }
        public float Alpha { get; set; }
        public float Scale { get; set; }
        #endregion

        public CardHolder(ContentManager content, int x, int y)
        {
            CreateHolder(content);
            PositionHolder(x, y);
            Scale = 1;
            Alpha = 1;
        }

        public void CreateHolder(ContentManager content)
        {
            Image = content.Load<Texture2D>("Misc/CardHolder");
        }

        public void PositionHolder(int x, int y)
        {
            Position = new Vector2(x, y);
        }

        public void AddEffect(int effectNo, float speed)
        {
            VisualEffects effect = new()
            {
                Effect = effectNo,
                Speed = speed
            };
            Effect.Add(effect);
        }

        /// <summary>
        /// Works like the two-argument overload, but also stores an end value in GenericValue for
        /// effects that need a target.
        /// </summary>
        public void AddEffect(int effectNo, float speed, float endValue)
        {
            VisualEffects effect = new()
            {
                Effect = effectNo,
                Speed = speed,
                GenericValue = endValue
            };
            Effect.Add(effect);
        }

        public void DoEffects()
        {
            foreach (VisualEffects effect in Effect)
            {
                effect.DoEffect();
                if (effect.Scale >= 0)
                {
                    Scale = effect.Scale;
                }
                if (effect.Alpha >= 0)
                {
                    Alpha = effect.Alpha;
                }
            }

            // Where is evaluated lazily over the same list. Only the first finished effect is
            // removed, and the loop must break before enumeration continues past the removal.
            foreach (VisualEffects effect in Effect.Where(effect => effect.Effect == Engine.EFFECT_NONE))
            {
                Effect.Remove(effect);
                break;
            }
        }
    }
}
