/*
 * Lays out a 3D encounter view that pairs the player's encounter group with an optional enemy
 * group and drives two arrays of play containers from them. OnShow stores the client, redraws the
 * frame curve, binds every container and then shows them. OnHide and Refresh walk the same arrays,
 * and each of these steps skips the enemy containers when no enemy group is bound. A resolution
 * change replays OnHide and OnShow with the stored arguments.
 */
using UnityEngine;



public class EncounterPlayScreen3D : AgePrimitive
{
	public const int MaxFlotillas = 3;
	public readonly static float[] FlotillaPositions = new float[]
	{
		0.18f,
		0.50f,
		0.82f
	};

	public readonly static float[] FlotillaPositionsMirrored = new float[]
	{
		0.18f,
		0.50f,
		0.82f
	};

	public EncounterGroup PlayerEncounterGroup
	{
		get;
		set;
	}

	public EncounterGroup EnemyEncounterGroup
	{
		get;
		set;
	}

	public bool UseSetup
	{
		get;
		set;
	}

	public Vector2 PositionInViewport = new Vector2(0.5f, 0.5f);

	/// <summary>
	/// Resolved lazily from the transform's screen and cached; the assert fires when that screen is
	/// not an AgeScreen.
	/// </summary>
	public AgeScreen AgeScreen
	{
		get
		{
			if (this.ageScreen == null)
			{
				this.ageScreen = base.AgeTransform.Screen as AgeScreen;
			}
			Age.AssertNotNull(this.ageScreen);
			return this.ageScreen;
		}
	}

	public GuiWindow Client
	{
		get;
		private set;
	}

	public AgeTransform Frame;
	public AgeTransform FrameAnchor;
	public EncounterPlayContainer[] PlayerEncounterPlayContainers;
	public EncounterPlayContainer[] EnemyEncounterPlayContainers;
	private AgeScreen ageScreen;

	public string TutorialKeyPrefix
	{
		get;
		set;
	}

	/// <summary>
	/// Have EncounterPlayScreen3D be bound and its containers shown.
	/// </summary>
	public void OnShow(GuiWindow client, EncounterGroup playerEncounterGroup, EncounterGroup enemyEncounterGroup, bool useSetup, string tutorialKeyPrefix)
	{
		// Client is stored before binding because BindEncounterGroup hands this.Client to every
		// container.
		this.Client = client;
		this.TutorialKeyPrefix = tutorialKeyPrefix;
		this.UpdateFrame();
		this.BindEncounterGroup(playerEncounterGroup, enemyEncounterGroup, useSetup, this.TutorialKeyPrefix);

		for (int i = 0; i < this.PlayerEncounterPlayContainers.Length; ++i)
		{
			this.PlayerEncounterPlayContainers[i].OnShow();
		}

		// EnemyEncounterGroup was just set by BindEncounterGroup, so a null enemy group leaves the
		// enemy containers untouched here and in OnHide and Refresh.
		if (this.EnemyEncounterGroup != null)
		{
			for (int i = 0; i < this.EnemyEncounterPlayContainers.Length; ++i)
			{
				this.EnemyEncounterPlayContainers[i].OnShow();
			}
		}
	}

	/// <summary>
	/// Have the containers of EncounterPlayScreen3D be hidden.
	/// </summary>
	public void OnHide()
	{
		for (int i = 0; i < this.PlayerEncounterPlayContainers.Length; ++i)
		{
			this.PlayerEncounterPlayContainers[i].OnHide();
		}

		if (this.EnemyEncounterGroup != null)
		{
			for (int i = 0; i < this.EnemyEncounterPlayContainers.Length; ++i)
			{
				this.EnemyEncounterPlayContainers[i].OnHide();
			}
		}
	}

