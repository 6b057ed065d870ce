// Stand-in for Colore's device interfaces and the custom effects that the game fills. With the SDK not
// installed no device exists; the effects are plain holders of the colours set in them.
namespace Corale.Colore.Core
{
    using Corale.Colore.Razer.Keyboard;

    public interface IDevice
    {
        void SetAll(Color color);
    }

    public interface IKeyboard : IDevice
    {
        void SetKey(Key key, Color color, bool clear);
    }

    public interface IMouse : IDevice
    {
        void SetGrid(Razer.Mouse.Effects.CustomGrid grid);
    }

    public interface IMousepad : IDevice
    {
        void SetCustom(Razer.Mousepad.Effects.Custom custom);
    }

    public interface IHeadset : IDevice
    {
    }

    public interface IChromaLink : IDevice
    {
        Color this[int index] { set; }
    }

    public static class Keyboard
    {
        /// <summary>Every key but Invalid may be lit by an application.</summary>
        public static bool IsKeySafe(Key key)
        {
            return key != Key.Invalid;
        }
    }
}

namespace Corale.Colore.Razer.Keypad
{
    public interface IKeypad : Core.IDevice
    {
    }
}

namespace Corale.Colore.Razer.Mousepad.Effects
{
    using Corale.Colore.Core;

    /// <summary>One colour for each of the mousepad's 15 lights.</summary>
    public struct Custom
    {
        public const int MaxLeds = 15;

        private Color[] colors;

        public Color this[int index]
        {
            get { return this.colors[index]; }
            set { this.colors[index] = value; }
        }

        public static Custom Create()
        {
            return new Custom { colors = new Color[MaxLeds] };
        }
    }
}

namespace Corale.Colore.Razer.Mouse.Effects
{
    using Corale.Colore.Core;

    /// <summary>The colour of the mouse's lights, all set at once.</summary>
    public struct CustomGrid
    {
        public Color Color { get; private set; }

        public static CustomGrid Create()
        {
            return new CustomGrid();
        }

        public void Set(Color color)
        {
            this.Color = color;
        }
    }
}
