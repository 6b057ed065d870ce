/*
 * Exposes a probe's speed, vision range and remaining lifetime to the interface, with the lifetime
 * shown as one more than the probe's own value.
 */
using UnityEngine.UI;

	public class GuiProbe : GuiWrapper
	{
		public GuiProbe(Probe probe) : base("GalaxyProbe")
		{
			this.Probe = probe;
		}

		public Probe Probe { get; private set; }

        public int RemainingLifetime
        {
            get
            {
                return Probe.RemainingLifetime + 1;
            }
        }

		public float Speed 
		{ 
			get 
			{
				return Probe.Speed;
			} 
		}

        public float VisionRadius
        {
            get
            {
                return Probe.VisionRange;
            }
        }
	}
