/*
 * Owns the table as a game component: a fixed array of up to 52 cards, the card holders, a deal
 * queue and undo records, all animated and drawn each frame. Array order doubles as draw order,
 * since Draw paints cards from index 0 upward, so CardAtTop, CardAtMouseCoordinates and
 * CardCovered treat a higher index as lying on top, and PositionCardAtTop restacks a card by
 * moving it to the end. Dealing and moving only set targets on cards. Update then releases queued
 * deals one every Dealspeed seconds, replays undo steps, steps turns and movement, and runs
 * effects every 0.05 seconds. LoadContent must run before PlaySound or Draw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PlayingCardEngine
{
    public class Deck : DrawableGameComponent
    {
        #region Fields
        private const int ALL_CARDS = 52;
        /// <summary>
        /// Counts the slots in use; loops over indices 0 to _totalCards - 1 assume those slots hold
        /// cards.
        /// </summary>
        private int _totalCards;
        private readonly List<CardHolder> _cardHolders = new();
        private readonly ContentManager _content;
        public Card[] Card = new Card[ALL_CARDS];
        private readonly List<Undo> _undo = new();
        /// <summary>
        /// Holds cards that have been dealt but not yet released. Update leaves them unanimated
        /// until they reach the front and are removed, one every Dealspeed seconds.
        /// </summary>
        private readonly ArrayList _dealQueue = new();
        private SpriteBatch _spriteBatch;
        /// <summary>
        /// Starts at Dealspeed so the first queued card is released on the first update rather than
        /// after a delay.
        /// </summary>
        private double _dealQueueElapsedTime = Engine.Dealspeed;
        private SoundEffect _sfxDealCard;
        private SoundEffect _sfxSmallApplause;
        private SoundEffect _sfxLargeApplause;
        /// <summary>
        /// A countdown in seconds: card and holder effects run only when it reaches zero, and then
        /// it is reset to 0.05.
        /// </summary>
        private double _effectDelay = 0.05;
        private static readonly Random Rand = new();
        public bool Undoing { get; set; }
        public bool Active { get; set; }
        #endregion

        public Deck(Game game, ContentManager content) : base(game)
        {
            _content = content;
        }

        public CardHolder CreateCardHolder(int x, int y)
        {
            CardHolder holder = new(_content, x, y);
            _cardHolders.Add(holder);
            return holder;
        }

        public void CreateDeck(int backNo)
        {
            // Card i gets front number i, so before shuffling the array is ordered clubs,
            // diamonds, hearts, spades, each from value 1 to 13.
            for (int i = 0; i < ALL_CARDS; i++)
            {
                Card[i] = new Card();
                Card[i].CreateCard(_content, i, backNo);
            }
            Active = true;
            _totalCards = ALL_CARDS;
        }

        /// <summary>
        /// Fills one slot and increments the count. Because loops stop at _totalCards, slots must
        /// be filled from 0 upward without gaps.
        /// </summary>
        public void AddCard(int cardNo, int backNo)
        {
            Card[cardNo] = new Card();
            Card[cardNo].CreateCard(_content, cardNo, backNo);
            Active = true;
            _totalCards++;
        }

        public void AddYesNoCard(int cardNo)
        {
            Card[cardNo] = new Card();
            Card[cardNo].CreateYesNoCard(_content);
            Active = true;
            _totalCards++;
        }

        public void ChangeCardBacks(ContentManager content, int newBackNo)
        {
            // The texture is loaded once and shared by every card in use.
            Texture2D backImage = content.Load<Texture2D>("CardBacks/CardBack" + $"{newBackNo:00}");

            for (int i = 0; i < _totalCards; i++)
            {
                Card[i].ImageBack = backImage;
            }
        }

        public void ShuffleDeck()
        {
            for (int i = 0; i < _totalCards; i++)
            {
                // This is a Fisher-Yates shuffle: each slot i swaps with a random slot from i to
                // the last, since Next's upper bound is exclusive, so every ordering is equally
                // likely. With 52 cards, i = 51 can only swap with itself.
                int randomNum = Rand.Next(i, _totalCards);
                (Card[i], Card[randomNum]) = (Card[randomNum], Card[i]);
            }
        }

        public void PositionDeck(int screenX, int screenY, int area, bool faceUp)
        {
            for (int i = 0; i < _totalCards; i++)
            {
                // Each later card sits a tenth of a pixel further up and left, e.g. card 51 at (x
                // - 5.1, y - 5.1), so the pile looks stacked and its last card is drawn on top.
                Card[i].PositionCard((screenX - i / 10f), (screenY - i / 10f), area);
                Card[i].FaceUp = faceUp;
            }
        }

        public Card CardAtTop(int area)
        {
            // Keeps the highest index found in the area, which is the card drawn on top. If no
            // card is in the area, the result is Card[0] whatever its area.
            int topCard = 0;
            for (int i = 0; i < _totalCards; i++)
            {
                if (Card[i].Area == area)
                {
                    topCard = i;
                }
            }
            return Card[topCard];
        }

        public void PositionCardAtTop(Card card)
        {
            // Slides every later card down one slot and puts this card last so it is drawn on top;
            // e.g. [A, B, C, D] with B becomes [A, C, D, B]. A card not in the array leaves the
            // order unchanged.
            for (int i = 0; i < _totalCards; i++)
            {
                if (Card[i] != card) continue;

                Card topcard = Card[i];
                for (int j = i + 1; j < _totalCards; j++)
                {
                    Card[j - 1] = Card[j];
                }
                Card[_totalCards - 1] = topcard;
                break;
            }
        }

        public Card DealCard(int sourceArea, int targetArea, float screenX, float screenY, float movementSpeed, bool faceUp)
        {
            Card oneCard = CardAtTop(sourceArea);

            // The sound plays here only when nothing is queued; for later cards, Update plays it
            // as each earlier card is released.
            if (_dealQueue.Count == 0)
            {
                PlaySound(Engine.SFX_DEALCARD);
            }

            // Removing first keeps each card in the queue only once and puts a re-dealt card at
            // the back.
            if (_dealQueue.Contains(oneCard))
            {
                _dealQueue.Remove(oneCard);
            }
            _dealQueue.Add(oneCard);

            if (oneCard.FaceUp != faceUp)
            {
                oneCard.TurnCard();
            }
            // The move target is set now, but Update skips queued cards, so travel begins only
            // once the card leaves the queue.
            oneCard.MoveCard(screenX, screenY, targetArea, movementSpeed);
            return oneCard;
        }

        public Card DealCard(int cardNo, int sourceArea, int targetArea, float screenX, float screenY, float movementSpeed, bool faceUp)
        {
            // cardNo is an array slot, not a front number, so after a shuffle it can be any card.
            // Unlike the other overload, this one does not look at the top of an area.
            Card oneCard = Card[cardNo];

            if (_dealQueue.Count == 0)
            {
                PlaySound(Engine.SFX_DEALCARD);
            }

            if (_dealQueue.Contains(oneCard))
            {
                _dealQueue.Remove(oneCard);
            }
            _dealQueue.Add(oneCard);

            if (oneCard.FaceUp != faceUp)
            {
                oneCard.TurnCard();
            }
            oneCard.MoveCard(screenX, screenY, targetArea, movementSpeed);
            return oneCard;
        }

        public int DealQueueCount()
        {
            return _dealQueue.Count;
        }

        public void MoveCard(Card card, float screenX, float screenY, int area, float movementSpeed, bool stackCards)
        {
            int shift = 0;

            // The card is brought to the end of the array first, so it is drawn above the pile it
            // lands on.
            PositionCardAtTop(card);

            if (stackCards)
            {
                // Integer division gives a one-pixel up-left offset per five cards in the area,
                // e.g. 12 cards give a shift of 2. The count includes this card if it is already
                // in that area.
                shift = CardsInArea(area) / 5;
            }
            card.MoveCard(screenX - shift, screenY - shift, area, movementSpeed);
        }

        public void MoveCard(Card card, float screenX, float screenY, int area, float movementSpeed)
        {
            MoveCard(card, screenX, screenY, area, movementSpeed, false);
        }

        public Card CardAtMouseCoordinates()
        {
            Card selectedCard = null;
            // The hit box is centred on Position.X and runs down from Position.Y, matching Draw at
            // scale 1. Every card is tested, so the last match (the one drawn on top) wins; null
            // means no card is under the mouse.
            for (int i = 0; i < _totalCards; i++)
            {
                if (InputHelper.MouseX() < Card[i].Position.X - Card[i].CardWidth / 2)
                    continue;
                if (InputHelper.MouseX() > Card[i].Position.X + Card[i].CardWidth / 2)
                    continue;
                if (InputHelper.MouseY() < Card[i].Position.Y)
                    continue;
                if (InputHelper.MouseY() > Card[i].Position.Y + Card[i].CardHeight)
                    continue;

                selectedCard = Card[i];
            }
            return selectedCard;
        }

        public Card CardCovered(Card card)
        {
            Card coveredCard = null;
            bool found = false;

            // Only cards after the given one in the array, which are drawn above it, can cover it.
            // Moving cards are ignored, and the first overlapping bounding box is returned, or
            // null if there is none.
            for (int i = 0; i < _totalCards; i++)
            {
                if (Card[i] == card)
                {
                    found = true;
                    continue;
                }
                if (!found)
                    continue;
                if (Card[i].Moving)
                    continue;
                if (Card[i].Position.X + Card[i].CardWidth < card.Position.X)
                    continue;
                if (Card[i].Position.X > card.Position.X + card.CardWidth)
                    continue;
                if (Card[i].Position.Y + Card[i].CardHeight < card.Position.Y)
                    continue;
                if (Card[i].Position.Y > card.Position.Y + card.CardHeight)
                    continue;

                coveredCard = Card[i];
                break;
            }
            return coveredCard;
        }

        public int CardsInArea(int area)
        {
            int cardsInArea = 0;
            for (int i = 0; i < _totalCards; i++)
            {
                if (Card[i].Area == area)
                {
                    cardsInArea++;
                }
            }
            return cardsInArea;
        }

        public bool CardsMoving()
        {
            bool moving = false;
            for (int i = 0; i < _totalCards; i++)
            {
                if (Card[i].Moving)
                {
                    moving = true;
                    break;
                }
            }
            return moving;
        }

        public bool CardsOffScreen()
        {
            // Returns true only when every card lies more than its own width or height outside the
            // viewport on some side; an empty deck also counts as off screen.
            bool offScreen = true;

            for (int i = 0; i < _totalCards; i++)
            {
                if (Card[i].Position.X < -Card[i].CardWidth) continue;
                if (Card[i].Position.X > GraphicsDevice.Viewport.Width + Card[i].CardWidth) continue;
                if (Card[i].Position.Y < -Card[i].CardHeight) continue;
                if (Card[i].Position.Y > GraphicsDevice.Viewport.Height + Card[i].CardHeight) continue;

                offScreen = false;
                break;
            }
            return offScreen;
        }

        public void CreateUndo(int step, Card card)
        {
            // Takes a snapshot of where the card is now; records sharing a step number are
            // reversed together.
            Undo undo = new()
            {
                Step = step,
                Card = card,
                Position = card.Position,
                Area = card.Area,
                FaceUp = card.FaceUp
            };
            _undo.Add(undo);
        }

        public void ClearUndo()
        {
            _undo.Clear();
        }

        /// <summary>
        /// Only sets a flag; Update does the rewinding.
        /// </summary>
        public void Undo()
        {
            Undoing = true;
        }

        public void PlaySound(int soundNo)
        {
            if (!Engine.SoundEnabled)
                return;

            // Any number other than the deal or small-applause codes plays the large applause.
            switch (soundNo)
            {
                case Engine.SFX_DEALCARD:
                    _sfxDealCard.Play();
                    break;
                case Engine.SFX_SMALL_APPLAUSE:
                    _sfxSmallApplause.Play();
                    break;
                default:
                    _sfxLargeApplause.Play();
                    break;
            }
        }

        protected override void LoadContent()
        {
            _spriteBatch = new SpriteBatch(GraphicsDevice);

            _sfxDealCard = _content.Load<SoundEffect>("SFX/CardDeal");
            _sfxSmallApplause = _content.Load<SoundEffect>("SFX/SmallApplause");
            _sfxLargeApplause = _content.Load<SoundEffect>("SFX/BigApplause");
        }

        public override void Update(GameTime gameTime)
        {
            if (!Active)
                return;

            // The timer only climbs until it reaches Dealspeed, so after an idle spell the next
            // deal is released on the following update.
            if (_dealQueueElapsedTime < Engine.Dealspeed)
            {
                _dealQueueElapsedTime += gameTime.ElapsedGameTime.TotalSeconds;
            }

            // Releases the front card: it moves to the top of the draw order and leaves the queue
            // so its move can start, and the timer restarts. With Dealspeed 0.1, cards set off a
            // tenth of a second apart.
            if (_dealQueue.Count > 0 && _dealQueueElapsedTime >= Engine.Dealspeed)
            {
                var card = (Card)_dealQueue[0];
                PositionCardAtTop(card);
                _dealQueue.Remove(card);
                _dealQueueElapsedTime = 0;
                if (_dealQueue.Count != 0)
                {
                    PlaySound(Engine.SFX_DEALCARD);
                }
            }

            // ReSharper disable once InvertIf
            if (Undoing)
            {
                // Waits until all cards have stopped, then reverses every record carrying the most
                // recent step number, turning and moving each card back at its current speed.
                // Undoing stays set while records remain, so repeated updates rewind step after
                // step until the list is empty, and then the flag clears.
                if (_undo.Count > 0)
                {
                    if (!CardsMoving())
                    {
                        int topindex = _undo.Count - 1;
                        int topstep = _undo[topindex].Step;
                        // Counting down keeps removal from skipping records: removing the record
                        // at i only shifts entries already visited.
                        for (int i = _undo.Count - 1; i >= 0; i--)
                        {
                            Undo undo = _undo[i];
                            if (undo.Step != topstep)
                                continue;

                            if (undo.Card.FaceUp != undo.FaceUp)
                            {
                                undo.Card.TurnCard();
                            }
                            undo.Card.MoveCard(undo.Position.X, undo.Position.Y, undo.Area, undo.Card.MovementSpeed);
                            _undo.Remove(undo);
                        }
                    }
                }
                else
                {
                    Undoing = false;
                }
            }

            // Decremented every frame; the check after the card loop resets it, so effects run
            // about every 0.05 seconds instead of every frame.
            _effectDelay -= gameTime.ElapsedGameTime.TotalSeconds;

            // Unlike the other loops, this one walks all 52 slots, so it skips empty slots as well
            // as cards still waiting in the deal queue.
            foreach (Card card in Card.Where(card => !_dealQueue.Contains(card)).Where(card => card != null))
            {
                // Turning
                if (card.Turning)
                {
                    if (card.Shrinking)
                    {
                        // Turning is counted in frames, not time: with TURNSPEED 10, a 100-pixel
                        // card narrows to 1 in 10 updates, then FaceUp flips and the card widens
                        // back.
                        card.CardWidth -= Engine.TURNSPEED;
                        if (card.CardWidth <= 1)
                        {
                            card.CardWidth = 1;
                            card.FaceUp = !card.FaceUp;
                            card.Shrinking = false;
                        }
                    }
                    else
                    {
                        card.CardWidth += Engine.TURNSPEED;
                        if (card.CardWidth >= card.ImageFront.Width)
                        {
                            card.CardWidth = card.ImageFront.Width;
                            card.Turning = false;
                        }
                    }
                }

                // Moving
                if (card.Moving)
                {
                    if (card.Direction.Length() >= 1)
                    {
                        // Steps along Direction, scaled by speed and elapsed seconds, then
                        // recomputes Direction as the remaining offset. Once that offset is under
                        // one pixel, a later update snaps the card to Destination and stops it.
                        card.Position += card.Direction * card.MovementSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        card.Direction = card.Destination - card.Position;
                        card.Direction.Normalize();
                    }
                    else
                    {
                        card.Position = card.Destination;
                        card.Moving = false;
                    }
                }

                // Effects
                if (_effectDelay <= 0)
                {
                    card.DoEffects();
                }
            }

            // Holder effects and the timer reset happen only on frames where card effects also
            // ran.
            if (!(_effectDelay <= 0))
                return;

            _effectDelay = 0.05;
            foreach (CardHolder holder in _cardHolders)
            {
                holder.DoEffects();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Active)
                return;

            // UiTransform and UiRasterizer apply the shared screen transform and scissor test to
            // everything in this batch.
            _spriteBatch.Begin(SpriteSortMode.Deferred,
                BlendState.AlphaBlend,
                SamplerState.LinearClamp,
                DepthStencilState.None,
                Engine.UiRasterizer,
                null,
                Engine.UiTransform);
            // Holders are drawn first so that cards always appear above them.
            foreach (CardHolder holder in _cardHolders)
            {
                Rectangle rect = new(
                    (int)(holder.Position.X - holder.Image.Width * holder.Scale / 2),
                    (int)(holder.Position.Y + holder.Image.Height / 2f - holder.Image.Height * holder.Scale / 2),
                    (int)(holder.Image.Width * holder.Scale),
                    (int)(holder.Image.Height * holder.Scale));

                _spriteBatch.Draw(holder.Image, rect, Color.White * holder.Alpha);
            }

            for (int i = 0; i < _totalCards; i++)
            {
                // Position.X is the horizontal centre and Position.Y is the top at scale 1.
                // Scaling keeps the vertical centre fixed, e.g. height 100 at scale 0.5 gives a
                // 50-pixel rectangle starting 25 pixels below Position.Y. A narrowing CardWidth
                // during a turn shrinks the card about its centre.
                Rectangle rect = new(
                    (int)(Card[i].Position.X - Card[i].CardWidth * Card[i].Scale / 2),
                    (int)(Card[i].Position.Y + Card[i].CardHeight / 2 - Card[i].CardHeight * Card[i].Scale / 2),
                    (int)(Card[i].CardWidth * Card[i].Scale),
                    (int)(Card[i].CardHeight * Card[i].Scale));

                // FaceUp picks the texture, and Alpha scales the white tint to fade the card.
                _spriteBatch.Draw(Card[i].FaceUp ? Card[i].ImageFront : Card[i].ImageBack, rect, Color.White * Card[i].Alpha);
            }

            _spriteBatch.End();
        }
    }
}
