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

        /// <summary>
        /// Times are stored as TimeSpan text such as "00:01:02.5000000". Invalid text throws while
        /// deserializing.
        /// </summary>
        [XmlElement("Start")]
        public string XmlSerializableStartTime
        {
            get
            {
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
        /// The setter is private, which may keep XmlSerializer from filling this value.
        /// </summary>
        [XmlElement()]
        public string Text { get; private set; }

        #endregion
    }
}
