/*
 * Draws one encounter entity's health as three circular sector gauges, and manages the smaller
 * cards of entities docked to it as escorts or attackers. Load builds the damage recorder and the
 * two angle animations that Bind and Update read. So the order of calls is Load, then Bind, then
 * per-frame Update, which also needs the galaxyEncounter that Bind supplies. Each frame the
 * recorders advance, the animations are retargeted when recorded damage changed, angles are
 * interpolated, and the results are written into the gauges. Docked holders are kept sorted by
 * squadron type, overflow past the max count collapses into one stack card, and targeting arrows
 * are re-aimed after every change.
 */
#define ENABLE_DIAGNOSTICS
using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;
using UnityEngine.UI;

public class BattleEntityCard : GuiPanel
{

	#region Types

	/// <summary>
	/// Moves an angle linearly from the angle shown at the last retarget to a target over a fixed
	/// duration. Mathf.Lerp clamps its factor to 0..1, so the angle holds at the source before
	/// startTime and at the target after startTime + duration.
	/// </summary>
	public class AngleAnimation
	{
		public AngleAnimation(float duration)
		{
			this.duration = duration;
		}


		public void SetTarget(float targetAngle, float startTime)
		{
			// Starting from the angle currently shown, not the previous target, lets a retarget in
			// mid-animation continue smoothly without a jump.
			sourceAngle = CurrentAngle;
			this.targetAngle = targetAngle;
			this.startTime = startTime;

			CurrentAngle = sourceAngle;
		}

		public void UpdateCurrentAngle(float currentTime)
		{
			// Example: source 360, target 270, duration 0.5 and currentTime = startTime + 0.25
			// gives a factor of 0.5, so the angle is 315.
			CurrentAngle = Mathf.Lerp(sourceAngle, targetAngle, (currentTime - startTime) / duration);
		}

		public float CurrentAngle;
		private float sourceAngle;
		private float targetAngle;
		private float startTime;
		private float duration;
	}


	public class DockedHolderComparer : IComparer<IGuiBattleCardHolder>
	{
		#region Implement IComparer<IGuiBattleCardHolder>

		/// <summary>
		/// Orders holders for the docked lists. Two squadrons whose modules have a
		/// SquadronModuleDefinition are ordered by Type, highest first. Otherwise, holders with
		/// such a definition come before those without, and two holders without one compare equal.
		/// </summary>
		public static int CompareBattleCardHolders(IGuiBattleCardHolder left, IGuiBattleCardHolder right)
		{
			var leftSquadron = left as GalaxyEncounterModule_Squadron;
			var rightSquadron = right as GalaxyEncounterModule_Squadron;

			if (leftSquadron != null && rightSquadron != null)
			{
				var leftModuleDefinition = leftSquadron.EncounterModule.ModuleDefinition as SquadronModuleDefinition;
				var rightModuleDefinition = rightSquadron.EncounterModule.ModuleDefinition as SquadronModuleDefinition;

				if(leftModuleDefinition != null && rightModuleDefinition != null)
				{
					// The operands are reversed, so the sort is descending by Type.
					return rightModuleDefinition.Type.CompareTo(leftModuleDefinition.Type);
				}
			}

			// Any other case, holders with a squadron definition come first and the rest rank equal
			bool leftHasDefinition = leftSquadron != null && leftSquadron.EncounterModule.ModuleDefinition is SquadronModuleDefinition;
			bool rightHasDefinition = rightSquadron != null && rightSquadron.EncounterModule.ModuleDefinition is SquadronModuleDefinition;
			// Example: if only left has a definition, false.CompareTo(true) returns -1, so left
			// sorts first.
			return rightHasDefinition.CompareTo(leftHasDefinition);
		}

		public int Compare(IGuiBattleCardHolder left, IGuiBattleCardHolder right)
		{
			return CompareBattleCardHolders(left, right);
		}

		#endregion
	}


	/// <summary>
	/// Orders the children of a docked card table. Two entity cards are ordered by their holders
	/// through DockedHolderComparer, and a stack card is placed after the cards.
	/// </summary>
	public class DockedBattleEntityCardComparer : IComparer<AgeTransform>
	{
		#region Implement IComparer<AgeTransform>

