/*
 * Carries new values for a hero's experience, assignment cooldown and health, keyed by the hero's
 * GUID. The constructor fills any value passed as null from the hero's current state, so the order
 * always holds all three numbers. Pack and Unpack move them through a binary stream in one fixed
 * order, after the base order data.
 */
namespace Base.Simulation.Game.Orders.DepartmentOfEducation
{
	using System.IO;
	using Cyrotor;

	public class OrderSetHeroProperties : Order
	{
	
		public static StaticString AuthenticationPath = "DepartmentOfEducation/OrderSetHeroProperties";

		public OrderSetHeroProperties(int empireIndex, Hero hero, float? experience, float? cooldown, float? health)
			: base(empireIndex)
		{
			this.HeroGUID = hero.GUID;
			// A null argument keeps the hero's present value. For example, experience null with
			// hero.Experience at 120 stores 120.
			if (experience.HasValue)
			{
				this.Experience = experience.Value;
			}
			else
			{
				this.Experience = hero.Experience;
			}

			if (cooldown.HasValue)
			{
				this.Cooldown = cooldown.Value;
			}
			else
			{
				this.Cooldown = hero.GetAssignmentCooldownRaw();
			}

			if (health.HasValue)
			{
				this.Health = health.Value;
			}
			else
			{
				this.Health = hero.Health;
			}
		}

		[Order.Flow(Order.Control.Server)]
		public GameEntityGUID HeroGUID { get; set; }

		[Order.Flow(Order.Control.Server)]
		public float Experience { get; set; }

		[Order.Flow(Order.Control.Server)]
		public float Cooldown { get; set; }

		[Order.Flow(Order.Control.Server)]
		public float Health { get; set; }

		public override StaticString Path
		{
			get
			{
				return AuthenticationPath;
			}
		}

		#region Serialization Methods
		public override void Pack(BinaryWriter writer)
		{
			base.Pack(writer);
			writer.Write(this.HeroGUID);
			writer.Write(this.Experience);
			writer.Write(this.Cooldown);
			writer.Write(this.Health);
		}

		public override void Unpack(BinaryReader reader)
		{
			base.Unpack(reader);
			// Fields are read in exactly the order Pack wrote them, and the GUID comes back as an
			// unsigned 64-bit value, so any change to Pack must be repeated here.
			this.HeroGUID = reader.ReadUInt64();
			this.Experience = reader.ReadSingle();
			this.Cooldown = reader.ReadSingle();
			this.Health = reader.ReadSingle();
		}
		#endregion
	}
}
