using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.GamerServices;
using FairyEngine;
using EasyStorage;
using System.Xml.Linq;

namespace JigsawGuru
{
	/// <summary>
	/// Given a stream, it extracts the information retains it.  When asked about the information,
	/// it will return EVERYTHING as a string.
	/// </summary>
	public class SavedGameInfo
	{
		//-- NOTE NOTE NOTE ----------------------------------------------------------------
		//-- These are ALL strings even if they are really numbers.                        -
		//----------------------------------------------------------------------------------
		private string photoName;	// aka jigsawKey.
		private string rows;
		private string cols;
		private string time;
		private string date;

		/// <summary>
		/// Gets the name, which is the same as the jigsaw key.
		/// </summary>
		/// <value>The name.</value>
		public string PhotoName { get {return photoName;} }
		 

		/// <summary>
		/// Parsed the element for the needed values.
		/// </summary>
		/// <param name="element">Element.</param>
		public void LoadInfo(XElement element) 
		{
			 // A missing attribute leaves the field null, and CreatePhoto then returns null.
			 XAttribute att = element.Attribute ("photo");
			 photoName = (att == null) ? null : att.Value;

			 att = element.Attribute ("rows");
			 rows = (att == null) ? null : att.Value;

			 att = element.Attribute("columns");
			 cols = (att == null) ? null : att.Value;

			// TimeSpan.Parse throws on a malformed value, so a bad time makes the whole load fail.
			att = element.Attribute("time");
			time = null;

			if (att != null)
			{
				TimeSpan ts = TimeSpan.Parse(att.Value);
				// Whole days count as hours: "1.02:03:04" shows as "26:03:04".
				time = string.Format("{0:00}:{1:00}:{2:00}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
			}

			att = element.Attribute("date");
			// Unlike the other fields, a missing date becomes an empty string rather than null.
			date = (att == null) ? "" : att.Value;
		}
		
		/// <summary>
		/// Creates the photo.  If there are some problems, like the photo doens't exist?, then it simply 
		/// returns a null.
		/// </summary>
		/// <returns>The photo.</returns>
		public Photo CreatePhoto()
		{
			Photo   photo = null;

			// Time and date are optional, so the parts array may hold a null time.
			if (photoName != null && rows != null && cols != null)
			{
				const string subFolder = "photos/";
				var parts = new [] {time, date};

				// The full photo path becomes the thumbnail path, so "photos/cat" becomes
				// "photos/thumbnails/cat". The size is columns first: 8 columns and 6 rows give
				// "8x6".
				photo = new Photo(photoName.Replace(subFolder, "photos/thumbnails/"), 
				                  string.Format("{0}x{1}", cols, rows), 
				                  parts,
				                  Photo.Format.Thumbnail);
			}

			return photo;
			}


		/// <summary>
		/// Loads a specified stream.
		/// </summary>
		/// <param name="stream">Stream.</param>
		public static SavedGameInfo Load(Stream stream)
		{
			SavedGameInfo info = null;
			XDocument doc = XDocument.Load(stream);
			
			// Only a root element named "puzzle" is read. Any other root returns null, and
			// malformed XML throws from XDocument.Load.
			foreach (XElement element in doc.Elements("puzzle"))
			{
				info = new SavedGameInfo();
				info.LoadInfo(element);
				break;
			}
			
			return info;
		}
	}
}
