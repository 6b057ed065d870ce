/*
 * A single timed subtitle entry, mapped to XML through string proxy properties. XmlSerializer
 * ignores StartTime, EndTime and Text and reads and writes the Start, End and Text elements
 * instead. Times are converted with TimeSpan.ToString and TimeSpan.Parse, so "00:01:02.5" loads as
 * 62.5 seconds, and text that TimeSpan.Parse rejects throws during deserialization.
 */
using System;
using System.Xml.Serialization;


namespace Cyrotor.Unity.Video
{
    public class VideoSubtitle
    {
        #region Public properties

        [XmlIgnore()]
        public TimeSpan EndTime { get; set; }

        [XmlIgnore()]
        public TimeSpan StartTime { get; set; }

        [XmlElement("Start")]
        public string XmlSerializableStartTime
        {
            get
            {
                // This writes TimeSpan's default format, for example "00:01:02.5000000", which
                // TimeSpan.Parse reads back unchanged.
                return this.StartTime.ToString();
            }

            set
            {
                this.StartTime = TimeSpan.Parse(value);
            }
        }

        [XmlElement("End")]
        public string XmlSerializableEndTime
        {
            get
            {
                return this.EndTime.ToString();
            }

            set
            {
                this.EndTime = TimeSpan.Parse(value);
            }
        }

        /// <summary>
        /// The setter is private; XmlSerializer reads and writes this value through XmlSerializableText.
        /// </summary>
        [XmlIgnore()]
        public string Text { get; private set; }

        [XmlElement("Text")]
        public string XmlSerializableText
        {
            get
            {
                return this.Text;
            }

            set
            {
                this.Text = value;
            }
        }

        #endregion
    }
}
