/*
 * Draws a disk through a shared disk service and, when writeInFow is set, marks the area it covers
 * in a fog-of-war service. LoadIFN runs from both Awake and Start and is guarded by the loaded
 * flag. If a needed service is missing, it starts a coroutine that keeps polling and calls LoadIFN
 * again once both are found. Draw creates or updates the service's disk and shows it. The
 * per-camera OnPreRender hook copies the transform's x/z position and the current settings onto
 * the disk each frame, adding a capsule to the fog when the disk moves. Release hands the disk
 * back and resets the load state.
 */
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using System.Collections;
using UnityEngine;
public class DiskRenderer : HxFxBehaviour, IDiskRenderer, IInplaceLinkedListContent<IDiskRenderer>
{
	[SerializeField]
	private int managerIndex;
	[SerializeField]
	private Color color = new Color32(255, 255, 255, 255);
	[SerializeField]
	private float width;
	[SerializeField]
	private float radius;
	[SerializeField]
	private float radius2;
	[SerializeField]
	private bool autoDraw;
	[SerializeField]
	private bool writeInFow = true;
	private IDiskRendererService diskRendererService;
	/// <summary>
	/// Disk handle owned by the service; it stays null until Draw or LoadIFN creates one, and
	/// Release sets it back to null.
	/// </summary>
	private DiskToRender diskToRender;
	private bool onPreRenderHookRegistered;
	/// <summary>
	/// Set by Draw even when no service exists yet, so that LoadIFN can create and show the disk
	/// later.
	/// </summary>
	private bool diskDefined;
	private int empireIndex;
	private IFOWRendererService fowRendererService;
	private bool hidden;
	/// <summary>
	/// Set once the first load attempt has started the coroutine; clearing it in Release makes the
	/// coroutine stop and drop the services.
	/// </summary>
	private bool loadCalled;
	public int ManagerIndex
	{
		get
		{
			return this.managerIndex;
		}
	}
	IDiskRenderer IInplaceLinkedListContent<IDiskRenderer>.Next
	{
		get;
		set;
	}
	IDiskRenderer IInplaceLinkedListContent<IDiskRenderer>.Previous
	{
		get;
		set;
	}
	bool IInplaceLinkedListContent<IDiskRenderer>.InList
	{
		get;
		set;
	}
	public float Width
	{
		get
		{
			return this.width;
		}
		set
		{
			this.width = value;
		}
	}
	public Color32 Color
	{
		get
		{
			return this.color;
		}
		set
		{
			this.color = value;
		}
	}
	public bool Hidden
	{
		get
		{
			return this.hidden;
		}
		set
		{
			if (this.hidden != value)
			{
				this.hidden = value;
				if (this.hidden)
				{
					this.OnDisable();
				}
				else
				{
					this.OnEnable();
				}
			}
		}
	}
	public int EmpireIndex
	{
		get
		{
			return this.empireIndex;
		}
		set
		{
			this.empireIndex = value;
		}
	}
	public float Radius
	{
		get
		{
			return this.radius;
		}
		set
		{
			this.radius = value;
		}
	}
	public float Radius2
	{
		get
		{
			return this.radius2;
		}
		set
		{
			this.radius2 = value;
		}
	}
	/// <summary>
	/// Can be called before the services exist: it only records diskDefined, and the disk is
	/// created later by LoadIFN.
	/// </summary>
	public void Draw()
	{
		this.diskDefined = true;
		if (this.diskRendererService != null)
		{
			Vector3 worldPosition = base.transform.position;
			Vector2 position = new Vector2(worldPosition.x, worldPosition.z);
			// A new disk uses its own position and radius 0 as the previous state, so the fog
			// check below draws a circle for it rather than a capsule.
			Vector2 previousPosition = Vector2.zero;
			float previousRadius = 0f;
			bool wasVisible = false;
			if (this.diskToRender == null)
			{
				this.diskToRender = this.diskRendererService.CreateDisk(position, this.radius, this.width, this.color, this.managerIndex);
				this.diskToRender.Radius2 = this.Radius2;
				previousPosition = position;
				previousRadius = 0f;
				wasVisible = false;
			}
			else
			{
				previousPosition = this.diskToRender.Position;
				previousRadius = this.diskToRender.Radius;
				wasVisible = this.diskToRender.Visible;
				this.diskToRender.Position = position;
				this.diskToRender.Radius = this.radius;
				this.diskToRender.Radius2 = this.Radius2;
				this.diskToRender.Width = this.width;
				this.diskToRender.Color = this.color;
			}
			// While hidden the disk is created but not shown, and no hook is added.
			if (!this.diskToRender.Visible && !this.hidden)
			{
				this.diskRendererService.ShowDisk(this.diskToRender);
				this.RegisterPreRenderHookIFN();
			}
			if (this.fowRendererService != null && this.diskToRender.Visible)
			{
				// Moving adds a capsule from the old to the new centre, e.g. from (0,0) to (5,0)
				// with radius 3. If the disk stays still, a circle is added only when the radius
				// grew or the disk was just shown.
				if (position != previousPosition)
				{
					this.fowRendererService.AddCapsule(previousPosition, position, this.radius);
				}
				else if (this.radius > previousRadius || !wasVisible)
				{
					this.fowRendererService.AddCircle(position, this.radius);
				}
			}
		}
	}
	public void OnEnable()
	{
		// Re-showing goes through Draw, so position and settings are brought up to date and the
		// fog gets a circle for the newly visible disk.
		if (this.diskToRender != null && !this.diskToRender.Visible && this.diskRendererService != null && !this.hidden)
		{
			this.Draw();
			this.RegisterPreRenderHookIFN();
		}
	}
	public void OnDisable()
	{
		if (this.diskToRender != null && this.diskToRender.Visible && this.diskRendererService != null)
		{
			this.diskRendererService.HideDisk(this.diskToRender);
			this.UnregisterPreRenderHookIFN();
		}
	}
	public void Release()
	{
		if (this.diskToRender != null && this.diskRendererService != null)
		{
			// A disk is handed back only while the service is still loaded; either way the handle
			// is dropped.
			if (this.diskRendererService.Loaded)
			{
				this.diskRendererService.ReleaseDisk(this.diskToRender);
			}
			this.diskToRender = null;
			// The hook is removed before the service reference is cleared, because
			// UnregisterPreRenderHookIFN calls through that reference.
			this.UnregisterPreRenderHookIFN();
			this.diskRendererService = null;
		}
		this.fowRendererService = null;
		this.loaded = false;
		this.loadCalled = false;
	}
	public void ForceDiskPosition()
	{
		if (this.diskToRender != null)
		{
			Vector3 worldPosition = base.transform.position;
			Vector2 position = new Vector2(worldPosition.x, worldPosition.z);
			// Moves the stored position off by 0.001 on x, so the next Draw or OnPreRender sees a
			// moved disk and adds a fog capsule.
			this.diskToRender.Position = position + Vector2.right * 0.001f;
		}
	}
	/// <summary>
	/// Runs once per camera while the hook is registered. Unlike Draw, it adds a fog circle when
	/// the radius changes in either direction, not only when it grows.
	/// </summary>
	void IDiskRenderer.OnPreRender(Camera camera)
	{
		if (this.diskToRender != null)
		{
			Vector3 worldPosition = base.transform.position;
			Vector2 position = new Vector2(worldPosition.x, worldPosition.z);
			Vector2 previousPosition = this.diskToRender.Position;
			float previousRadius = this.diskToRender.Radius;
			this.diskToRender.Position = position;
			this.diskToRender.Radius = this.radius;
			this.diskToRender.Radius2 = this.radius2;
			this.diskToRender.Width = this.width;
			this.diskToRender.Color = this.color;
			if (this.fowRendererService != null)
			{
				if (position != previousPosition)
				{
					this.fowRendererService.AddCapsule(previousPosition, position, this.radius);
				}
				else if (previousRadius != this.radius)
				{
					this.fowRendererService.AddCircle(position, this.radius);
				}
			}
		}
	}
	protected void OnDestroy()
	{
		this.Release();
	}
	protected void Awake()
	{
		this.LoadIFN();
	}
	protected void Start()
	{
		this.LoadIFN();
	}
	protected void LoadIFN()
	{
		if (this.loaded)
		{
			return;
		}
		// On the first failed lookup this starts the polling coroutine and returns. A later call,
		// such as Start while the coroutine is still running, just returns and leaves the
		// coroutine to finish loading.
		if (this.diskRendererService == null)
		{
			bool servicesFound = this.ExtractRendererService();
			if (!servicesFound && !this.loadCalled)
			{
				this.loadCalled = true;
				base.StartCoroutine(this.WaitForRendererService());
				return;
			}
			if (!servicesFound)
			{
				return;
			}
			this.loadCalled = true;
		}
		if (this.autoDraw && !this.diskDefined)
		{
			this.Draw();
		}
		// Handles a Draw that came in before the service existed: the disk is created and shown
		// now, using the current settings.
		if (this.diskDefined && this.diskToRender == null)
		{
			Vector3 worldPosition = base.transform.position;
			this.diskToRender = this.diskRendererService.CreateDisk(new Vector2(worldPosition.x, worldPosition.z), this.radius, this.width, this.color, this.managerIndex);
			this.diskRendererService.ShowDisk(this.diskToRender);
			this.RegisterPreRenderHookIFN();
		}
		this.loaded = true;
	}
	private void RegisterPreRenderHookIFN()
	{
		if (!this.onPreRenderHookRegistered && this.diskRendererService != null)
		{
			this.diskRendererService.AddHook(this, this.managerIndex);
			this.onPreRenderHookRegistered = true;
		}
	}
	private void UnregisterPreRenderHookIFN()
	{
		if (this.onPreRenderHookRegistered)
		{
			this.diskRendererService.RemoveHook(this, this.managerIndex);
			this.onPreRenderHookRegistered = false;
		}
	}
	private IEnumerator WaitForRendererService()
	{
		// Warnings come out at 100, 200, 400, 800 iterations and so on, because the threshold
		// doubles after each one.
		int warnIndex = 0;
		int warnLoopWarning = 100;
		while (this.loadCalled && !this.ExtractRendererService())
		{
			warnIndex++;
			if (this.diskRendererService == null)
			{
				if (warnIndex % warnLoopWarning == 0)
				{
					warnLoopWarning *= 2;
					Cyrotor.Unity.Graphics.Diagnostics.LogWarning("Still waiting service {0} by component {1} in {2} for {3} iterations.", new object[]
					{
						typeof(IDiskRendererService).ToString(),
						base.GetType().ToString(),
						base.gameObject.name,
						warnIndex
					});
				}
				// Each missing service costs one frame of waiting before the lookup is tried
				// again.
				yield return null;
			}
			if (this.writeInFow && this.fowRendererService == null)
			{
				if (warnIndex % warnLoopWarning == 0)
				{
					warnLoopWarning *= 2;
					Cyrotor.Unity.Graphics.Diagnostics.LogWarning("Still waiting service {0} by component {1} in {2} for {3} iterations.", new object[]
					{
						typeof(IFOWRendererService).ToString(),
						base.GetType().ToString(),
						base.gameObject.name,
						warnIndex
					});
				}
				yield return null;
			}
		}
		// The loop also ends when Release has cleared loadCalled; in that case the services found
		// are dropped instead of loading.
		if (this.loadCalled)
		{
			this.LoadIFN();
		}
		else
		{
			this.diskRendererService = null;
			this.fowRendererService = null;
		}
		yield break;
	}
	private bool ExtractRendererService()
	{
		this.diskRendererService = Cyrotor.Unity.Framework.Services.GetService<IDiskRendererService>();
		if (this.writeInFow)
		{
			this.fowRendererService = Cyrotor.Unity.Framework.Services.GetService<IFOWRendererService>();
		}
		// Succeeds only when the disk service is found and, if writeInFow is set, the fog service
		// is found too.
		return this.diskRendererService != null && (!this.writeInFow || this.fowRendererService != null);
	}
}