		public int Compare(AgeTransform left, AgeTransform right)
		{
			BattleEntityCard leftCard = left.GetComponent<BattleEntityCard>();
			BattleEntityCard rightCard = right.GetComponent<BattleEntityCard>();

			// Usual cards
			if (leftCard != null && rightCard != null)
			{
				return DockedHolderComparer.CompareBattleCardHolders(leftCard.GuiBattleCardHolder, rightCard.GuiBattleCardHolder);
			}
			else
			{
				// This is reached when either side is not a BattleEntityCard. A left-hand stack
				// returns 1, which puts it after; any other left-hand child returns -1, which
				// keeps a card ahead of a right-hand stack.
				if (left.GetComponent<BattleEntityCardStack>() != null)
				{
					return 1;
				}

				return -1;
			}
		}

		#endregion
	}

	#endregion


	#region Statics

	/// <summary>
	/// Window length given to each card's damage recorder, in the same time units as
	/// galaxyEncounter.CurrentTime. It is read only in Load, so a change affects only cards loaded
	/// afterwards.
	/// </summary>
	public static float TrackingDuration = 2.5f;

	/// <summary>
	/// Key into angleAnimationByName for the animation that marks the end of the current-health
	/// sector.
	/// </summary>
	public static StaticString CurrentHealthAngle = "CurrentHealthAngle";

	/// <summary>
	/// Key for the animation that marks the end of the recently-lost sector.
	/// </summary>
	public static StaticString LosingHealthAngle = "LosingHealthAngle";

	#endregion


	#region Constructors

	public BattleEntityCard()
	{

	}

	#endregion


	#region Fields

	public AgeScreen GuiGalaxyScreen;

	public GuiPanel ParentPanel;

	// Gauges
	public AgePrimitiveSector CurrentHealthGauge;

	public AgePrimitiveSector LosingHealthGauge;

	public AgePrimitiveSector LostHealthGauge;

	// Escorting
	public Transform EscortingEntityCardPrefab;

	public Transform EscortingEntityStackCardPrefab;

	public AgeTransform EscortingEntityCardsTable;

	/// <summary>
	/// Visible slots in the escort table, counting the stack card. With 4, up to 4 holders get
	/// individual cards. From 4 holders on, 3 cards are shown and the rest go into the stack.
	/// </summary>
	public int EscortingEntityCardsMaxCount = 4;

	// Attacking
	public Transform AttackingEntityCardPrefab;

	public Transform AttackingEntityStackCardPrefab;

	public AgeTransform AttackingEntityCardsTable;

	public int AttackingEntityCardsMaxCount = 4;

	// Internal data
	protected GalaxyEncounter galaxyEncounter;

	// Cached data
	protected Dictionary<StaticString, AngleAnimation> angleAnimationByName = new Dictionary<StaticString, AngleAnimation>();

	protected Dictionary<StaticString, TimeSpanValuesRecorder> recentValuesRecorderByProperty = new Dictionary<StaticString, TimeSpanValuesRecorder>();

	protected List<IGuiBattleCardHolder> escortingDockedEntities = new List<IGuiBattleCardHolder>();

	protected List<IGuiBattleCardHolder> attackingDockedEntities = new List<IGuiBattleCardHolder>();

	protected List<IGuiBattleCardHolder> visibilityObstacles;

	protected float currentHealth;

	/// <summary>
	/// Starts at 1 so that health-to-angle divisions never divide by zero, even before a bind.
	/// </summary>
	protected float maximumHealth = 1.0f;

	/// <summary>
	/// Last target handed to the current-health animation. Comparing against it avoids restarting
	/// the animation when the angle has not changed.
	/// </summary>
	protected float targetHealthAngle;

	protected float targetDamageAngle;

	protected bool isLoaded;

	#endregion


	#region Properties

	public bool IsLoaded
	{
		get
		{
			return isLoaded;
		}
	}

	public bool IsBinded
	{
		get;
		private set;
	}

	public IGuiBattleCardHolder GuiBattleCardHolder
	{
		get;
		protected set;
	}

