using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using FairyEngine;

namespace PuzzleMaster
{
	/// <summary>
	/// This class scrolls the potential photos to use as a puzzle
	/// from which the user picks one and also lets the user pick
	/// the number of pieces they would like to use to make the
	/// puzzle from.
	/// </summary>
	public class PieceMenu : FlickMenu, IGameScreen
	{
		// Menu icons.  All of the icons come from the content project.
		List<Photo> icons = new List<Photo>( new Photo[] {
			new Photo("textures/picture", null, Photo.Format.xnb),
			null,
			null,
			null,
			null,
			null,
			null,
			new Photo("textures/play", null, Photo.Format.xnb),
		});
		
		/// <summary>
		/// The icon list has 8 slots, and null entries leave a slot empty; indices 0 and 7 are the
		/// ones handled in ClickIcon.
		/// </summary>
		public PieceMenu()
			: base("Select Number of Pieces")
		{
		}

		/// <summary>
		/// Name by which this menu can be referenced for selection.
		/// </summary>		
		public override string Name
		{
			get { return "PieceMenu"; }
		}
		
		/// <summary>
		/// The following parameters are expected:
		///   args[0] - the name of the image file representing the puzzle
		/// </summary>
		/// <param name="args"></param>
		public override void Select(object[] args)
		{
			base.Select(args);
			
			// Only a call with arguments reloads the picture. Without them the previous picture
			// and layout list are kept.
			if(args.Length > 0)
			{
				pictureFile = args[0] as string;
				// The texture is loaded before InitializePhotos because the layout choice depends
				// on its aspect ratio.
				textureMask = Renderer.Instance.LoadTexture(contentMgr, pictureFile);
				photos = InitializePhotos();
				foreach(Photo photo in photos)
					photo.Load(contentMgr);
			}
		}

		List<Photo> photos = new List<Photo>(5);
		string pictureFile;
		Texture2D textureMask;

		/// <summary>
		/// Construct the scrolling list of photos from which the user can pick.
		/// </summary>
		/// <returns>List of photos to which instances have been assigned</returns>
		protected override List<Photo> InitializePhotos()
		{
			photos.Clear();
			
			Photo.Format format = Photo.Format.xnb;
			
			// Landscape or square pictures, or no picture at all, get column-first layouts;
			// portrait pictures get the transposed ones.
			if(textureMask == null || textureMask.Width >= textureMask.Height)
			{
				// Layout names read columns x rows, for example "4x3" gives 12 pieces and "12x9"
				// gives 108.
				photos.Add(new Photo("textures/4x3small", "4x3", format));
				photos.Add(new Photo("textures/8x6small", "8x6", format));
				photos.Add(new Photo("textures/12x9small", "12x9", format));
			}
			else
			{
				photos.Add(new Photo("textures/3x4small", "3x4", format));
				photos.Add(new Photo("textures/6x8small", "6x8", format));
				photos.Add(new Photo("textures/9x12small", "9x12", format));
			}
			return photos;
		}

		/// <summary>
		/// Used to display the selected photo in the scrolling list.
		/// </summary>
		protected override Texture2D TextureMask
		{
			get { return textureMask; }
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
		/// <returns>list of icons on which to touch</returns>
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
			return true;
		}
		
		/// <summary>
		/// Once an icon has been determined to be enabled and visible and touched
		/// then this method is asked to process the event.  Which icon is being
		/// clicked is simply an index passed in as a parameter.
		/// The following screen will be expected:
		///   args[0] - the name of the image file representing the puzzle
		///   args[1] - the index of the selected piece layout
		/// </summary>
		/// <param name="icon">zero-based icon index</param>
		protected override void ClickIcon(int icon)
		{
			switch(icon)
			{
				case 0:
					GameScreenManager.Instance.Select("PhotoMenu", null);
					break;
				// CurrentPhoto is an index into the three layouts, so the puzzle screen receives
				// the index of a layout, not a file.
				case 7:
					GameScreenManager.Instance.Select("PuzzleScreen", new object[] {pictureFile, CurrentPhoto});
					break;
			}
		}
	}
}
