using System;
using System.Security;
using System.Collections.Generic;
using System.IO;
#if WINDOWS_PHONE7
using System.Windows;
#endif
using System.Xml.Linq;
using System.Xml;


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Audio;

using EasyStorage;

namespace FairyEngine
{
  /// <summary>
  /// Manages Screen selection
  /// </summary>
  public class GameScreenManager
  {
    /// <summary>
    /// Singleton instance
    /// </summary>
    static readonly GameScreenManager instance = new GameScreenManager();

    /// <summary>
    /// Name of the file holding the saved state
    /// </summary>
    const string TombstoneFileName = "tombstone.xml";

    /// <summary>
    /// Return singleton instance
    /// </summary>
    public static GameScreenManager Instance { get { return instance; } }

    /// <summary>
    /// Game exit 
    /// </summary>
    public bool ExitRequested { get; set; }


    IGameScreen currentScreen;
    IList<IGameScreen> gameScreens = new List<IGameScreen>() ;


    /// <summary>
    /// Screen selection for the game. 
    /// </summary>
    private GameScreenManager()
    {
    }

    /// <summary>
    /// Add a screen to the managed screens
    /// </summary>
    public void Add(IGameScreen gameScreen)
    {
      if (!gameScreens.Contains(gameScreen))
      {
        gameScreens.Add(gameScreen);
      }
    }

    /// <summary>
    /// Select the active screen, with no arguments (null)
    /// </summary>
    /// <param name="name">Screen Name</param>
    public IGameScreen Select(string name)
    {
      return Select(name, null);
    }

    /// <summary>
    /// Select the active screen
    /// </summary>
    /// <param name="name">Screen Name</param>
    /// <param name="args">Optional arguments to pass to the screen</param>
    public IGameScreen Select(string name, params object[] args)
    {
      if (gameScreens == null)
        return null;
      foreach (IGameScreen gameScreen in gameScreens)
      {
        if (gameScreen.Name == name)
        {
          if (currentScreen != null)
          {
            currentScreen.Unselect();
          }
          gameScreen.Select(args);
          currentScreen = gameScreen;
          GC.Collect();
          return currentScreen;
        }
      }
      // Not found
      return null;
    }

    /// <summary>
    /// Initialize screens
    /// </summary>
    public void Initialize()
    {
      if (gameScreens != null)
      {
        foreach (IGameScreen gameScreen in gameScreens)
        {
          gameScreen.Initialize();
        }
      }
      if (ConfirmationDlg != null)
        ConfirmationDlg.Initialize();

    }

    public IConfirmationScreen ConfirmationDlg { get; set; }

    /// <summary>
    /// LoadContent will be called once per game and is 
    /// the place to load all of your content.
    /// </summary>
    public void LoadContent(ContentManager contentMgr)
    {
      if (gameScreens != null)
      {
        foreach (IGameScreen gameScreen in gameScreens)
        {
          gameScreen.LoadContent(contentMgr);
        }
      }
      if (ConfirmationDlg != null)
        ConfirmationDlg.LoadContent(contentMgr);
    }

    bool confirmationInProgress = false;
    ConfirmationCallback confirmedCallback = null;
    ConfirmationCallback cancelledCallback = null;
    object [] userParams = null;

    public void Update(float deltaTime, KeyboardState kbState, GamePadState padState, TouchCollection touchState)
    {
      if (!confirmationInProgress)
      {
        // Update the display
        currentScreen.Update(deltaTime, kbState, padState, touchState);
      }
      else
      {
        ConfirmationDlg.Update(deltaTime, kbState, padState, touchState);
        confirmationInProgress  = (ConfirmationDlg.Result == ConfirmationResult.Unknown);
        if ((ConfirmationDlg.Result == ConfirmationResult.Yes) && (confirmedCallback != null))
        {
          confirmedCallback(userParams);
        } 
        if ((ConfirmationDlg.Result == ConfirmationResult.No) && (cancelledCallback != null))
        {
          cancelledCallback(userParams);
        } 
       
      }
    }

    public void Draw()
    {
      // Draw the screen
      currentScreen.Draw();

      if (confirmationInProgress)
      {
        ConfirmationDlg.Draw();
      }
    }

    public void RequestConfirmation(string [] text1 , Photo picture, string [] text2, 
      ConfirmationCallback confirmedCallback, ConfirmationCallback cancelledCallback = null, object[] userParams = null)
    {
      if (ConfirmationDlg == null)
      {
        confirmedCallback(userParams);
        return;
      }
      this.confirmedCallback = confirmedCallback;
      this.cancelledCallback = cancelledCallback;
      this.userParams = userParams;

      ConfirmationDlg.Reset(text1, picture, text2, cancelledCallback != null);
      confirmationInProgress = true;
    }

