/*
 * Stores the fastest completion time, and when it was set, for one puzzle category: a row count, a
 * column count and whether help was used. It reads and writes this as a "besttime" XML element
 * with matching attribute names. SameCategory and Matches compare only the category. Improved
 * keeps a new time only when it is faster.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Xml.Linq;

namespace JigsawGuru
{
	public class BestTime
	{
		int rows;
		int columns;
		TimeSpan time;
		DateTime date;
		bool help;

		public BestTime ()
		{
		}

		public BestTime (int rows, int cols, TimeSpan time, DateTime date, bool help)
		{
			this.rows = rows;
			this.columns = cols;
			this.time = time;
			this.date = date;
			this.help = help;
		}

		public static BestTime Load (XElement element)
		{
			XAttribute a = element.Attribute ("rows");
			string sRows = a != null ? a.Value : null;
			a = element.Attribute ("columns");
			string sColumns = a != null ? a.Value : null;
			a = element.Attribute ("time");
			string sTime = a != null ? a.Value : null;
			a = element.Attribute ("date");
			string sDate = a != null ? a.Value : null;
			a = element.Attribute ("help");
			string sHelp = a != null ? a.Value : null;
			// Any missing attribute gives null instead of a half-filled record. A value that is
			// present but malformed throws from its Parse call.
			if (sRows == null || sColumns == null || sTime == null || sDate == null || sHelp == null)
				return null;
			return new BestTime () {
				rows = int.Parse (sRows),
				columns = int.Parse (sColumns),
				time = TimeSpan.Parse (sTime),
				date = DateTime.Parse (sDate, CultureInfo.InvariantCulture),
				help = bool.Parse (sHelp)
			};
		}

		public void Save (XmlWriter writer)
		{
			writer.WriteStartElement ("besttime");
			writer.WriteAttributeString ("rows", this.rows.ToString ());
			writer.WriteAttributeString ("columns", this.columns.ToString ());
			writer.WriteAttributeString ("time", this.time.ToString ());
			// The date is written with the invariant culture, which is the same culture Load uses
			// to parse it, so it reads back whatever the device locale is.
			writer.WriteAttributeString ("date", this.date.ToString (CultureInfo.InvariantCulture));
			writer.WriteAttributeString ("help", this.help.ToString ());
			writer.WriteEndElement ();
		}

		public bool SameCategory (BestTime other)
		{
			return this.rows == other.rows && this.columns == other.columns && this.help == other.help;
		}

		/// <summary>
		/// Only a strictly shorter time replaces the record: 00:04:30 replaces 00:05:00, but an
		/// equal time leaves the time and date unchanged and returns false.
		/// </summary>
		public bool Improved (BestTime other)
		{
			if (other.time >= this.time)
				return false;
			this.time = other.time;
			this.date = other.date;
			return true;
		}

		public bool Matches (int rows, int cols, bool help)
		{
			return this.rows == rows && this.columns == cols && this.help == help;
		}

		public string Description ()
		{
			// Columns come first: 6 columns, 4 rows and 1h 2m 5s give "6x4 - 01:02:05". Only the
			// Hours component is used, so whole days are not shown.
			return string.Format ("{3}x{4} - {0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds, columns, rows); 
		}
	}
}
