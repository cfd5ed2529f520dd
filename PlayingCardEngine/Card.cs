/*
 * Represents one playing card, or a two-sided yes/no card, as textures plus the changing state
 * that Deck animates each frame. CreateCard or CreateYesNoCard loads the images and sets width,
 * scale and alpha. PositionCard places the card at once, while MoveCard and TurnCard only set
 * targets and flags that Deck.Update then advances over time. DoEffects applies the queued
 * VisualEffects to Scale and Alpha and also drives the optional continuous flipping.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PlayingCardEngine
{
    public class Card
    {
        #region Fields
        /// <summary>
        /// Queued visual effects are applied in list order, so a later effect's Scale or Alpha
        /// overrides an earlier one in the same pass.
        /// </summary>
        public readonly List<VisualEffects> Effect = new();
        public int Value { get; set; }
        public int Suit { get; set; }
        public Texture2D ImageFront { get; set; }
        public Texture2D ImageBack { get; set; }
        /// <summary>
        /// This is the drawn width, not just the texture width: turning animates it down to 1 and
        /// back up to ImageFront.Width.
        /// </summary>
        public float CardWidth { get; set; }
        public float CardHeight { get; set; }
        public int LastArea { get; set; }
        public int Area { get; set; }
        public Vector2 LastPosition { get; set; }
        public Vector2 Position { get; set; }
        public Vector2 Destination { get; set; }
        public Vector2 Direction { get; set; }
        public bool Moving { get; set; }
        public float MovementSpeed { get; set; }
        public bool Turning { get; set; }
        public bool TurningContinuously { get; set; }
        public float TurningSpeed { get; set; }
        public bool Shrinking { get; set; }
        public bool FaceUp { get; set; }
        public float Alpha { get; set; }
        public float Scale { get; set; }
        #endregion

        public void CreateCard(ContentManager content, int cardFrontNo, int cardBackNo)
        {
            // The number is zero-padded to two digits, so 5 loads CardFronts/CardFront05; the back
            // path follows the same pattern.
            ImageFront = content.Load<Texture2D>("CardFronts/CardFront" + $"{cardFrontNo:00}");

            ImageBack = content.Load<Texture2D>("CardBacks/CardBack" + $"{cardBackNo:00}");

            CardWidth = ImageFront.Width;
            CardHeight = ImageFront.Height;
            Scale = 1;
            Alpha = 1;
            // Front numbers run suit by suit, thirteen per suit. For example, 0 is the club with
            // value 1, 27 gives value 2 of hearts (27 - 25), and 51 gives value 13 of spades. Any
            // number above 38, or below 0, falls to the spades branch.
            switch (cardFrontNo)
            {
                case >= 0 and <= 12:
                    Value = cardFrontNo + 1;
                    Suit = Engine.CLUBS;
                    break;
                case >= 13 and <= 25:
                    Value = cardFrontNo - 12;
                    Suit = Engine.DIAMONDS;
                    break;
                case >= 26 and <= 38:
                    Value = cardFrontNo - 25;
                    Suit = Engine.HEARTS;
                    break;
                default:
                    Value = cardFrontNo - 38;
                    Suit = Engine.SPADES;
                    break;
            }
        }

        public void CreateYesNoCard(ContentManager content)
        {
            ImageFront = content.Load<Texture2D>("Misc/CardYes");

            ImageBack = content.Load<Texture2D>("Misc/CardNo");

            CardWidth = ImageFront.Width;
            CardHeight = ImageFront.Height;
            Scale = 1;
            Alpha = 1;
        }

        /// <summary>
        /// Destination equals Position and Direction is zero, so a card still flagged as Moving
        /// snaps in place on the next update instead of travelling.
        /// </summary>
        public void PositionCard(float x, float y, int area)
        {
            Position = new Vector2(x, y);
            Destination = new Vector2(x, y);
            Direction = Vector2.Zero;
            Area = area;
        }

        /// <summary>
        /// This only sets up the move: Deck.Update advances Position toward Destination each frame
        /// while Moving is true. Direction starts as the full offset, and LastArea and LastPosition
        /// keep where the card came from.
        /// </summary>
        public void MoveCard(float x, float y, int area, float movementSpeed)
        {
            LastArea = Area;
            LastPosition = Position;
            Destination = new Vector2(x, y);
            Direction = Destination - Position;
            Area = area;
            MovementSpeed = movementSpeed;
            Moving = true;
        }

        /// <summary>
        /// Starts a single flip that Deck.Update carries out: the width shrinks to 1, FaceUp
        /// toggles, then the width grows back and Turning clears.
        /// </summary>
        public void TurnCard()
        {
            Turning = true;
            Shrinking = true;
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

        public void DoEffects()
        {
            foreach (VisualEffects effect in Effect)
            {
                effect.DoEffect();
                // A Scale or Alpha below zero means the effect leaves that property alone.
                if (effect.Scale >= 0)
                {
                    Scale = effect.Scale;
                }

                if (effect.Alpha >= 0)
                {
                    Alpha = effect.Alpha;
                }
            }

            // At most one finished effect (marked EFFECT_NONE) is removed per call. The break is
            // needed because removing from the list while the foreach continues would throw.
            foreach (VisualEffects effect in Effect)
            {
                if (effect.Effect != Engine.EFFECT_NONE) continue;

                Effect.Remove(effect);
                break;
            }

            // Continuous turning is separate from Turning and uses TurningSpeed. At full width it
            // sets Shrinking again instead of stopping, so the card keeps flipping for as long as
            // TurningContinuously stays true.
            if (!TurningContinuously) return;

            if (Shrinking)
            {
                CardWidth -= TurningSpeed;
                if (!(CardWidth <= 1)) return;

                CardWidth = 1;
                FaceUp = !FaceUp;
                Shrinking = false;
            }
            else
            {
                CardWidth += TurningSpeed;

                if (!(CardWidth >= ImageFront.Width)) return;

                CardWidth = ImageFront.Width;
                Shrinking = true;
            }
        }
    }
}
