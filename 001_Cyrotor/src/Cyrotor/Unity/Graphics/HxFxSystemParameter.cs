namespace Cyrotor.Unity.Graphics
{
	using System;

	/// <summary>
	/// An object's data of type T in the system's parameter buffer of that type. It registers
	/// through the system's parameter buffer manager (which keeps it pending until a buffer of
	/// its type exists) and writes its data into its slot as its refresh type says.
	/// </summary>
	public abstract class HxFxSystemParameter<T> : IHxFxSystemParameter where T : struct
	{
		protected HxFxSystemParameter(HxFxSystemParameterRefreshType refreshType)
		{
			this.RefreshType = refreshType;
		}

		public HxFxSystemParameterRefreshType RefreshType { get; private set; }

		public Type DataType
		{
			get
			{
				return typeof(T);
			}
		}

		public int Index { get; private set; }

		public IHxFxSystemParameterBuffer Container { get; private set; }

		public void Register(IHxFxSystem hxFxSystemManager)
		{
			HxFxSystemParameterBufferManager bufferManager = hxFxSystemManager.GetHxFxSystemComponent<HxFxSystemParameterBufferManager>();
			if (bufferManager == null)
			{
				Diagnostics.LogError("Unable to register the parameter {0}: the system {1} has no parameter buffer manager.", this.GetType(), hxFxSystemManager.FxSystemName);
				return;
			}

			bufferManager.RegisterObjectParameter(this);
		}

		public void Unregister()
		{
			if (this.Container != null)
			{
				this.Container.Unregister(this);
			}
		}

		/// <summary>
		/// Writes the data into the slot at the next buffer update, whatever the refresh type.
		/// </summary>
		public void RefreshNow()
		{
			this.RefreshRequested = true;
		}

		public abstract void SetData(ref T dataStruct, IHxFxSystem hxFxSystemManager);

		void IHxFxSystemParameter.SetContainer(IHxFxSystemParameterBuffer container, int index)
		{
			this.Container = container;
			this.Index = index;
			if (container != null)
			{
				this.RefreshRequested = true;
			}
			else
			{
				this.OnUnregistered();
			}
		}

		internal bool RefreshRequested { get; set; }

		protected virtual void OnUnregistered()
		{
		}
	}
}
