/*
 * Holds one best completion time for a puzzle category, keyed by rows, columns and the help flag,
 * and moves it to and from XML. Load reads the same attributes that Save writes on a besttime
 * element. Callers find the entry for a category with SameCategory or Matches, and Improved then
 * keeps the faster time along with its date.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using FairyEngine;
using Microsoft.Xna.Framework;

namespace PuzzleMaster
{
    public class BestTime
    {
        private int rows;
        private int columns;
        private TimeSpan time;
        private DateTime date;
        private bool help;
        
        public BestTime()
        { }
        public BestTime(int rows, int cols, TimeSpan time, DateTime date, bool help)
        {
            this.rows = rows;
            this.columns = cols;
            this.time = time;
            this.date = date;
            this.help = help;
        }
        /// <summary>
        /// Returns null when any of the five attributes is absent. A present but malformed value
        /// makes the matching Parse call throw instead.
        /// </summary>
        public static BestTime Load(XElement element)
        {
            var sRows = element.Attribute("rows");
            var rows = sRows != null ? sRows.Value : null;
            var sColumns = element.Attribute("columns");
            var columns = sColumns != null ? sColumns.Value : null;
            var sTime = element.Attribute("time");
            var time = sTime != null ? sTime.Value : null;
            var sDate = element.Attribute("date");
            var date = sDate != null ? sDate.Value : null;
            var sHelp = element.Attribute("help");
            var help = sHelp != null ? sHelp.Value : null;

            if (rows == null ||
                columns == null ||
                time == null ||
                date == null ||
                help == null)
            {
                return null;
            }

            else
            {
                var bestTime = new BestTime();
                bestTime.rows = int.Parse(rows);
                bestTime.columns = int.Parse(columns);
                bestTime.time = TimeSpan.Parse(time);
                bestTime.date = DateTime.Parse(date);
                bestTime.help = bool.Parse(help);
                
                return bestTime;
            }
        }
        public void Save(XmlWriter writer)
        {
            writer.WriteStartElement("besttime");
            writer.WriteAttributeString("rows", rows.ToString());
            writer.WriteAttributeString("columns", columns.ToString());
            writer.WriteAttributeString("time", time.ToString());
            writer.WriteAttributeString("date", date.ToString());
            writer.WriteAttributeString("help", help.ToString());

            writer.WriteEndElement();
        }
        /// <summary>
        /// Compares only the category, ignoring time and date, so two entries for the same grid and
        /// help setting match whatever their times are.
        /// </summary>
        public bool SameCategory(BestTime other)
        {
            return  other.rows == this.rows &&
                    other.columns == this.columns &&
                    other.help == this.help;
        }
        /// <summary>
        /// Only a strictly shorter time replaces this record, and it brings the other entry's date
        /// with it. An equal time returns false and changes nothing. Example: this holds 00:05:00
        /// and the other holds 00:04:30, so both fields update and it returns true.
        /// </summary>
        public bool Improved(BestTime other)
        {
            if (other.time < this.time)
            {
                this.time = other.time;
                this.date = other.date;
                return true;
            }

            return false;
        }
        public bool Matches(int rows, int cols, bool help)
        {
            return this.rows == rows &&
                   this.columns == cols &&
                   this.help == help;
        }
        /// <summary>
        /// Columns print before rows, and hours, minutes and seconds are padded to two digits: 6
        /// columns, 4 rows and 1:02:03 give "6x4 - 01:02:03".
        /// </summary>
        public string Description()
        {
            return string.Format("{3}x{4} - {0:00}:{1:00}:{2:00}",
                time.Hours, time.Minutes, time.Seconds,
                columns, rows);
        }
    }
}