	// Private
	private BattleEntityCardPositionning positionning;
	/// <summary>
	/// Looked up lazily from the parent hierarchy and then cached. It stays null when no ancestor
	/// carries the component, and it is used only when GuiGalaxyScreen is set.
	/// </summary>
	public BattleEntityCardPositionning Positionning
	{
		get
		{
			if(positionning == null)
			{
				positionning = GetComponentInParent<BattleEntityCardPositionning>();
			}
			return positionning;
		}
	}

	// Internal
	private DockedHolderComparer dockedHolderComparer = new DockedHolderComparer();
	private DockedBattleEntityCardComparer dockedBattleEntityCardComparer = new DockedBattleEntityCardComparer();

	#endregion


	#region Methods

	/// <summary>
	/// Clearing before each Add keeps a repeated Load from throwing on duplicate dictionary keys.
	/// The only recorded property is DamageReceived, and both animations last 0.5 time units.
	/// </summary>
	public override void Load()
	{
		base.Load();

		// Bind animation values to there angles
		recentValuesRecorderByProperty.Clear();
		recentValuesRecorderByProperty.Add(SimulationProperties.EncounterShip.DamageReceived, new TimeSpanValuesRecorder(TrackingDuration));

		// Create angle animations
		angleAnimationByName.Clear();
		angleAnimationByName.Add(CurrentHealthAngle, new AngleAnimation(0.5f));
		angleAnimationByName.Add(LosingHealthAngle, new AngleAnimation(0.5f));

		if(GuiGalaxyScreen != null)
		{
			// Offsets the root by half its size. For example, a width of 200 gives X = -100.
			// OnApplyHighDefinition later scales this offset.
			GuiGalaxyScreen.Root.X = -GuiGalaxyScreen.Root.Width * 0.5f;
			GuiGalaxyScreen.Root.Y = -GuiGalaxyScreen.Root.Height * 0.5f;
		}

		// Reset docked battle entities
		escortingDockedEntities.Clear();
		attackingDockedEntities.Clear();

		if(AttackingEntityCardsTable != null)
		{
			// Tables then order their children with the card comparer when sorted, so stack cards
			// sort after individual cards.
			AttackingEntityCardsTable.ChildrenComparer = dockedBattleEntityCardComparer;
		}

		if (EscortingEntityCardsTable != null)
		{
			EscortingEntityCardsTable.ChildrenComparer = dockedBattleEntityCardComparer;
		}

		isLoaded = true;
	}

	/// <summary>
	/// Clearing isLoaded first makes Update skip this card. Update would otherwise index the
	/// cleared animation dictionary and throw.
	/// </summary>
	public override void Unload()
	{
		isLoaded = false;

		// Unbind animation values to there angles
		recentValuesRecorderByProperty.Clear();

		// Clear animations
		angleAnimationByName.Clear();

		// Clear docked battle entities
		escortingDockedEntities.Clear();
		attackingDockedEntities.Clear();

		if (AttackingEntityCardsTable != null)
		{
			AttackingEntityCardsTable.ChildrenComparer = null;
		}

		if (EscortingEntityCardsTable != null)
		{
			EscortingEntityCardsTable.ChildrenComparer = null;
		}

		base.Unload();
	}

	/// <summary>
	/// Binding an already bound card unbinds it first. Health is read once here. After that,
	/// currentHealth changes only through recorded damage.
	/// </summary>
	public virtual void Bind(IGuiBattleCardHolder battleCardHolder, GalaxyEncounter galaxyEncounter, List<IGuiBattleCardHolder> visibilityObstacles)
	{
		if (!isLoaded)
		{
			Gui.LogError("Trying to bind an unloaded BattleEntityCard. Please load it before binding it!");
			return;
		}

		if (GuiBattleCardHolder != null)
		{
			Unbind();
		}

		// Data
		IsBinded = true;
		this.GuiBattleCardHolder = battleCardHolder;
		this.galaxyEncounter = galaxyEncounter;
		this.visibilityObstacles = visibilityObstacles;

		currentHealth = GuiBattleCardHolder.EncounterEntity.GetPropertyValue<float>(SimulationProperties.Ship.Health);
		maximumHealth = GuiBattleCardHolder.EncounterEntity.GetPropertyValue<float>(SimulationProperties.Ship.MaximumHealth);

		// A zero maximum is replaced by 1 because GetHealthAngle and GetDamageAngle divide by it.
		if(maximumHealth == 0.0f)
		{
			Gui.LogWarning("The BattleCardHolder '{0}' has a maximum health of 0.", GuiBattleCardHolder.EncounterEntity.EncounterEntityGUID);
			maximumHealth = 1.0f;
		}

		if(GuiGalaxyScreen != null)
		{
			// Positionning
			Positionning.Setup(this, GuiBattleCardHolder);
		}

		// Animations
		ComputeAnimationsValuesIfNeeded(true);

		// Refreh card
		RefreshTitle();
		RefreshNow();
	}

