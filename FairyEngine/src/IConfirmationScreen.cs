using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;

namespace FairyEngine
{
    /// <summary>
    /// Delegate called when a callback is asked after choosing yes.
    /// </summary>
    public delegate void ConfirmationCallback(object[] userParams);

    /// <summary>
    /// Possible result.
    /// </summary>
    public enum ConfirmationResult
    {
        /// <summary>
        /// No result available.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Yes choosen.
        /// </summary>
        Yes = 1,

        /// <summary>
        /// No choosen.
        /// </summary>
        No = 2,
    };

    /// <summary>
    /// Confirmation screen interface.
    /// </summary>
    public interface IConfirmationScreen
    {
        /// <summary>
        /// Confirmation result.
        /// </summary>
        ConfirmationResult Result { get; }

        /// <summary>
        /// Reset the confirmation screen.
        /// </summary>
        /// <param name="text1">Text 1 to display.</param>
        /// <param name="picture">Picture to display.</param>
        /// <param name="text2">Text 2 to display.</param>
        /// <param name="showNo">True to display the NO button.</param>
        void Reset(string[] text1, Photo picture, string[] text2, bool showNo);

        /// <summary>
        /// Initialize the confirmation screen.
        /// </summary>
        void Initialize();
        
        /// <summary>
        /// Load from content manager the confirmation screen.
        /// </summary>
        /// <param name="contentMgr">Content manager.</param>
        void LoadContent(Microsoft.Xna.Framework.Content.ContentManager contentMgr);

        /// <summary>
        /// Update confirmation screen.
        /// </summary>
        /// <param name="deltaTime">Elapsed time.</param>
        /// <param name="kbState">Keyboard state.</param>
        /// <param name="padState">Gamepad state.</param>
        /// <param name="touchState">Touch state.</param>
        void Update(float deltaTime, KeyboardState kbState, GamePadState padState, TouchCollection touchState);

        /// <summary>
        /// Draw confirmation screen.
        /// </summary>
        void Draw();
    }
}