	/// <summary>
	/// Refresh the EncounterPlayScreen3D frame and its containers.
	/// </summary>
	public void Refresh()
	{
		this.UpdateFrame();
		for (int i = 0; i < this.PlayerEncounterPlayContainers.Length; ++i)
		{
			this.PlayerEncounterPlayContainers[i].Refresh();
		}

		if (this.EnemyEncounterGroup != null)
		{
			for (int i = 0; i < this.EnemyEncounterPlayContainers.Length; ++i)
			{
				this.EnemyEncounterPlayContainers[i].Refresh();
			}
		}
	}

	public void BindEncounterGroup(EncounterGroup playerEncounterGroup, EncounterGroup enemyEncounterGroup, bool useSetup, string tutorialKeyPrefix)
	{
		this.PlayerEncounterGroup = playerEncounterGroup;
		this.EnemyEncounterGroup = enemyEncounterGroup;
		this.UseSetup = useSetup;

		for (int i = 0; i < this.PlayerEncounterPlayContainers.Length; ++i)
		{
			// Player containers are bound unmirrored with the player group as their own; enemy
			// containers below pass true and get the two groups swapped.
			this.PlayerEncounterPlayContainers[i].Bind(this.Client, this, this.PlayerEncounterGroup, this.EnemyEncounterGroup, false, useSetup, null, tutorialKeyPrefix);
		}

		if (this.EnemyEncounterGroup != null)
		{
			for (int i = 0; i < this.EnemyEncounterPlayContainers.Length; ++i)
			{
				this.EnemyEncounterPlayContainers[i].Bind(this.Client, this, this.EnemyEncounterGroup, this.PlayerEncounterGroup, true, useSetup, null, tutorialKeyPrefix);
			}
		}
	}

	protected override void UpdateRenderData()
	{
		this.textureId = AgeAssetDataId.Invalid;
		base.UpdateRenderData();
		base.UpdatePositionAndSizeIfNeeded();
	}

	protected virtual void OnScreenResolutionChange(AgeScreen.ResolutionMessage message)
	{
		// Only a visible screen that has been bound is rebuilt, by a full hide and show using the
		// arguments stored by the last OnShow.
		if (base.AgeTransform.IsVisibleInHierarchy() && this.PlayerEncounterGroup != null)
		{
			this.OnHide();
			this.OnShow(this.Client, this.PlayerEncounterGroup, this.EnemyEncounterGroup, this.UseSetup, this.TutorialKeyPrefix);
		}
	}

	private void UpdateFrame()
	{
		// Sets the four frame curve points as a rectangle whose left and right edges are
		// FrameAnchor's percentages of this width, spanning from 0 to the full height. For
		// example, PercentLeft 10, PercentRight 90, Width 800 and Height 200 give (80,0), (720,0),
		// (720,200) and (80,200).
		if (this.Frame != null)
		{
			AgePrimitiveCurve frameCurve = this.Frame.GetComponent<AgePrimitiveCurve>();
			AgePrimitiveCurve.CurvePoint point = new AgePrimitiveCurve.CurvePoint();
			point.Position.x = this.FrameAnchor.PercentLeft * this.AgeTransform.Width * 0.01f;
			point.Position.y = 0;
			frameCurve.SetPointAt(0, point);
			// The same point is reused, so y stays 0 here, and x stays at the right edge when y
			// moves to Height.
			point.Position.x = this.FrameAnchor.PercentRight * this.AgeTransform.Width * 0.01f;
			frameCurve.SetPointAt(1, point);
			point.Position.y = this.AgeTransform.Height;
			frameCurve.SetPointAt(2, point);
			point.Position.x = this.FrameAnchor.PercentLeft * this.AgeTransform.Width * 0.01f;
			frameCurve.SetPointAt(3, point);
		}
	}

	private void OnApplyHighDefinition(float scale)
	{
		// Fixed-size transforms keep their texture; any other transform has its texture flagged
		// dirty.
		if (this.AgeTransform != null && !this.AgeTransform.FixedSize)
		{
			this.DirtyTexture = true;
		}
	}
}
