/*
 * Draws a vertical column of clickable buttons with centred captions and tracks which one the
 * mouse is over. CreateMenu lays the items out, and CreateItem loads each item's three button
 * textures and builds its caption; EnableItem and Text later change items by their 1-based index.
 * Each Update reads the mouse from InputHelper, stores the hovered item in ItemSelected, and sets
 * every item's Status and text colour. Draw then picks each button's texture from its Status.
 * InputHelper.Update has to run before this component's Update so the mouse state is current, and
 * LoadContent must run before Draw creates anything on screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;

namespace PlayingCardEngine
{
    public class InGameMenu : DrawableGameComponent
    {
        private ContentManager contentManager;
        private SpriteBatch spriteBatch;

        /// <summary>
        /// Items are kept in creation order. Lookups match on the item's Index, not its list
        /// position, so items that share an index are all changed together.
        /// </summary>
        private readonly List<InGameMenuItem> menuItem;

        /// <summary>
        /// These values are stored in InGameMenuItem.Status. Draw shows the normal texture for
        /// BUTTON_NORMAL and for any value it does not list.
        /// </summary>
        private const int BUTTON_NORMAL = 0;
        private const int BUTTON_MOUSEOVER = 1;
        private const int BUTTON_DOWN = 2;

        public InGameMenu(Game game, ContentManager content)
            :
            base(game)
        {
            this.contentManager = content;
            this.menuItem = new List<InGameMenuItem>();
        }

        private int ItemCount { get; set; }

        /// <summary>
        /// Holds the index of the hovered item after each Update. It is 0 when the mouse is over no
        /// item, and -1 between CreateMenu and the next Update.
        /// </summary>
        public int ItemSelected { get; set; }

        public void CreateMenu(int screenX,
                               int screenY,
                               params string[] menuText)
        {
            // ItemCount only records how many captions were passed in. Items from an earlier call
            // stay in the list, so a second call adds to the menu.
            this.ItemCount = menuText.Length;
            this.ItemSelected = -1;
            // Items get indices 1, 2, 3 and so on, which leaves 0 free to mean "no item". Each row
            // sits 45 units below the last; for example, screenY 100 gives rows at 100, 145 and
            // 190.
            for (var index = 0; index < this.ItemCount; index++)
                this.CreateItem(index + 1,
                                menuText[index],
                                screenX,
                                screenY + 45 * index);
        }

        public void CreateItem(int menuIndex,
                               string menuText,
                               int screenX,
                               int screenY)
        {
            var item = new InGameMenuItem
            {
                Index = menuIndex,
                ButtonNormal = contentManager.Load<Texture2D>("Menu/ButtonNormal"),
                ButtonMouseOver = contentManager.Load<Texture2D>("Menu/ButtonMouseOver"),
                ButtonDown = contentManager.Load<Texture2D>("Menu/ButtonDown"),
                Position = new Vector2(screenX, screenY)
            };
            var font = contentManager.Load<SpriteFont>("Fonts/Medium");
            // The AntiqueWhite colour lasts only until the first Update, which recolours every
            // caption blue or black.
            item.MenuText = new ScreenText
            {
                Text = menuText,
                Font = font,
                Color = Color.AntiqueWhite,
                Alpha = 1,
                Scale = 1,
                Centered = true
            };
            // The caption centre is the middle of the normal texture, nudged 3 units left and 1
            // down. For example, a 200×40 texture at (100, 300) gives a centre of (197, 321).
            var centerX = screenX + item.ButtonNormal.Width / 2 - 3;
            var centerY = screenY + item.ButtonNormal.Height / 2 + 1;
            this.menuItem.Add(item);
            // EnableItem finds the item by Index, so it must come after the Add. It makes a new
            // item enabled and fully opaque.
            this.EnableItem(menuIndex, true);
            // The centre goes through Engine's conversion and then PositionText, which multiplies
            // by the screen scale.
            item.MenuText.PositionText(Engine.LogicalToPositionTextX(centerX),
                                       Engine.LogicalToPositionTextY(centerY));
        }

        public void EnableItem(int menuIndex,
                               bool bEnabled)
        {
            foreach (var item in this.menuItem.Where(item => item.Index == menuIndex))
            {
                item.Enabled = bEnabled;
                // Disabled items are drawn at 20% opacity. Draw reapplies the same rule from
                // Enabled on every frame.
                item.MenuText.Alpha = bEnabled ? 1f : 0.2f;
            }
        }

        public void Text(int menuIndex,
                         string text)
        {
            foreach (var item in this.menuItem.Where(item => item.Index == menuIndex))
                item.MenuText.Text = text;
        }

        public bool ItemEnabled(int menuIndex)
        {
            // Returns false when no item has this index.
            return this.menuItem.Where(item => item.Index == menuIndex).Any(item => item.Enabled);
        }

        /// <summary>
        /// Returns the Index of the enabled item whose normal-texture rectangle contains the mouse,
        /// edges included, or 0 if there is none. Disabled items never match. Where items overlap,
        /// the last one in the list wins because the loop keeps going after a match.
        /// </summary>
        public int MenuItemAtMouseCoordinates()
        {
            var result = 0;
            foreach (var item in this.menuItem)
                if (!(InputHelper.MouseX() < item.Position.X) &&
                    !(InputHelper.MouseX() > item.Position.X +
                      item.ButtonNormal.Width) &&
                    item.Enabled &&
                    InputHelper.MouseY() >= item.Position.Y &&
                    InputHelper.MouseY() <= item.Position.Y + item.ButtonNormal.Height)
                    result = item.Index;
            return result;
        }

        protected override void LoadContent()
        {
            this.spriteBatch = new SpriteBatch(this.GraphicsDevice);
        }

        public override void Update(GameTime gameTime)
        {
            this.ItemSelected = this.MenuItemAtMouseCoordinates();
            foreach (var item in this.menuItem)
            {
                // The hovered caption turns black and all the others turn blue.
                item.MenuText.Color = item.Index == this.ItemSelected ? Color.Black : Color.Blue;
                // The hovered item shows the pressed texture while the left button is held and the
                // mouse-over texture otherwise. Every other item goes back to normal.
                if (item.Index == this.ItemSelected)
                    item.Status = InputHelper.IsMouseDown(InputHelper.MouseButton.Left) ? BUTTON_DOWN : BUTTON_MOUSEOVER;
                else
                    item.Status = BUTTON_NORMAL;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            this.spriteBatch.Begin(SpriteSortMode.Deferred,
                                   BlendState.AlphaBlend,
                                   SamplerState.LinearClamp,
                                   DepthStencilState.None,
                                   Engine.UiRasterizer,
                                   transformMatrix: Engine.UiTransform);
            Vector2 origin;
            Rectangle destinationRectangle;
            foreach (var item in this.menuItem)
            {
                // For centred captions the origin is half the measured string size, so Position
                // marks the middle of the text.
                origin = item.MenuText.Centered
                         ? item.MenuText.Font.MeasureString(item.MenuText.Text) / 2
                         : Vector2.Zero;
                // Alpha is recomputed from Enabled on every draw, so the alpha set by EnableItem
                // and this line always agree.
                item.MenuText.Alpha = item.Enabled ? 1 : 0.2f;
                switch (item.Status)
                {
                    default:
                        // Every state's texture is stretched to the normal texture's size.
                        destinationRectangle = new Rectangle((int)item.Position.X,
                                                             (int)item.Position.Y,
                                                             item.ButtonNormal.Width,
                                                             item.ButtonNormal.Height);
                        this.spriteBatch.Draw(item.ButtonNormal,
                                              destinationRectangle,
                                              Color.White *
                                              item.MenuText.Alpha);
                        break;
                    case BUTTON_MOUSEOVER:
                        destinationRectangle = new Rectangle((int)item.Position.X,
                                                             (int)item.Position.Y,
                                                             item.ButtonNormal.Width,
                                                             item.ButtonNormal.Height);
                        this.spriteBatch.Draw(item.ButtonMouseOver,
                                              destinationRectangle,
                                              Color.White *
                                              item.MenuText.Alpha);
                        break;
                    case BUTTON_DOWN:
                        destinationRectangle = new Rectangle((int)item.Position.X,
                                                             (int)item.Position.Y,
                                                             item.ButtonNormal.Width,
                                                             item.ButtonNormal.Height);
                        this.spriteBatch.Draw(item.ButtonDown,
                                              destinationRectangle,
                                              Color.White *
                                              item.MenuText.Alpha);
                        break;
                }

                // The caption is drawn after its button so it sits on top, tinted with the same
                // alpha.
                this.spriteBatch.DrawString(item.MenuText.Font,
                                            item.MenuText.Text,
                                            item.MenuText.Position,
                                            item.MenuText.Color *
                                            item.MenuText.Alpha,
                                            0,
                                            origin,
                                            item.MenuText.Scale,
                                            SpriteEffects.None,
                                            0);
            }

            this.spriteBatch.End();
        }
    }
}
