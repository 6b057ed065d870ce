/*
 * Runs a galaxy view rendering technique that owns the Ancillary components in its children and
 * drives their lifecycle. Ignite starts every ancillary's ignition coroutine, polls them frame by
 * frame until all finish, and then runs the OnIgnite hook. Load must follow Ignite, because Ignite
 * fills the ancillaries array. Load loads each GalaxyViewTechniqueAncillary in turn and then
 * pushes a global shader keyword. Unload pops the keyword, UnloadAncillaries unloads ancillaries
 * in reverse order, and Release releases them all and clears the loaded and initialized flags. The
 * service container members forward to the global Services registry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using Cyrotor.Xml;
using UnityEngine;
using Time = UnityEngine.Time;
using Diagnostics = Cyrotor.Diagnostics;

public class GalaxyViewTechnique : Cyrotor.Unity.Framework.Behaviour, IDisposable, IServiceContainer, Cyrotor.Unity.Framework.IServiceProvider
{
	public string Name = string.Empty;
	
	[SerializeField]
	private string insideShaderKeyword = "INGAME_RENDERER";
	
	private Ancillary[] ancillaries;
	private bool shaderKeywordEnabled = false;

	#region Services management

	/// <summary>
	/// Forwards to the global registry, so services added here are not scoped to this technique.
	/// </summary>
	public void AddService(Type type, IService service)
	{
		Cyrotor.Unity.Framework.Services.AddService(type, service);
	}

	void IServiceContainer.AddService<T>(T service)
	{
		Cyrotor.Unity.Framework.Services.AddService(typeof(T), service);
	}

	void IServiceContainer.RemoveService(Type type)
	{
		Cyrotor.Unity.Framework.Services.RemoveService(type);
	}

	void IServiceContainer.RemoveService<T>()
	{
		Cyrotor.Unity.Framework.Services.RemoveService(typeof(T));
	}

	public IService GetService(Type type)
	{
		return Cyrotor.Unity.Framework.Services.GetService(type);
	}

	public T GetService<T>() where T : class, IService
	{
		return Cyrotor.Unity.Framework.Services.GetService<T>();
	}

	#endregion

	/// <summary>
	/// The finalizer only marks the object as disposed.
	/// </summary>
	~GalaxyViewTechnique()
	{
		this.Dispose(false);
	}

	public bool HasBeenInitialized
	{
		get;
		private set;
	}

	public bool HasBeenLoaded
	{
		get;
		private set;
	}

	public Ancillary[] Ancillaries
	{
		get
		{
			return this.ancillaries;
		}
	}

	protected bool Disposed
	{
		get;
		private set;
	}

	public void Dispose()
	{
		this.Dispose(true);
	}

	/// <summary>
	/// Polls once per frame. An exception is checked only on coroutines that have not finished; it
	/// is logged and rethrown wrapped with the technique name. HasBeenInitialized is set only after
	/// OnIgnite completes.
	/// </summary>
	public virtual IEnumerator Ignite()
	{
		ancillaries = GetComponentsInChildren<Ancillary>();
		UnityCoroutine[] coroutines = new UnityCoroutine[ancillaries.Length];
		for (int i = 0; i < ancillaries.Length; i++)
		{
			coroutines[i] = UnityCoroutine.StartCoroutine(this, ancillaries[i].Ignite(this));
		}
        
		Diagnostics.Log("In Technique {0}, Waiting for the ignition of all galaxy view technique ancillaries...", new object[] { this.Name });
		bool foundAncillarieNotFinished = true;
		while (foundAncillarieNotFinished)
		{
			foundAncillarieNotFinished = false;
			for (int i = 0; i < ancillaries.Length; i++)
			{
				if (!coroutines[i].IsFinished)
				{
					foundAncillarieNotFinished = true;
					if (coroutines[i].LastException != null)
					{
						Diagnostics.LogError("{0}: {1}\n{2}", new object[] { coroutines[i].LastException, coroutines[i].LastException.Message, coroutines[i].LastException.StackTrace });
						throw new Exception(string.Format("The galaxy view technique {0} has encountered an error while igniting one of its ancillaries.", Name), coroutines[i].LastException);
					}

					Diagnostics.Log("In Technique {0}, ancillary of type {1} is not yet ready", new object[] { Name, ancillaries[i].GetType() });
				}
			}
			if (foundAncillarieNotFinished)
			{
				yield return null;
			}
		}
		Diagnostics.Log("In Technique {0}, all galaxy view technique ancillaries have been ignited", new object[] { this.Name });

		yield return OnIgnite();
		
		this.HasBeenInitialized = true;

		yield break;
	}

	/// <summary>
	/// Ancillaries load one after another in array order. Within a single frame the time is logged
	/// in seconds, otherwise in frames: a load from frame 100 to 103 logs 3 frames.
	/// </summary>
	public virtual IEnumerator Load()
	{
		Diagnostics.Log(string.Format("In Technique {0}, Load ", Name));
		for(int i = 0 ; i < ancillaries.Length ; ++i)
		{
            if (ancillaries[i] is GalaxyViewTechniqueAncillary)
            {
				System.DateTime timeStamp = System.DateTime.Now;
				Diagnostics.Log(string.Format("In Technique {0}, load rendering technique ancillaries {1}", Name, ancillaries[i].GetType()));
				var beforeLoadFrameIndex = Time.frameCount;
				yield return (ancillaries[i] as GalaxyViewTechniqueAncillary).Load();
				var afterLoadFrameIndex = Time.frameCount;
                if (beforeLoadFrameIndex == afterLoadFrameIndex)
                {
                    Diagnostics.Log("In Technique {0}, the ancillary service '{1}' has been loaded in {2} second(s).", new object[] { this.Name, ancillaries[i].GetType(), (System.DateTime.Now - timeStamp).TotalSeconds });
                }
                else
                {
                    Diagnostics.Log("In Technique {0}, the ancillary service '{1}' has been loaded in {2} frames(s).", new object[] { this.Name, ancillaries[i].GetType(), afterLoadFrameIndex - beforeLoadFrameIndex });
                }
            }
        }

		// Once ancillaries are loaded, we push the shader keyword
		this.PushInsideShaderKeyword();

        this.HasBeenLoaded = true;

        yield break;
	}

	/// <summary>
	/// Calls OnRelease first, then releases the ancillaries in reverse order and nulls the array.
	/// When the array is already null, only the hook runs and the flags are reset.
	/// </summary>
	public void Release()
	{
		Diagnostics.Log("Releasing Technique {0}", new object[] { this.Name });
		this.OnRelease();

		if (ancillaries != null)
		{
			for (int i = ancillaries.Length - 1; i >= 0; i--)
			{
				Type type = ancillaries[i].GetType();
                Diagnostics.Log(string.Format("In technique {0}, releasing rendering technique ancillaries {1}", Name, type.ToString()));
				ancillaries[i].Release();
				ancillaries[i] = null;
			}
			ancillaries = null;
		}

		this.HasBeenLoaded = false;
		this.HasBeenInitialized = false;

		Diagnostics.Log("Technique {0} released", new object[] { this.Name });
	}
	
	/// <summary>
	/// Pops the shader keyword only; the ancillaries are unloaded separately through
	/// UnloadAncillaries.
	/// </summary>
	public virtual void Unload()
	{
		this.PopInsideShaderKeyword();
	}

	public void UnloadAncillaries()
    {
		Diagnostics.Log(string.Format("In technique {0}, unloading ancillaries.", Name));
		if (ancillaries != null)
		{
			// Unloads in reverse order and unbinds services only for GalaxyViewTechniqueAncillary.
			// The array is kept, so a later Release releases every ancillary.
			for (int i = ancillaries.Length - 1; i >= 0; i--)
			{
                if (ancillaries[i] is GalaxyViewTechniqueAncillary)
                {
					Diagnostics.Log(string.Format("In Technique {0}, unloading ancillary {1}", Name, (ancillaries[i].GetType()).ToString()));
					(ancillaries[i] as GalaxyViewTechniqueAncillary).Unload();
					ancillaries[i].UnbindServices(this);
                }
			}
		}
        Diagnostics.Log(string.Format("In Technique {0}, ancillaries unloaded.", Name));
    }

	protected virtual IEnumerator OnIgnite()
	{
		yield break;
	}

	protected virtual void OnRelease()
	{
	}

	/// <summary>
	/// Marks the technique disposed only once.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (!this.Disposed)
		{
			if (disposing)
			{
			}
			this.Disposed = true;
		}
	}

	/// <summary>
	/// Pops the keyword as well, so a technique destroyed while loaded does not leave its keyword
	/// pushed.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		Dispose();
		this.PopInsideShaderKeyword();
	}
	
	private void PushInsideShaderKeyword()
	{
		if(!this.shaderKeywordEnabled)
		{
			HxGlobalShaderState.PushGlobalShaderKeyword(this.insideShaderKeyword);
			this.shaderKeywordEnabled = true;
		}
	}

	private void PopInsideShaderKeyword()
	{
		if(this.shaderKeywordEnabled)
		{
			HxGlobalShaderState.PopGlobalShaderKeyword(this.insideShaderKeyword);
			this.shaderKeywordEnabled = false;
		}
	}
}
