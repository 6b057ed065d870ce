/*
 * One named entry in a class gauge's breakdown, holding Points already banked and NetPoints still
 * pending. The public constructor puts the starting amount into NetPoints and leaves Points at 0,
 * and the owning gauge later moves NetPoints into Points. Only attributes are serialized. ToString
 * builds a localized display line, and CompareTo orders entries by name, then by points.
 */
using Cyrotor.Extensions;

public class HeroUnlockClassGaugeDetail : Cyrotor.Serialization.ISerializable, System.IComparable<HeroUnlockClassGaugeDetail>
{
    public Cyrotor.StaticString Name;
    public float Points;
    public float NetPoints;

    public HeroUnlockClassGaugeDetail(Cyrotor.StaticString name, float points)
    {
        this.Name = name;
        this.NetPoints = points;
    }

    protected HeroUnlockClassGaugeDetail()
    {
    }

    public override string ToString()
    {
        // The pending amount is appended in parentheses only when it is non-zero.
        if (NetPoints != 0f)
        {
            return string.Format("{0}: {1} {2} ({3})", new object[]{
                Gui.GetLocalizedTitle(this.Name), 
                this.Points.ToString(0, false, false), 
                Gui.Localize("%HeroUnlockPoints"),
                this.NetPoints.ToString(0, false, true)
            });
        }

        return string.Format("{0}: {1} {2}", new object[]{
            Gui.GetLocalizedTitle(this.Name), 
            this.Points.ToString(0, false, false), 
            Gui.Localize("%HeroUnlockPoints") 
        });
    }

    public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        this.Name = serializer.SerializeAttribute<Cyrotor.StaticString>("Name", this.Name);
        this.Points = serializer.SerializeAttribute<float>("Points", this.Points);
        this.NetPoints = serializer.SerializeAttribute<float>("NetPoints", this.NetPoints);
    }

    public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
    }

    public int CompareTo(HeroUnlockClassGaugeDetail other)
    {
        // Name.CompareTo is evaluated a second time below, and Points.CompareTo likewise; only the
        // sign of each result is used.
        if (this.Name.CompareTo(other.Name) > 0)
        {
            return 1;
        }

        if (this.Name.CompareTo(other.Name) < 0)
        {
            return -1;
        }

        if (this.Points.CompareTo(other.Points) > 0)
        {
            return 1;
        }

        if (this.Points.CompareTo(other.Points) < 0)
        {
            return -1;
        }

        // A tie on both name and points falls back to hash codes, so two distinct details with
        // equal fields can still compare as non-zero.
        return this.GetHashCode().CompareTo(other.GetHashCode());
    }
}
