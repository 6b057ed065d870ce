/*
 * Root of a subtitle XML document: a <Subtitles> element whose <Subtitle> children map directly to
 * the array, with no wrapper element.
 */
using System.Xml.Serialization;

using Cyrotor;


namespace Cyrotor.Unity.Video
{
    [XmlRoot("Subtitles")]
    public class VideoSubtitles
    {
        [XmlElement("Subtitle")]
        public VideoSubtitle[] Subtitles { get; set; }
    }
}
