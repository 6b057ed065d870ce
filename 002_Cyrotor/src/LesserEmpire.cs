/*
 * An empire type that keeps a map from entity GUIDs to names, filled through RegisterLesserName
 * and saved with the game. The map is written and read only when the save version is 1 or more. On
 * load it subscribes to repository change events through a weak reference to the repository
 * service. On release it clears the map and unsubscribes before the base class releases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;

[SerializationVersion(1u)]
public class LesserEmpire : BasicEmpire
{
	
	public LesserEmpire(GameEntityGUID guid, StaticString name, Faction faction, int colorIndex) : base(guid, name, faction, colorIndex)
	{
		Diagnostics.Log("[Faction] {0} has faction '{1}'.", new object[]
		{
			name,
			faction
		});
	}

	
	protected LesserEmpire()
	{
	}

	
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Saves older than version 1 skip this element and keep the empty dictionary created by
		// the field initializer.
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1u)
		{
			this.lesserNamesByGUID = serializer.SerializeElement<GameEntityGUID, StaticString>("LesserNamesByGUID", this.lesserNamesByGUID);
		}
	}

	
	/// <summary>
	/// Assigning through the indexer means a second call with the same GUID replaces the earlier
	/// name instead of throwing.
	/// </summary>
	public void RegisterLesserName(GameEntityGUID guid, StaticString name)
	{
		this.lesserNamesByGUID[guid] = name;
	}

	
	/// <summary>
	/// Returns null for an unknown GUID, so callers need their own fallback. A stored StaticString
	/// is converted to string on return.
	/// </summary>
	public string GetLesserName(GameEntityGUID guid)
	{
		if (this.lesserNamesByGUID.ContainsKey(guid))
		{
			return this.lesserNamesByGUID[guid];
		}
		return null;
	}

	
	protected override IEnumerator OnLoad()
	{
		// The base load has to finish before the service lookup and subscription.
		yield return base.OnLoad();
		this.gameEntityRepositoryService = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
		Game.AssertNotNull(this.gameEntityRepositoryService);
		// The reference is weak, so the handler is attached only if the service still exists at
		// this point.
		if (this.gameEntityRepositoryService.IsAlive)
		{
			this.gameEntityRepositoryService.Target.GameEntityRepositoryChange += this.GameEntityRepositoryService_GameEntityRepositoryChange;
		}
		yield break;
	}

	
	protected override void OnRelease()
	{
		this.lesserNamesByGUID.Clear();
		// The null check handles a release that happens before OnLoad assigned the reference. The
		// handler is removed only if the service is still alive.
		if (this.gameEntityRepositoryService != null && this.gameEntityRepositoryService.IsAlive)
		{
			this.gameEntityRepositoryService.Target.GameEntityRepositoryChange -= this.GameEntityRepositoryService_GameEntityRepositoryChange;
		}
		this.gameEntityRepositoryService = null;
		// Base release runs last, after this class has cleared its own state.
		base.OnRelease();
	}

	
	private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
	{
		if (e.Action != GameEntityRepositoryChangeAction.Remove)
		{
			return;
		}
	}

	
	public static readonly StaticString DefaultGarrisonName = new StaticString("%LesserEmpireDefaultGarrisonName");

	
	public static readonly StaticString DefaultEmpireName = new StaticString("%EmpireUnknownTitle");

	
	private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepositoryService;

	
	private Dictionary<GameEntityGUID, StaticString> lesserNamesByGUID = new Dictionary<GameEntityGUID, StaticString>();
}
