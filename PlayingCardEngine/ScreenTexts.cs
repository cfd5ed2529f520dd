/*
 * Owns a collection of ScreenText objects and loads the four fonts they draw with. Each Update
 * ticks their effects, moves them and flags mouse-over, and Draw renders every visible one in a
 * single sprite batch. CreateText needs LoadContent to have run first, because until then every
 * font field is null. Effects advance on a fixed 0.05-second tick that does not depend on frame
 * rate, while movement is scaled by the elapsed frame time. This class has no way to remove a
 * text; Visible alone decides whether it is drawn.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace PlayingCardEngine
{
    public class ScreenTexts : DrawableGameComponent
    {
        /// <summary>
        /// These are the font numbers CreateText accepts. Any other number falls back to the title
        /// font.
        /// </summary>
        public const int SMALL_FONT = 1;
        public const int MEDIUM_FONT = 2;
        public const int LARGE_FONT = 3;
        public const int TITLE_FONT = 4;

        private readonly ContentManager _content;
        private readonly List<ScreenText> _screenText = new List<ScreenText>();

        private SpriteBatch _spriteBatch;
        private SpriteFont _fontSmall;
        private SpriteFont _fontMedium;
        private SpriteFont _fontLarge;
        private SpriteFont _fontTitle;

        /// <summary>
        /// Seconds left until the next effect tick.
        /// </summary>
        private double _effectDelay = 0.05;

        public ScreenTexts(Game game, ContentManager content) :
            base(game)
        {
            this._content = content;
        }

        public ScreenText CreateText(int fontNo,
            string text,
            int screenX,
            int screenY,
            Color color,
            bool centered)
        {
            // Position is stored as given, without the screen scaling that PositionText and
            // MoveText apply.
            var position = new Vector2(screenX, screenY);
            var font = fontNo switch
            {
                SMALL_FONT => _fontSmall,
                MEDIUM_FONT => this._fontMedium,
                LARGE_FONT => this._fontLarge,
                _ => this._fontTitle
            };

            var screenText = new ScreenText
            {
                Text = text,
                Font = font,
                Position = position,
                Color = color,
                Alpha = 1f,
                Scale = 1f,
                Centered = centered,
                Visible = true
            };
            this._screenText.Add(screenText);
            return screenText;
        }

        protected override void LoadContent()
        {
            this._spriteBatch = new SpriteBatch(this.GraphicsDevice);
            this._fontSmall = this._content.Load<SpriteFont>("Fonts/Small");
            this._fontMedium = this._content.Load<SpriteFont>("Fonts/Medium");
            this._fontLarge = this._content.Load<SpriteFont>("Fonts/Large");
            this._fontTitle = this._content.Load<SpriteFont>("Fonts/Title");
        }

        public override void Update(GameTime gameTime)
        {
            this._effectDelay -= gameTime.ElapsedGameTime.TotalSeconds;
            if (this._effectDelay <= 0)
            {
                // The delay resets to a full 0.05 s instead of carrying over the overshoot. As a
                // result, during long frames effects tick at most once per frame.
                this._effectDelay = 0.05;
                foreach (var text in this._screenText)  
                    text.DoEffects();
            }
            
            foreach (var text in this._screenText)
            {
                if (text.Moving)
                {
                    // The text keeps moving while the remaining offset held in Direction is at
                    // least one unit long. Below that it snaps to Destination and stops.
                    if (text.Direction.Length() >= 1)
                    {
                        // The step is scaled by the frame's elapsed seconds, so the distance
                        // covered does not depend on frame rate.
                        text.Position += text.Direction * text.MovementSpeed *
                                         (float)gameTime.ElapsedGameTime.TotalSeconds;
                        text.Direction = text.Destination - text.Position;
                        text.Direction.Normalize();
                    }
                    else
                    {
                        text.Position = text.Destination;
                        text.Moving = false;
                    }
                }
                else
                {
                    // Mouse-over is tested only while the text is still. The hit box is the
                    // measured string size centred on Position, whatever Centered is, and ignores
                    // Scale. For example, a 100×20 string at (400, 300) is hit for x from 350 to
                    // 450 and y from 290 to 310.
                    text.MouseOver = false;
                    var size = text.Font.MeasureString(text.Text);
                    if (InputHelper.MouseX() >= text.Position.X - size.X / 2 &&
                        InputHelper.MouseX() <= text.Position.X + size.X / 2 &&
                        InputHelper.MouseY() >= text.Position.Y - size.Y / 2 &&
                        InputHelper.MouseY() <= text.Position.Y + size.Y / 2)
                        text.MouseOver = true;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            this._spriteBatch.Begin(SpriteSortMode.Deferred,
                                    BlendState.AlphaBlend,
                                    SamplerState.LinearClamp,
                                    DepthStencilState.None,
                                    Engine.UiRasterizer,
                                    transformMatrix: Engine.UiTransform);
            foreach (var text in this._screenText)
                if (text.Visible)
                {
                    // The same origin rule as InGameMenu: centred texts draw around their
                    // Position.
                    var origin = text.Centered ? text.Font.MeasureString(text.Text) / 2 : Vector2.Zero;
                    this._spriteBatch.DrawString(text.Font,
                                                 text.Text,
                                                 text.Position,
                                                 text.Color *
                                                 text.Alpha,
                                                 0,
                                                 origin,
                                                 text.Scale,
                                                 SpriteEffects.None,
                                                 0);
                }

            this._spriteBatch.End();
        }
    }
}
