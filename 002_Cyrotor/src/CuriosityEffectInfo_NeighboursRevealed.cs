/*
 * Describes a curiosity effect tied to one game node. It gives a fixed small icon, a title key,
 * and tooltip and reward text that put the node's localized name into localized templates. Only
 * the node's position is serialized. After loading, the GameNode getter finds the node through the
 * positioning service and caches it.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class CuriosityEffectInfo_NeighboursRevealed : CuriosityEffectInfo
{
	public CuriosityEffectInfo_NeighboursRevealed(GameNode gameNode)
	{
		this.GameNode = gameNode;
	}

	/// <summary>
	/// Leaves both fields unset; SerializeAttributes fills nodePosition, and GameNode resolves the
	/// node from it on the first read.
	/// </summary>
	protected CuriosityEffectInfo_NeighboursRevealed()
	{
	}

	public GameNode GameNode
	{
		get
		{
			if (this.gameNode == null)
			{
				IPositioningService positioningService = Services.GetService<IPositioningService>();
				Gui.AssertNotNull(positioningService);
				this.gameNode = positioningService.GetGameNode(this.nodePosition);
			}
			return this.gameNode;
		}
		// Records the node's position alongside the node, so SerializeAttributes can persist the
		// position and a later read of GameNode can find the node again.
		private set
		{
			this.gameNode = value;
			this.nodePosition = value.NodePosition;
		}
	}

	public override bool TooltipAnchored
	{
		get
		{
			return true;
		}
	}

	public override string TooltipClass
	{
		get
		{
			return string.Empty;
		}
	}

	public override object TooltipTarget
	{
		get
		{
			return null;
		}
	}

	public override Texture2D Image
	{
		get
		{
			return Gui.GetTexture(CuriosityEffectInfo_NeighboursRevealed.ReadOnlyName, Gui.ImageSize.Small, null);
		}
	}

	public override string EffectTypeTitle
	{
		get
		{
			return CuriosityEffectInfo_NeighboursRevealed.ReadonlyEffectTypeTitle;
		}
	}

	public override string TooltipContent
	{
		get
		{
			// The description template and the title template in GetEffectRewardInfo each take the
			// same single argument, the node's localized name.
			return Gui.Localize(Gui.GetDescription(CuriosityEffectInfo_NeighboursRevealed.ReadOnlyName), new object[]
			{
				this.GameNode.LocalizedName
			});
		}
	}

	protected override int Importance
	{
		get
		{
			// 2 is the highest Importance among the effect types here; the anomaly effect uses 0
			// and the others use 1 or 2.
			return 2;
		}
	}

	public override string GetEffectRewardInfo()
	{
		return Gui.Localize(Gui.GetTitle(CuriosityEffectInfo_NeighboursRevealed.ReadOnlyName), new object[]
		{
			this.GameNode.LocalizedName
		});
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// The position is handled after the base attributes under the key "NodePosition", and the
		// returned value is assigned back to the field.
		this.nodePosition = serializer.SerializeAttribute<NodePosition>("NodePosition", this.nodePosition);
	}

	private static readonly StaticString ReadOnlyName = "CuriosityEffectTypeRevealNeighbours";

	private static readonly StaticString ReadonlyEffectTypeTitle = "%CuriosityEffectTypeNeighboursRevealedTitle";

	private GameNode gameNode;

	private NodePosition nodePosition;
}
