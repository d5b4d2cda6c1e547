/*
 * Lists saved best puzzle times as a flick menu. Each time the screen is selected, it clears its
 * photo list and scans the saved "*.times.xml" files. A file adds a thumbnail photo only if it has
 * a photo attribute and at least one time that parses. Each photo's six description strings hold
 * its best times for three grid sizes, first without help and then with help. DrawText lays these
 * out in two right-aligned columns under their headers, and the one icon returns to the main menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FairyEngine;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework.Input;
using System;
using System.Xml.Serialization;
using System.Xml.Linq;
using System.IO;

namespace JigsawGuru
{
	public class TimeScreen : FlickMenu, IGameScreen
	{
		const Photo.Format iconFormat = Photo.Format.Stretch;
		/// <summary>
		/// Only slot 0 holds a photo, the back button that ClickIcon handles; the other slots are
		/// null.
		/// </summary>
		List<Photo> icons = new List<Photo>() {
			new Photo("textures/mainmenu", null, iconFormat),
			null, 
			null,
		 	null, 
			null,
			null, 
			null,
			null, };
		
		#region Photo / icon variables
		List<Photo> photos = new List<Photo>();
		#endregion
		
		/// <summary>
		/// A scratch list shared by every file that LoadTimes reads, so it is cleared for each
		/// file.
		/// </summary>
		List<BestTime> bestTimes = new List<BestTime>(10);
		
		public TimeScreen() : base("Best Times") { }
		
		#region Menu/screen/icon overrides
		
		public override string Name { get { return "TimeScreen"; } }
		
		protected override List<Photo> InitializePhotos() {
			return photos;
		}
		
		void ResetPhotos()
		{
			photos.Clear();
			// Errors from listing or loading files are swallowed, so a bad file only drops its own
			// entry.
			try
			{
				string[] files = Serializer.Instance.GetFiles(ApplicationHelpers.ApplicationShortName, "*.times.xml");
				foreach (string file in files)
				{
				    try
					{
						Serializer.Instance.Load(ApplicationHelpers.ApplicationShortName, file, LoadTimes);
				    }
					catch { }
				}
			}
			catch { }
		}
		
		void LoadTimes(Stream stream)
		{
			XDocument doc = XDocument.Load(stream);
			XElement puzzle = doc.Elements("puzzle").FirstOrDefault();
			if (puzzle != null) {
				XAttribute photoFile = puzzle.Attribute("photo");
				string photoName = photoFile == null ? null : photoFile.Value;
								
				// check puzzle exists and has times
				if (photoName != null && puzzle.HasElements)
				{
					bestTimes.Clear();
					
					foreach (XElement timeElem in puzzle.Elements()) {
						BestTime time= BestTime.Load(timeElem);
						if (time != null) bestTimes.Add(time);				
					}
				
					if (bestTimes.Count > 0) {	
						// Entries 0 to 2 are the no-help times for 4x3, 8x6 and 12x9, and entries
						// 3 to 5 are the same sizes with help. DrawText pairs entry i with entry
						// i+3 on one row, and an entry is null when no time matches.
						string[] desc = {
							TimeDescription(bestTimes, 4, 3, false),
							TimeDescription(bestTimes, 8, 6, false),
							TimeDescription(bestTimes, 12, 9, false),
							TimeDescription(bestTimes, 4, 3, true),
							TimeDescription(bestTimes, 8, 6, true),
							TimeDescription(bestTimes, 12, 9, true),
						};
						
						// The thumbnail path comes from the photo path, so "photos/beach" becomes
						// "photos/thumbnails/beach".
						Photo photo = new Photo(photoName.Replace("photos/", "photos/thumbnails/"), null, desc, PhotoMenu.photoFormat);
						try {
							// Names beginning "zzz_" go through LoadCustomPhoto instead of the
							// content manager, and the photo is added only if loading does not
							// throw.
							if (!photoName.StartsWith("zzz_"))
							{
								photo.Load(contentMgr);
							}
							else
							{
								photo.LoadCustomPhoto();
							}
							photos.Add(photo);
						}
						catch {
						}
					}
				}
			}
		}
		
		string TimeDescription(List<BestTime> bestTimes, int cols, int rows, bool help)
		{
			foreach (BestTime time in bestTimes) {
				// Both orientations are checked, so a saved 3x4 entry counts as 4x3, and the first
				// match in file order wins.
				if (time.Matches(cols, rows, help) || time.Matches(rows, cols, help)) return time.Description();
			}
			return null;			
		}
		
		protected override Texture2D TextureMask {
			get { return null; }
		}
		
		
		
		#endregion
				
		#region Menu code=
		
		public override void Select (object[] args)
		{
			base.Select (args);
			
			// Reloading on every selection shows newly saved times, and the menu then returns to
			// the first item.
			ResetPhotos();
			CurrentIcon = 0;
		}
		
		protected override bool IsLocked(int index)
		{
			return false;
		}
		
		#endregion
		
		#region Icons
		protected override List<Photo> InitializeIcons() {
			return icons;
		}
		
		protected override bool IsIconVisible(int icon) {
			return true;
		}
		
		protected override bool IsIconEnabled(int icon) {
			return true;
		}
		
		protected override void ClickIcon(int icon)
		{
			switch(icon)
			{
				case 0: // back
					GameScreenManager.Instance.Select("MainMenu", null);
				break;
			};
		}
		
		#endregion
		
		protected override void DrawText(Photo photo, SpriteBatch sprite, SpriteFont titleFont, SpriteFont descFont, float textScale)
		{
			string[] lines = photo.Description;
			float lineHeight = descFont.MeasureString("A").Y * textScale;
			Vector2 pos = Vector2.Zero;
			
			// Rows start three line heights above 90% of the screen height, so the three rows end
			// at that mark.
			pos.Y = Renderer.Instance.DeviceHeight * 0.9f - 3 * lineHeight;
			
			sprite.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.Default, RasterizerState.CullNone);
			
			if (lines != null)
			for(int line = 0; line < 3; line++)
			{
				if (lines.Length <= line) break;
				
				string left;
				left = lines[line];
				
				if (left != null)
				{
					Vector2 size = descFont.MeasureString(left) * textScale;
					// The left column is right-aligned to the screen centre, and the right column
					// to 90% of the width.
					pos.X = (Renderer.Instance.DeviceWidth / 2) - size.X;
					sprite.DrawString(descFont, left, pos, TextColor, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
				}
				
				if (lines.Length > line+3)
				{
					string right = lines[line+3];
										
					if (right != null)
					{	
						Vector2 size = descFont.MeasureString(right) * textScale;
						pos.X = Renderer.Instance.DeviceWidth * 0.9f - size.X;
						sprite.DrawString(descFont, right, pos, TextColor, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
					}
					
					
					// Y only advances when a right-hand slot exists, which every row has with the
					// six-entry arrays from LoadTimes.
					pos.Y += lineHeight;
				}
			
			}
			
			string header = "No Help Used";
			Vector2 headerSize = titleFont.MeasureString(header) * textScale;
			// Both headers share this Y, one title line above the first row.
			pos.Y = Renderer.Instance.DeviceHeight * 0.9f - 3 * lineHeight - headerSize.Y;
			pos.X = (Renderer.Instance.DeviceWidth / 2) - headerSize.X;
			sprite.DrawString(titleFont, header, pos, TextColor, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
			
			
			
			header = "Some Help Used";
			headerSize = titleFont.MeasureString(header) * textScale;
			pos.X = Renderer.Instance.DeviceWidth * 0.9f - headerSize.X;
			sprite.DrawString(titleFont, header, pos, TextColor, 0, Vector2.Zero, textScale, SpriteEffects.None, 0);
			
			
			sprite.End();
		}
		
		protected override float ThumbnailPosY { get { return 0.43f; } }
		protected override float ThumbnailZoom { get { return 0.3f; } }
	}
}
