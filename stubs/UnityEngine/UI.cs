// Stand-in for the Unity engine: UI components (UnityEngine.UI) and the standard-asset image effects, as plain holders.
namespace UnityEngine
{
    // Layout is not computed: the rect follows the size and anchored position set.
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
        public enum Axis { Horizontal, Vertical }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        public RectTransform rectTransform => transform as RectTransform;
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
}

namespace UnityStandardAssets.ImageEffects
{
    // The noise-and-scratches camera effect: its settings only, since nothing renders.
    public class NoiseAndScratches : UnityEngine.MonoBehaviour
    {
    }
}