    #region State Save and Restore

    public void SaveState()
    {
      try
      {
        Serializer.Instance.Save(ApplicationHelpers.ApplicationShortName,
                               TombstoneFileName,
                               SaveTombstoneState);
      }
      catch
      {
      }
    }

    private void SaveTombstoneState(Stream stream)
    {
      XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
      xmlWriterSettings.OmitXmlDeclaration = true;
      xmlWriterSettings.CloseOutput = true;
      xmlWriterSettings.Indent = true;

      using (StreamWriter streamWriter = new StreamWriter(stream))
      {
        XmlWriter writer = XmlWriter.Create(streamWriter, xmlWriterSettings);
        writer.WriteStartDocument();
        writer.WriteStartElement("state");
        if (gameScreens != null)
        {
          writer.WriteAttributeString("currentscreen", currentScreen.Name);
          string parentScreen = currentScreen.ParentName; 
          if (!String.IsNullOrEmpty(parentScreen))
          {
            writer.WriteAttributeString("parentscreen", parentScreen);
          }
          foreach (IGameScreen gameScreen in gameScreens)
          {
            gameScreen.SaveState(writer);
          }

        }
       

        SoundPlayer.Instance.SaveState(writer);

        writer.WriteEndElement();
        writer.WriteEndDocument();
        writer.Flush();
        writer.Close();
      }
    }

    public void LoadState()
    {
      try
      {
        Serializer.Instance.Load(ApplicationHelpers.ApplicationShortName,
                               TombstoneFileName,
                               LoadTombstoneState); 
      }
      catch
      {
        Select("MainMenu", null);
      }
    }

    private void LoadTombstoneState(Stream stream)
    {
      XDocument document = XDocument.Load(stream);      
      IEnumerator<XElement> elements = document.Elements("state").GetEnumerator();
      if (elements.MoveNext())
      {
        ReadTombstoneXml(elements.Current);
      }
    }

    private void ReadTombstoneXml(XElement xmlNode)
    {
      {
        var xmlAttribute = xmlNode.Attribute("currentscreen");
        string screenName = (xmlAttribute != null) ? xmlAttribute.Value : null;

        var xmlAttributeParent = xmlNode.Attribute("parentscreen");
        string parentScreenName = (xmlAttributeParent != null) ? xmlAttributeParent.Value : null;
        //
        // Read screens
        //
        foreach (XElement elem in xmlNode.Elements())
        {
          switch (elem.Name.ToString())
          {
            case "screen":
              ReadTombstoneScreen(elem);
              break;
            case "soundplayer":
              SoundPlayer.Instance.LoadState(elem);
              break;
          }
        }


        //
        // Select the screen we are saving
        //
        if (screenName != null)
        {
          switch (screenName)
          {
            case "PieceMenu":
              {
                IGameScreen photoMenu = Select("PhotoMenu", null);
                photoMenu.GoToNextScreen();
                break;
              }
            case "InGameMenu":
              {
                IGameScreen puzzleScreen = Select("PuzzleScreen", new object[0]);
                puzzleScreen.GoToNextScreen();
                break;
              }
            case "HelpMenu":
              {
                IGameScreen puzzleScreen = Select("PuzzleScreen", new object[0]);
                IGameScreen inGameMenu = puzzleScreen.GoToNextScreen();
                inGameMenu.GoToNextScreen();
                break;
              }
            case "SettingsScreen":
            case "ControlsScreen":
              {
                if (parentScreenName == "InGameMenu")
                {
                  IGameScreen puzzleScreen = Select("PuzzleScreen", new object[0]);
                  IGameScreen inGameMenu = puzzleScreen.GoToNextScreen();
                  inGameMenu.GoToNextScreen(screenName);
                }
                else
                {
                  Select(screenName, new object[0]);
                }
              }
              break;
            default:
              Select(screenName, new object[0]);
              break;
          }
        }
      }
    }

    private void ReadTombstoneScreen(XElement xmlNode)
    {
      var xmlAttribute = xmlNode.Attribute("name");
      string screenName = (xmlAttribute != null) ? xmlAttribute.Value : null;

      if (gameScreens != null)
      {
        foreach (var gameScreen in gameScreens)
        {
          if (gameScreen.Name == screenName)
          {
            gameScreen.LoadState(xmlNode);
            break;
          }
        }
      }

    }

    #endregion


  }
}
