using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FairyEngine;
using EasyStorage;

namespace PuzzleMaster
{
	/// <summary>
	/// Derived FlickMenu that reads the saved game information directory
	/// and displays the saved game files as thumbnails to be selected.
	/// The user can optionally delete a saved game from the menu.
	/// </summary>
	public class LoadMenu : FlickMenu, IGameScreen
	{
		// Menu icons.  All of the icons come from the content project.
		List<Photo> icons = new List<Photo>( new Photo[] {
			new Photo("textures/mainmenu", null, Photo.Format.xnb),
			new Photo("textures/delete", null, Photo.Format.xnb),
			null,
			null,
			null,
			null,
			null,
			new Photo("textures/play", null, Photo.Format.xnb),
		});

		/// <summary>
		/// Rebuilt from storage on every Select, so its indices match CurrentPhoto only until the
		/// next reset.
		/// </summary>
		List<Photo> photos;
		readonly string[] deleteText;
		object[] deleteParams;

		/// <summary>
		/// Construct the menu and initialize a few attributes.
		/// </summary>
		public LoadMenu()
			: base("Select Game to Load")
		{
			photos = new List<Photo>();
			// A single reused array; slot 0 carries the photo index to the confirmation callback.
			deleteParams = new object[1];
			deleteText = new string[] { "Are you sure", "you want to delete", "this saved game?" };
		}
		
		/// <summary>
		/// Name by which this menu can be referenced for selection.
		/// </summary>		
		public override string Name
		{
			get { return "LoadMenu"; }
		}
		
		/// <summary>
		/// Return whatever photos have been initialized for scrolling
		/// in this menu.  Initialization happens every time the menu
		/// is displayed.
		/// </summary>
		/// <returns></returns>
		protected override List<Photo> InitializePhotos()
		{
			return photos;
		}
		
		void ResetPhotos()
		{
			photos.Clear();
			
			// Only the ".info.xml" summaries are read here; the full game and screenshot share the
			// same id.
			string[] files = Serializer.Instance.GetFiles("JigsawGuru", "*.info.xml");
			foreach(string path in files)
			{
				try
				{
					// A file that fails to load is skipped, so one bad save does not empty the
					// whole menu.
					Serializer.Instance.Load("JigsawGuru", path, LoadInfo);
				}
				catch
				{
				}
			}
		}

		void LoadInfo(Stream stream)
		{
			XDocument doc = XDocument.Load(stream);
			
			// Only the first "puzzle" element is used; a document without one adds no entry.
			IEnumerator<XElement> iterPuzzle = doc.Elements("puzzle").GetEnumerator();
			if(iterPuzzle.MoveNext())
			{
				XElement xmlPuzzle = iterPuzzle.Current;
				
				SavedGameInfo info = new SavedGameInfo();
				info.LoadInfo(xmlPuzzle);

				Photo photo = info.CreatePhoto();
				if(photo != null)
				{
					// Screenshot name is the photo name without its "photos/" prefix plus ".shot",
					// and ".jpg" is appended when checking storage.
					string path = info.PhotoName.Replace("photos/", "") + ".shot";
					if(Serializer.Instance.FileExists("JigsawGuru", path + ".jpg"))
					{
						try
						{
							photo.LoadScreenshot(path, Photo.Format.jpeg);
						}
						catch
						{
							// If the screenshot cannot be read, the photo's own image is loaded
							// instead.
							photo.Load(contentMgr);
						}
					}
					else
					{
						photo.Load(contentMgr);
					}
					photos.Add(photo);
				}
			}
		}

		/// <summary>
		/// Used to display the selected photo in the scrolling list.
		/// </summary>
		protected override Texture2D TextureMask
		{
			get { return null; }
		}
		
		/// <summary>
		/// Handle the selection switch when it is activated.  This gets the
		/// list of available saved games and reconstructs the menu list.
		/// </summary>
		/// <param name="args">arguments passed to this screen (unused)</param>
		public override void Select(object[] args)
		{
			base.Select(args);
			ResetPhotos();
			// Defaults the selection to Play (icon 7).
			CurrentIcon = 7;
		}
		
		/// <summary>
		/// This tests to see if the indexed photo is locked or not.  With
		/// the current design, all photos are allowed to be selected.
		/// Different games might restrict access to particular photos
		/// whose availability must be "purchased" or otherwise unlocked.
		/// </summary>
		/// <param name="index">index of photo to test</param>
		/// <returns>true if photo can be selected, false otherwise</returns>
		protected override bool IsLocked(int index)
		{
			return false;
		}

		/// <summary>
		/// Initialize the list of icons from which the user can select by
		/// touching.  The list is static and need not be updated.
		/// </summary>
		/// <returns>list of icons from which to select</returns>
		protected override List<Photo> InitializeIcons()
		{
			return icons;
		}

		/// <summary>
		/// Test whether the icon is visible - i.e. can it be selected.
		/// </summary>
		/// <param name="icon">index into the list of icons for selection</param>
		/// <returns>true if the icon is visible, false otherwise</returns>
		protected override bool IsIconVisible(int icon)
		{
			return true;
		}

		/// <summary>
		/// Test whether the icon is enabled - i.e. can it be selected.
		/// </summary>
		/// <param name="icon">index into the list of icons for selection</param>
		/// <returns>true if the icon is enabled, false otherwise</returns>
		protected override bool IsIconEnabled(int icon)
		{
			switch(icon)
			{
				case 1:
				case 7:
					// Delete and Play need at least one saved game, because ClickIcon indexes
					// photos by CurrentPhoto.
					return photos != null && photos.Count > 0;
			}
			return true;
		}
		
		/// <summary>
		/// Once an icon has been determined to be enabled and visible and touched
		/// then this method is asked to process the event.  Which icon is being
		/// clicked is simply an index passed in as a parameter.
		/// </summary>
		/// <param name="icon">zero-based icon index</param>
		protected override void ClickIcon(int icon)
		{
			switch(icon)
			{
				case 0:
					GameScreenManager.Instance.Select("MainMenu", null);
					break;
				case 1:
					// The photo index is captured now, because the confirmation runs later.
					deleteParams[0] = CurrentPhoto;
					GameScreenManager.Instance.RequestConfirmation(deleteText, null, null, DeleteConfirmed, DeleteCancelled, deleteParams);
					break;
				case 7:
					GameScreenManager.Instance.Select("PuzzleScreen", new object[] {photos[CurrentPhoto].Filename});
					break;
			}
		}
		
		void DeleteConfirmed(object[] userParams)
		{
			// The callback relies on the list being unchanged since the delete was requested.
			int photo = (int)userParams[0];
			string id = System.IO.Path.GetFileNameWithoutExtension(photos[photo].Filename);
			// Removes the game file, its summary and its screenshot, which all share one id.
			Serializer.Instance.Delete("JigsawGuru", id + ".xml");
			Serializer.Instance.Delete("JigsawGuru", id + ".info.xml");
			Serializer.Instance.Delete("JigsawGuru", id + ".shot.jpg");

			// The list is rebuilt after the files are removed, so the deleted game disappears and
			// the indices shift.
			ResetPhotos();
			CurrentPhoto = 0;
			// With no saved games left, focus moves to the main-menu icon, because Delete and Play
			// are now disabled.
			if(!IsIconEnabled(1))
				CurrentIcon = 0;
		}
		
		void DeleteCancelled(object[] userParams)
		{
		}
	}	
}
