/*
 * Describes, for the UI, a curiosity effect that reveals curiosities at a game node. Its texts
 * insert the node's localized name into localized templates found under one fixed key. Only the
 * node position is serialized. The node itself is looked up from the positioning service the first
 * time it is read, so a restored instance resolves its node on demand.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Serialization;
using UnityEngine;

public class CuriosityEffectInfo_CuriositiesRevealed : CuriosityEffectInfo
{
	private GameNode gameNode;
	private NodePosition nodePosition;
	private static readonly StaticString ReadOnlyName = "CuriosityEffectTypeRevealCuriosities";
	private static readonly StaticString ReadonlyEffectTypeTitle = "%CuriosityEffectTypeCuriositiesRevealedTitle";

	public CuriosityEffectInfo_CuriositiesRevealed(GameNode gameNode)
	{
		this.GameNode = gameNode;
	}

	protected CuriosityEffectInfo_CuriositiesRevealed() { }

	/// <summary>
	/// Reading resolves a null node from nodePosition once and caches it. Setting needs a non-null
	/// node, because its position is copied for serialization.
	/// </summary>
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
			return Gui.GetTexture(ReadOnlyName, Gui.ImageSize.Small, null);
		}
	}

	public override string EffectTypeTitle
	{
		get
		{
			return ReadonlyEffectTypeTitle;
		}
	}

	public override string TooltipContent
	{
		get
		{
			// This and the reward info both put the node's localized name into a template under
			// the same key: the description here, the title there.
			return Gui.Localize(Gui.GetDescription(ReadOnlyName), this.GameNode.LocalizedName);
		}
	}

	protected override int Importance
	{
		get
		{
			return 2;
		}
	}

	public override string GetEffectRewardInfo()
	{
		return Gui.Localize(Gui.GetTitle(ReadOnlyName), this.GameNode.LocalizedName);
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		nodePosition = serializer.SerializeAttribute<NodePosition>("NodePosition", nodePosition);
	}
}