	/// <summary>
	/// After this, galaxyEncounter is null. If the card is still loaded, Update logs a warning each
	/// frame until it is rebound or unloaded.
	/// </summary>
	public virtual void Unbind()
	{
		if (GuiGalaxyScreen != null)
		{
			// Positionning
			Positionning.Release();
		}

		// Data
		this.visibilityObstacles = null;
		this.galaxyEncounter = null;
		this.GuiBattleCardHolder = null;

		IsBinded = false;
	}

	/// <summary>
	/// Requires a bound galaxyEncounter, since the recorder timestamps each value with its
	/// CurrentTime. Setting Dirty asks the panel for a refresh.
	/// </summary>
	public void RecordPropertyValueChange(StaticString propertyName, float value)
	{
		// For damage, we compare the value recorded with the remaining health to avoid having a negative health when the battle entity is dead
		if (propertyName == SimulationProperties.EncounterShip.DamageReceived)
		{
			// Example: with 30 health left and 50 damage, only 30 is subtracted and recorded, so
			// health ends at 0 and the losing gauge never passes the health that was left.
			if (value > currentHealth)
			{
				value = currentHealth;
			}

			currentHealth -= value;
		}

		// For all other properties, we just record their values in cache
		if (recentValuesRecorderByProperty.ContainsKey(propertyName))
		{
			recentValuesRecorderByProperty[propertyName].RecordValue(galaxyEncounter.CurrentTime, value);
		}
		else
		{
			Gui.LogWarning("Trying to record a property value change for a property that is not recorded : {0}", propertyName);
		}

		Dirty = true;
	}

	#region Escorts

	/// <summary>
	/// A duplicate logs a warning and changes nothing, so each holder has at most one docked card
	/// per list.
	/// </summary>
	public void RegisterEscortingEntity(IGuiBattleCardHolder escortingEntity)
	{
		if(escortingDockedEntities.Contains(escortingEntity))
		{
			Gui.LogWarning("[FB] Trying to register an escorting battle entity who is already registered: " + escortingEntity.EncounterEntity.Name);
			return;
		}

		// When the table or prefab is unset, AddDockedEntityCard does nothing, and the holder is
		// not added to the list either.
		AddDockedEntityCard(escortingDockedEntities, escortingEntity, EscortingEntityCardsTable, EscortingEntityCardPrefab, EscortingEntityStackCardPrefab, EscortingEntityCardsMaxCount);
	}

	public void UnregisterEscortingEntity(IGuiBattleCardHolder escortingEntity)
	{
		if(!escortingDockedEntities.Contains(escortingEntity))
		{
			Gui.LogWarning("[FB] Trying to unregister an escorting battle entity who is not registered: " + escortingEntity.EncounterEntity.Name);
			return;
		}

		RemoveDockedEntityCard(escortingDockedEntities, escortingEntity, EscortingEntityCardsTable, EscortingEntityCardsMaxCount);
	}

	#endregion

	#region Attacks

	public void RegisterAttackingEntity(IGuiBattleCardHolder attackingEntity)
	{
		if (attackingDockedEntities.Contains(attackingEntity))
		{
			Gui.LogWarning("[FB] Trying to register an attacking battle entity who is already registered: " + attackingEntity.EncounterEntity.Name);
			return;
		}

		AddDockedEntityCard(attackingDockedEntities, attackingEntity, AttackingEntityCardsTable, AttackingEntityCardPrefab, AttackingEntityStackCardPrefab, AttackingEntityCardsMaxCount);
	}

