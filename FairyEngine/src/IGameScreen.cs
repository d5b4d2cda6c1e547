using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;


namespace FairyEngine
{
    /// <summary>
    /// Interface to implement for game screen.
    /// </summary>
    public interface IGameScreen
    {
        /// <summary>
        /// Name of the game screen.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Parent of the screen.
        /// </summary>
        string ParentName { get; }
        
        /// <summary>
        /// The game screen becomes active (visible).
        /// </summary>
        /// <param name="args">Screen arguments.</param>
        void Select(object[] args);
        
        /// <summary>
        /// The game screen becomes inactive (hidden).
        /// </summary>
        void Unselect();

        /// <summary>
        /// Initialize the game screen.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Load from content manager the game screen.
        /// </summary>
        /// <param name="contentMgr">Content manager.</param>
        void LoadContent(ContentManager contentMgr);

        /// <summary>
        /// Update game screen.
        /// </summary>
        /// <param name="deltaTime">Elapsed time.</param>
        /// <param name="kbState">Keyboard state.</param>
        /// <param name="padState">Gamepad state.</param>
        /// <param name="touchState">Touch state.</param>
        void Update(float deltaTime, KeyboardState kbState, GamePadState padState, TouchCollection touchState);

        /// <summary>
        /// Draw game screen.
        /// </summary>
        void Draw();


        /// <summary>
        /// Serialize the current state.
        /// </summary>
        /// <param name="writer">Data container.</param>
        void SaveState(XmlWriter writer);

        /// <summary>
        /// Serialize from the current state.
        /// </summary>
        /// <param name="xmlNode">Data container.</param>
        void LoadState(XElement xmlNode);


        /// <summary>
        /// Get the next screen.
        /// </summary>
        /// <returns>Next screen.</returns>
        IGameScreen GoToNextScreen();

        /// <summary>
        /// Get the screen to go to instead of the given one.
        /// </summary>
        /// <param name="nextScreen">The initial screen name.</param>
        /// <returns>The new screen.</returns>
        IGameScreen GoToNextScreen(string nextScreen);
    }
}
