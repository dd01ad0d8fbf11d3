// Stand-in for the phone's touch screen: MonoGame's desktop build hands no input to its TouchPanel
// (EnableMouseTouchPoint has no effect there), so with EnableMouseTouchPoint set the left mouse button is the finger.
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.Input.Touch
{
    internal static class TouchPanel
    {
        private static bool wasPressed;

        public static bool EnableMouseTouchPoint { get; set; }

        /// <summary>
        /// At most one touch here; MonoGame's TouchPanel reports every finger.
        /// </summary>
        public static TouchCollection GetState()
        {
            MouseState mouse = Mouse.GetState();
            bool pressed = EnableMouseTouchPoint && mouse.LeftButton == ButtonState.Pressed;
            TouchLocationState state = pressed
                ? (wasPressed ? TouchLocationState.Moved : TouchLocationState.Pressed)
                : (wasPressed ? TouchLocationState.Released : TouchLocationState.Invalid);
            wasPressed = pressed;

            if (state == TouchLocationState.Invalid)
                return new TouchCollection(new TouchLocation[0]);
            return new TouchCollection(new[] { new TouchLocation(0, state, new Vector2(mouse.X, mouse.Y)) });
        }
    }
}
