/*
 * Lays out one slice of a pie chart. Refresh sets the sector's angle range and tint, then places
 * the title label and the icon on the ray through the slice's middle angle. Their distances from
 * the slice centre are measured once in Awake from their initial layout.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class PieSlice : Cyrotor.Unity.Framework.Behaviour
{
  public AgeTransform AgeTransform;

  public AgePrimitiveSector Sector;

  public AgePrimitiveLabel TitleLabel;

  public AgePrimitiveImage IconImage;

  private float iconYFromCenter;

  private float labelYFromCenter;

  public void Refresh(float minAngle, float maxAngle, float value, string title, Texture2D icon, Color color)
  {
    Sector.MinAngle = minAngle;
    Sector.MaxAngle = maxAngle;
    Sector.TintColor = color;
    float midAngle = (Sector.MinAngle + Sector.MaxAngle) / 2f;
    // The angle is negated and both sine and cosine results are negated. At 0 degrees the offset
    // is (0, -d); at a 90-degree mid angle it is (d, 0), since -d·sin(-π/2) = d and cos(-π/2) = 0.
    float radian = -Mathf.Deg2Rad * midAngle;
    TitleLabel.Text = title;
    float textPosX = -(labelYFromCenter * Mathf.Sin(radian));
    float textPosY = -(labelYFromCenter * Mathf.Cos(radian));
    TitleLabel.AgeTransform.CenterX = textPosX + this.AgeTransform.CenterX;
    TitleLabel.AgeTransform.CenterY = textPosY + this.AgeTransform.CenterY;
    IconImage.Image = icon;
    float iconPosX = -(iconYFromCenter * Mathf.Sin(radian));
    float iconPosY = -(iconYFromCenter * Mathf.Cos(radian));
    IconImage.AgeTransform.CenterX = iconPosX + this.AgeTransform.CenterX;
    IconImage.AgeTransform.CenterY = iconPosY + this.AgeTransform.CenterY;
  }

  protected override void Awake()
  {
    base.Awake();
    // The distances are this centre Y minus each child's centre Y, so the children's starting
    // placement decides how far out Refresh puts them. Until Awake runs, both fields are 0.
    iconYFromCenter =
      this.AgeTransform.CenterY -
      IconImage.GetComponent<AgeTransform>().CenterY;
    labelYFromCenter =
      this.AgeTransform.CenterY -
      TitleLabel.GetComponent<AgeTransform>().CenterY;
  }
}
