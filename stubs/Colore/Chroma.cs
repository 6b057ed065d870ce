// Stand-in for Colore's entry point to the Razer Chroma SDK, as on a machine where the SDK is not
// installed: SdkAvailable is false and there is no instance to drive the devices through.
namespace Corale.Colore.Core
{
    public static class Chroma
    {
        public static bool SdkAvailable
        {
            get { return false; }
        }

        public static IChroma Instance
        {
            get { return null; }
        }
    }

    public interface IChroma
    {
        SdkVersion SdkVersion { get; }

        IKeyboard Keyboard { get; }

        Razer.Keypad.IKeypad Keypad { get; }

        IMouse Mouse { get; }

        IMousepad Mousepad { get; }

        IHeadset Headset { get; }

        IChromaLink ChromaLink { get; }
    }
}

namespace Corale.Colore
{
    public class SdkVersion
    {
        public SdkVersion(int major, int minor, int revision)
        {
            this.Major = major;
            this.Minor = minor;
            this.Revision = revision;
        }

        public int Major { get; private set; }

        public int Minor { get; private set; }

        public int Revision { get; private set; }
    }
}
