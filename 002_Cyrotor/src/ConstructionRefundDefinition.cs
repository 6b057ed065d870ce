/*
 * Data-table entry read from XML attributes that gives a refund percentage and a source, with
 * player and unlock counts that default to -1.
 */
using System.ComponentModel;
using System.Xml.Serialization;

public class ConstructionRefundDefinition : DatatableElement
{
  public ConstructionRefundDefinition()
  {
    this.PlayerCount = -1;
    this.UnlockCount = -1;
  }

  [XmlAttribute("Percentage")]
  public virtual float Percentage { get; set; }

  [XmlAttribute("Source")]
  public string Source { get; set; }

  [DefaultValue(-1)]
  [XmlAttribute("PlayerCount")]
  public int PlayerCount { get; set; }

  [DefaultValue(-1)]
  [XmlAttribute("UnlockCount")]
  public int UnlockCount { get; set; }
}
