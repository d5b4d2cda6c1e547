using Microsoft.Xna.Framework.Input.Touch;

namespace FairyEngine
{
    /// <summary>
    /// Touchpad simulator interface.
    /// </summary>
    public interface IMultitouchSimulator
    {
        /// <summary>
        /// Is there a gesture available?
        /// </summary>
        bool IsGestureAvailable { get; }

        /// <summary>
        /// Enabled gestures.
        /// </summary>
        GestureType EnabledGestures { get; set; }

        /// <summary>
        /// Return a simulated gesture.
        /// </summary>
        /// <returns>The simulated gesture.</returns>
        GestureSample ReadGesture();
    }
}