	public void UnregisterAttackingEntity(IGuiBattleCardHolder attackingEntity)
	{
		if (!attackingDockedEntities.Contains(attackingEntity))
		{
			Gui.LogWarning("[FB] Trying to unregister an attacking battle entity who is not registered: " + attackingEntity.EncounterEntity.Name);
			return;
		}

		RemoveDockedEntityCard(attackingDockedEntities, attackingEntity, AttackingEntityCardsTable, AttackingEntityCardsMaxCount);
	}

	#endregion

	/// <summary>
	/// True only for holders that were actually added, so it is false when the table or prefab was
	/// missing at registration.
	/// </summary>
	public bool IsEscortedBy(IGuiBattleCardHolder entity)
	{
		return escortingDockedEntities.Contains(entity);
	}

	public bool IsAttackedBy(IGuiBattleCardHolder entity)
	{
		return attackingDockedEntities.Contains(entity);
	}

	#region GuiPanel

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);

		// The parent panel follows this card's visibility. A refresh follows so the shown card is
		// current.
		if (ParentPanel != null)
		{
			ParentPanel.Show(instant);
		}

		RefreshNow();
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);

		if (ParentPanel != null)
		{
			ParentPanel.Hide(instant);
		}
	}

	/// <summary>
	/// The steps run in dependency order: retarget the animations, interpolate the angles, then
	/// write them to the gauges.
	/// </summary>
	protected virtual void Update()
	{
		if(isLoaded)
		{
			if (galaxyEncounter == null)
			{
				Gui.LogWarning("GalaxyEncounter is null and shouldn't be. Seems like an entity card has not been correctly bound/unbound.");
				return;
			}

			ComputeAnimationsValuesIfNeeded();
			UpdateAnimationsCurrentAngles();
			RefreshHealthGauges();

		}
	}

	#endregion

	#region Card utilities

	protected virtual void RefreshTitle()
	{

	}

	/// <summary>
	/// The three sectors tile the circle: [0, current], [current, losing] and [losing, 360].
	/// Example: max 100, health 60 and 20 recent damage give current 216, losing 288, and lost from
	/// 288 to 360.
	/// </summary>
	protected virtual void RefreshHealthGauges(bool instant = false)
	{
		// Current health gauge
		CurrentHealthGauge.MinAngle = 0.0f;
		CurrentHealthGauge.MaxAngle = angleAnimationByName[CurrentHealthAngle].CurrentAngle;

		// Losing health gauge
		LosingHealthGauge.MinAngle = angleAnimationByName[CurrentHealthAngle].CurrentAngle;
		LosingHealthGauge.MaxAngle = angleAnimationByName[LosingHealthAngle].CurrentAngle;

		// Lost health gauge
		LostHealthGauge.MinAngle = angleAnimationByName[LosingHealthAngle].CurrentAngle;
		LostHealthGauge.MaxAngle = 360.0f;
	}

	/// <summary>
	/// The holder list is sorted, but a new card is appended as a table child. cardTable.Sort then
	/// reorders the children with the card comparer.
	/// </summary>
	protected virtual void AddDockedEntityCard(List<IGuiBattleCardHolder> cardHolderList, IGuiBattleCardHolder cardHolder, AgeTransform cardTable, Transform cardPrefab, Transform stackPrefab, int maxEntityCount)
	{
		if (cardTable != null && cardPrefab != null)
		{
			Gui.AssertNotNull(cardHolderList);
			Gui.AssertNotNull(cardHolder);

			// Register holder
			cardHolderList.Add(cardHolder);
			cardHolderList.Sort(dockedHolderComparer);

			// Create card
			var entityCard = cardTable.InstantiateChild<BattleEntityCard>(cardPrefab, "DockedEntityCard_" + cardHolder.EncounterEntity.Name);
			entityCard.Load();
			entityCard.Bind(cardHolder, galaxyEncounter, visibilityObstacles);

			BattleEntityCardStack stackCard = null;

			// Stack management
			if (stackPrefab != null)
			{
				// Reaching exactly the max creates the stack, holding the last holder in sorted
				// order. Its slot replaces that holder's card, which the visibility pass hides.
				if (cardHolderList.Count == maxEntityCount)
				{
					stackCard = cardTable.InstantiateChild<BattleEntityCardStack>(stackPrefab, "DockedEntityCardStack_" + cardHolder.EncounterEntity.Name);
					stackCard.Load();
					stackCard.Bind(new IGuiBattleCardHolder[1] { cardHolderList[cardHolderList.Count - 1] }, galaxyEncounter, visibilityObstacles);
					stackCard.Show();
				}
				else if(cardHolderList.Count > maxEntityCount)
				{
					stackCard = cardTable.GetComponentInChildren<BattleEntityCardStack>();
					Gui.AssertNotNull(stackCard);

					// Example: max 4 with 6 holders gives 3 stacked holders, taken from sorted
					// indices 3, 4 and 5.
					int entityCount = cardHolderList.Count - maxEntityCount + 1;

					IGuiBattleCardHolder[] stackedHolderArray = new IGuiBattleCardHolder[entityCount];

					for (int i = 0; i < stackedHolderArray.Length; ++i)
					{
						stackedHolderArray[i] = cardHolderList[i + (maxEntityCount - 1)];
					}

					stackCard.Bind(stackedHolderArray, galaxyEncounter, visibilityObstacles);
				}
			}


			// Visibility management
			int cardIndex = 0;
			foreach (var childCard in cardTable.GetChildren<BattleEntityCard>())
			{
				// With a stack, one slot belongs to it, so only max - 1 children are shown.
				// Without a stack, up to max are shown.
				if(cardIndex < maxEntityCount - (stackCard != null ? 1 : 0))
				{
					childCard.Show();
				}
				else
				{
					childCard.Hide(true);
				}

				++cardIndex;
			}

			// Sort table
			cardTable.Sort();

			// Arrows
			RefreshDockedEntitiesTargetingArrows(cardTable);
		}
	}

	/// <summary>
	/// Removal takes the holder out of the list, destroys its card, re-shows hidden cards that now
	/// fall in the first max - 1 positions, and then resizes or drops the stack.
	/// </summary>
	protected virtual void RemoveDockedEntityCard(List<IGuiBattleCardHolder> cardHolderList, IGuiBattleCardHolder cardHolder, AgeTransform cardTable, int maxEntityCount)
	{
		if(cardTable != null)
		{
			Gui.AssertNotNull(cardHolderList);
			Gui.AssertNotNull(cardHolder);

			// Unregister holder
			cardHolderList.Remove(cardHolder);

			// Destroy card
			int cardIndex = 0;
			var stackCard = cardTable.GetComponentInChildren<BattleEntityCardStack>();
			foreach (var childCard in cardTable.GetChildren<BattleEntityCard>())
			{
				// Unity's Destroy takes effect at the end of the frame, so the card is also hidden
				// at once. Skipping the index increment shifts later cards into its slot.
				if (childCard.GuiBattleCardHolder == cardHolder)
				{
					childCard.Unload();
					childCard.Unbind();
					childCard.Hide(true);

					Destroy(childCard.gameObject);
					continue;
				}
				else if(stackCard != null && cardIndex < maxEntityCount - 1)
				{
					if(!childCard.Shown)
					{
						childCard.Show(true);
					}
				}

				++cardIndex;
			}

			// Example: with max 4, dropping from 4 holders to 3 lets every holder have its own
			// card, so the stack is destroyed.
			if (cardHolderList.Count == maxEntityCount - 1)
			{
				if(stackCard != null)
				{
					Destroy(stackCard.gameObject);
				}
			}
			else if (stackCard != null && cardHolderList.Count >= maxEntityCount)
			{
				// Otherwise the stack is rebound with the holders from sorted index max - 1
				// onward, as in AddDockedEntityCard.
				IGuiBattleCardHolder[] stackedHolderArray = new IGuiBattleCardHolder[cardHolderList.Count - maxEntityCount + 1];

				for (int i = 0; i < stackedHolderArray.Length; ++i)
				{
					stackedHolderArray[i] = cardHolderList[i + (maxEntityCount - 1)];
				}

				stackCard.Bind(stackedHolderArray, galaxyEncounter, visibilityObstacles);
			}

			// Sort cards
			cardTable.ArrangeChildren();

			// Arrows
			RefreshDockedEntitiesTargetingArrows(cardTable);
		}
	}

	#endregion

	#region Animation

	/// <summary>
	/// Time falls back to 0 without an encounter. Each animation is restarted only when its target
	/// angle actually changes.
	/// </summary>
	protected virtual void UpdateHealthGaugeAnimationStates()
	{
		// Get current time
		float startTime = 0.0f;
		if (galaxyEncounter != null)
		{
			startTime = (float)galaxyEncounter.CurrentTime;
		}

		// Current Health
		float healthAngle = GetHealthAngle();
		if (targetHealthAngle != healthAngle)
		{
			targetHealthAngle = healthAngle;

			angleAnimationByName[CurrentHealthAngle].SetTarget(targetHealthAngle, startTime);
		}

		// Losing health
		float damageAngle = targetHealthAngle + GetDamageAngle();
		if (targetDamageAngle != damageAngle)
		{
			targetDamageAngle = damageAngle;

			angleAnimationByName[LosingHealthAngle].SetTarget(targetDamageAngle, startTime);
		}
	}

	protected virtual void ComputeAnimationsValuesIfNeeded(bool firstTime = false)
	{
		// Update recorders
		bool updated = false;
		foreach (var keyValue in recentValuesRecorderByProperty)
		{
			// A recorder's Update result is taken as "its values changed". Any change triggers one
			// retarget after the loop.
			if(keyValue.Value.Update(galaxyEncounter.CurrentTime))
			{
				updated = true;
			}
		}

		// Update animations targets
		if (firstTime || updated)
		{
			UpdateHealthGaugeAnimationStates();
		}
	}

	protected virtual void UpdateAnimationsCurrentAngles()
	{
		float currentTime = (float)galaxyEncounter.CurrentTime;

		// Apply animations
		angleAnimationByName[CurrentHealthAngle].UpdateCurrentAngle(currentTime);
		angleAnimationByName[LosingHealthAngle].UpdateCurrentAngle(currentTime);
	}

	protected virtual float GetHealthAngle()
	{
		// Example: 60 of 100 health gives 0.6 and 216 degrees. Clamp01 keeps overheal and negative
		// health inside the circle.
		float percentage = Mathf.Clamp01(currentHealth / maximumHealth);

		return 360.0f * percentage;
	}

	protected virtual float GetDamageAngle()
	{
		// AccumulatedValue is the damage the recorder holds for its tracking window. It is
		// converted to degrees of the same circle as health.
		float damage = recentValuesRecorderByProperty[SimulationProperties.EncounterShip.DamageReceived].AccumulatedValue;

		float percentage = Mathf.Clamp01(damage / maximumHealth);
		return 360.0f * percentage;
	}

	#endregion

	#region IGuiCardHolder refreshing

	private void RefreshDockedEntitiesTargetingArrows(AgeTransform cardTable)
	{
		// Refresh arrows
		int cardIndex = 0;

		foreach (var child in cardTable.GetChildren<AgeTransform>(true))
		{
			var targetingArrowProvider = child.GetComponent<ITargetingArrowProvider>();

			if (targetingArrowProvider != null && targetingArrowProvider.CanUseTargetArrow)
			{
				// Adding 180 reverses each slot's polar angle, which is start + index * spacing.
				// Example: start 30 and spacing 20 give 250 for index 2. The index counts every
				// child, including those without a provider, so arrows stay aligned with their
				// slots.
				float angle = 180.0f + cardTable.PolarStartAngle + (cardIndex * cardTable.PolarSpacing);

				targetingArrowProvider.SetTargetingArrow(angle);
			}

			++cardIndex;
		}
	}

	#endregion


	#region HighDefinition

	private void OnApplyHighDefinition(float scale)
	{
		if (GuiGalaxyScreen != null)
		{
			// Scales the offset Load set, so the root stays centred when the interface scale
			// changes.
			GuiGalaxyScreen.Root.X = GuiGalaxyScreen.Root.X * scale;
			GuiGalaxyScreen.Root.Y = GuiGalaxyScreen.Root.Y * scale;
		}
	}

	#endregion

	#endregion
}
