/*
 * Keeps the current and previous keyboard and mouse snapshots so callers can tell a held key or
 * button from one first pressed this frame. It also converts the mouse position from window pixels
 * into the game's logical coordinates. Update must be called once per frame before any query.
 * Calling it twice in one frame makes the old and new snapshots equal, which hides new presses.
 */
using Microsoft.Xna.Framework.Input;

namespace PlayingCardEngine
{
    public static class InputHelper
    {
        private static KeyboardState _newKeyboardState;
        private static KeyboardState _oldKeyboardState;

        private static MouseState _newMouseState;
        private static MouseState _oldMouseState;

        public static void Update()
        {
            _oldKeyboardState = _newKeyboardState;
            _newKeyboardState = Keyboard.GetState();
            _oldMouseState = _newMouseState;
            _newMouseState = Mouse.GetState();
        }

        /// <summary>
        /// Returns true only on the first frame the key is down. While the key stays held it
        /// returns false.
        /// </summary>
        public static bool IsNewPress(Keys key)
        {
            return _newKeyboardState.IsKeyDown(key) &&
                   _oldKeyboardState.IsKeyUp(key);
        }

        /// <summary>
        /// Subtracts the screen offset and then scales. For example, offset 80, scale 0.5 and a raw
        /// X of 480 give (480 − 80) × 0.5 = 200. The cast truncates toward zero.
        /// </summary>
        public static int MouseX()
        {
            return (int)((_newMouseState.X -
                          Engine.ScreenOffsetX) *
                         Engine.ScreenScaleX);
        }

        public static int MouseY()
        {
            return (int)((_newMouseState.Y -
                          Engine.ScreenOffsetY) *
                         Engine.ScreenScaleY);
        }

        public static bool IsMouseDown(MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Middle:
                    return _newMouseState.MiddleButton == ButtonState.Pressed;
                case MouseButton.Right:
                    return _newMouseState.RightButton == ButtonState.Pressed;
                // Any value other than Middle or Right, LeftButton included, reads the left
                // button.
                default:
                    return _newMouseState.LeftButton == ButtonState.Pressed;
            }
        }

        /// <summary>
        /// Unlike IsMouseDown, this is true only on the frame the button changes from released to
        /// pressed.
        /// </summary>
        public static bool IsMouseDownOnce(MouseButton button)
        {
            switch (button)
            {
                case MouseButton.Middle:
                    return _newMouseState.MiddleButton == ButtonState.Pressed &&
                           _oldMouseState.MiddleButton == ButtonState.Released;
                case MouseButton.Right:
                    return _newMouseState.RightButton == ButtonState.Pressed &&
                           _oldMouseState.RightButton == ButtonState.Released;
                default:
                    return _newMouseState.LeftButton == ButtonState.Pressed &&
                           _oldMouseState.LeftButton == ButtonState.Released;
            }
        }

        public enum MouseButton
        {
            Left = 1,
            Middle,
            Right,
            /// <summary>
            /// LeftButton is an alias with the same value as Left, so both select the left button.
            /// </summary>
            LeftButton = Left
        }
    }
}
