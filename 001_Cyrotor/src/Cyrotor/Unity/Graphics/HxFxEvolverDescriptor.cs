/*
 * Describes an evolver as a Unity asset. It holds the evolve part it runs, an optional CPU
 * particle struct type named by string, and typed tables of named properties, each giving an index
 * and a bit range. Load binds the asset to a system and resolves the CPU particle type by name,
 * first through Type.GetType and then by scanning each loaded assembly. It then asks the evolve
 * part to refresh its kernel index, and any failure clears Valid and logs an error. Unload clears
 * the runtime state, and SetEvolverIndex records the index the caller assigns.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.Serialization;

namespace Cyrotor.Unity.Graphics
{
	public class HxFxEvolverDescriptor : HxFxScriptableObject
	{
		/// <summary>
		/// Base entry that maps a Name to an Index. By default it covers a full 32-bit value
		/// starting at bit 0 and counts as bound; subclasses override these three answers.
		/// </summary>
		[Serializable]
		public class PropertyIndex
		{
			public string Name;
			public int Index;

			/// <summary>
			/// sizeof(float) is 4, so this returns 4 * 8 = 32 bits.
			/// </summary>
			public virtual UInt32 GetBitCount() { return sizeof(float) * 8; }
			public virtual UInt32 GetBitIndex() { return 0; }
			public virtual bool IsBound() { return true; }
		}

		/// <summary>
		/// Adds a typed default value; only the concrete subclasses below carry Serializable.
		/// </summary>
		public class GenericPropertyIndex<T> : PropertyIndex
		{
			public T DefaultValue;
		}

		[Serializable]
		public class FloatPropertyIndex : GenericPropertyIndex<float> {}

		[Serializable]
		public class VectorPropertyIndex : GenericPropertyIndex<Vector4> {}

		[Serializable]
		public class ColorPropertyIndex : GenericPropertyIndex<Color> {}

		[Serializable]
		public class EvolverMaterialPropertyIndex : GenericPropertyIndex<HxFxEvolverMaterial>
		{
			public bool HighBits;

			/// <summary>
			/// Occupies one 16-bit half: with HighBits set it starts at bit 16 (bits 16–31),
			/// otherwise at bit 0 (bits 0–15).
			/// </summary>
			public override UInt32 GetBitCount() { return 16; }
			public override UInt32 GetBitIndex() { return HighBits ? 16 : (UInt32)0; }
		}

		[Serializable]
		public class TexturePropertyIndex : GenericPropertyIndex<string>
		{
			public bool ShowLayer;
			public bool AllowCustomOutput;

			public int DefaultLayer = 0;
			public int BitCountForLayer = 2;
			public int BitCountForCameraLayer = 2;

			/// <summary>
			/// A texture entry takes a whole 32-bit int starting at bit 0, regardless of the layer
			/// bit-count fields above.
			/// </summary>
			public override UInt32 GetBitCount() { return sizeof(int) * 8; }
			public override UInt32 GetBitIndex() { return 0; }
		}

		[Serializable]
		public class MeshPropertyIndex : GenericPropertyIndex<Mesh>
		{
			public bool HighBits;

			public bool ShowLayer;
			public int DefaultLayer = 0;
			public string[] PredefinedMeshName;
			public int[] PredefinedMeshIndex;

			public override UInt32 GetBitCount() { return 16; }
			public override UInt32 GetBitIndex() { return HighBits ? 16 : (UInt32)0; }
		}

		[Serializable]
		public class AssetPropertyIndex : GenericPropertyIndex<UnityEngine.Object>
		{
			public bool HighBits;

			public string AssetTypeName;

			public bool ShowLayer;
			public int DefaultLayer = 0;
			public int BitCountForLayer;

			[NonSerialized]
			private string assetTypeNameUsed;

			[NonSerialized]
			private Type assetType;

			/// <summary>
			/// Caches the resolved type and looks it up again only when none is cached or
			/// AssetTypeName has changed since the last lookup.
			/// </summary>
			public Type GetAssetType()
			{
				if (this.assetType == null || this.assetTypeNameUsed != this.AssetTypeName)
				{
					// Type.GetType with a name that is not assembly-qualified searches only the
					// calling assembly and the core library, so the loop below falls back to every
					// loaded assembly and keeps the first match.
					this.assetType = Type.GetType(this.AssetTypeName);
					if (this.assetType == null)
					{
						Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

						for (int i = 0; i < assemblies.Length; ++i)
						{
							Type type = assemblies[i].GetType(this.AssetTypeName, false);
							if (type != null)
							{
								this.assetType = type;
								break;
							}
						}
					}

					// The name is recorded even when lookup fails, but because assetType stays
					// null, every later call retries the search and logs the error again.
					this.assetTypeNameUsed = this.AssetTypeName;

					if (this.assetType == null)
						Diagnostics.LogError(string.Format("Unable to find type [{0}] in property {1}. If you are using a type in an assembly like [UnityEngine.Mesh] use [UnityEngine.Mesh,UnityEngine] instead.", this.AssetTypeName, this.Name));
				}
				return this.assetType;
			}

			public override UInt32 GetBitCount() { return 16; }
			public override UInt32 GetBitIndex() { return HighBits ? 16 : (UInt32)0; }
		}

		[Serializable]
		public class SizedIntegerIndex : GenericPropertyIndex<UInt32>
		{
			public bool ShowAsDropdown;
			public bool ShowAsBool;
			public bool ShowAsPercent;
			public UInt32 BitIndex;
			public UInt32 BitLength;
			public UInt32 MaxValue;

			public override UInt32 GetBitCount() { return this.BitLength; }
			public override UInt32 GetBitIndex() { return this.BitIndex; }

			public int GetMaxValue()
			{
				// Largest value the bit field can hold, optionally capped by MaxValue. Example:
				// BitLength 3 gives (1 << 3) - 1 = 7; MaxValue 5 caps it to 5; MaxValue 0 leaves
				// it at 7.
				int maxValue = (1 << (int)this.BitLength) - 1;
				return this.MaxValue > 0 ? System.Math.Min(maxValue, (int)this.MaxValue) : maxValue;
			}
		}

		[Serializable]
		public class BooleanIndex : GenericPropertyIndex<UInt32>
		{
			public bool NotBound;

			public bool ShowAsFoldout;
			public bool ShowAsDropdown;
			public UInt32 BitIndex;
			public UInt32 BitLength; // If not 0 bool become index

			/// <summary>
			/// Example: BitLength 0 gives a single bit at BitIndex, while BitLength 3 gives three
			/// bits starting at BitIndex.
			/// </summary>
			public override uint GetBitCount() { return this.BitLength > 0 ? this.BitLength : 1; }
			public override uint GetBitIndex() { return this.BitIndex; }
			/// <summary>
			/// NotBound is stored inverted, so a default (false) entry is bound.
			/// </summary>
			public override bool IsBound() { return this.NotBound == false; }
		}

		[Serializable]
		public class FloatTableIndex : GenericPropertyIndex<float>
		{
			public bool HighBits;
			public bool NoCurve;
			public int Identation;

			public override uint GetBitCount() { return 16; }
			public override uint GetBitIndex() { return HighBits ? 16 : (UInt32)0; }
		}

		[Serializable]
		public class GradientTableIndex : GenericPropertyIndex<Color>
		{
			public bool HighBits;
			public int Identation;

			public override uint GetBitCount() { return 16; }
			public override uint GetBitIndex() { return HighBits ? 16 : (UInt32)0; }
		}

		/// <summary>
		/// FormerlySerializedAs lets data saved under the names "computeShader" and "kernelName"
		/// load into these hidden fields.
		/// </summary>
		[FormerlySerializedAs("computeShader"), HideInInspector, SerializeField]
		private ComputeShader legacyComputeShader;

		[FormerlySerializedAs("kernelName"), HideInInspector, SerializeField]
		private string legacyKernelName = string.Empty;

		[SerializeField] private bool disabled;
		[SerializeField] private HxFxSystemManager.EvolvePart evolvePart;

		[SerializeField] private string cpuParticleTypeName = string.Empty;
		[SerializeField] private int maxEvolveGeneration = 100;

		[SerializeField] private FloatPropertyIndex[] floatPropertyIndexes;
		[SerializeField] private VectorPropertyIndex[] vectorPropertyIndexes;
		[SerializeField] private ColorPropertyIndex[] colorPropertyIndexes;
		[SerializeField] private EvolverMaterialPropertyIndex[] evolverMaterialPropertyIndexes;
		[SerializeField] private TexturePropertyIndex[] texturePropertyIndexes;
		[SerializeField] private MeshPropertyIndex[] meshPropertyIndexes;
		[SerializeField] private AssetPropertyIndex[] assetPropertyIndexes;

		[SerializeField] private SizedIntegerIndex[] sizedIntegerPropertyIndexes;

		[SerializeField] private BooleanIndex[] booleanPropertyIndexes;

		[SerializeField] private FloatTableIndex[] floatTablePropertyIndexes;
		[SerializeField] private GradientTableIndex[] gradientTablePropertyIndexes;

		/// <summary>
		/// Defaults to two debug modes; the array is exposed as is through DebugModes.
		/// </summary>
		[SerializeField] private string[] debugModes = new string[] { "None", "Debug" };
		[SerializeField] private int dispatchCount = 10;

		/// <summary>
		/// Runtime-only fields below are not serialized; Load and Unload rebuild or reset them.
		/// </summary>
		[NonSerialized] private Type cpuParticleType;

		[NonSerialized] private int evolverIndex = -1;

		[NonSerialized] private IHxFxSystem hxFxSystem;

		[NonSerialized] private bool valid = false;

		public bool Disabled { get { return this.disabled; } }
		public bool Valid { get { return this.valid; } }
		public IHxFxSystem HxFxSystem { get { return this.hxFxSystem; } }
		public HxFxSystemManager.EvolvePart EvolvePart { get { return this.evolvePart; } }

		public string CpuParticleTypeName {	get { return this.cpuParticleTypeName; } }
		public Type CpuParticleType { get { return this.cpuParticleType; } }
		public int EvolverIndex { get { return this.evolverIndex; } }
		public int MaxEvolveGeneration { get { return this.maxEvolveGeneration; } }
		public int DispatchCount { get { return this.dispatchCount; } }

		public FloatPropertyIndex[] FloatPropertyIndexes { get { return this.floatPropertyIndexes; } }
		public VectorPropertyIndex[] VectorPropertyIndexes { get { return this.vectorPropertyIndexes; } }
		public ColorPropertyIndex[] ColorPropertyIndexes { get { return this.colorPropertyIndexes; } }
		public EvolverMaterialPropertyIndex[] EvolverMaterialPropertyIndexes { get { return this.evolverMaterialPropertyIndexes; } }
		public TexturePropertyIndex[] TexturePropertyIndexes { get { return this.texturePropertyIndexes; } }
		public MeshPropertyIndex[] MeshPropertyIndexes { get { return this.meshPropertyIndexes; } }
		public AssetPropertyIndex[] AssetPropertyIndexes { get { return this.assetPropertyIndexes; } }
		public SizedIntegerIndex[] SizedIntegerPropertyIndexes { get { return this.sizedIntegerPropertyIndexes; } }
		public BooleanIndex[] BooleanPropertyIndexes { get { return this.booleanPropertyIndexes; } }
		public FloatTableIndex[] FloatTablePropertyIndexes { get { return this.floatTablePropertyIndexes; } }
		public GradientTableIndex[] GradientTablePropertyIndexes { get { return this.gradientTablePropertyIndexes; } }

		public string[] DebugModes { get { return this.debugModes; } }

		/// <summary>
		/// Rebinds the asset to a system and re-resolves every runtime field, so calling it again
		/// on a loaded asset starts from a clean state.
		/// </summary>
		public void Load(IHxFxSystem hxFxSystem)
		{
			this.hxFxSystem = hxFxSystem;

			// Valid starts true and each check may clear it. The kernel refresh still runs after a
			// type failure, so one call can log several problems.
			this.valid = true;

			this.evolverIndex = -1;
			this.cpuParticleType = null;

			this.loaded = false;

			// The evolve part is loaded before RefreshKernelIndex is called on it through the
			// EvolvePart property, which reads this same field.
			this.evolvePart.Load(false);

			// A null or empty name means no CPU particle type: cpuParticleType stays null and
			// Valid is not affected.
			if (this.cpuParticleTypeName != null && this.cpuParticleTypeName.Length > 0)
			{
				this.cpuParticleType = Type.GetType(this.cpuParticleTypeName);
				if (this.cpuParticleType == null)
				{
					Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
					for (int i = 0; i < assemblies.Length; ++i)
					{
						Type type = assemblies[i].GetType(this.cpuParticleTypeName, false);
						if (type != null)
						{
							this.cpuParticleType = type;
							break;
						}
					}
				}

				if (this.cpuParticleType == null)
				{
					Diagnostics.LogError(string.Format("Unable to find cpu particle type {0} in object {1}", this.cpuParticleTypeName, this.name));
					this.valid = false;
				}
				else if (this.cpuParticleType.IsClass)
				{
					Diagnostics.LogError(string.Format("Cpu particle of type {0} can't be a class it must be a struct.", this.cpuParticleTypeName));
					this.cpuParticleType = null;
					this.valid = false;
				}
			}
			
			// A false result from the kernel refresh marks the descriptor invalid, but loading
			// still completes.
			if (this.EvolvePart.RefreshKernelIndex(true, false) == false)
				this.valid = false;
			
			this.loaded = true;
		}

		/// <summary>
		/// Leaves hxFxSystem and valid as they were; only the index and the resolved particle type
		/// are reset.
		/// </summary>
		public void Unload()
		{
			this.loaded = false;
			this.evolverIndex = -1;
			this.cpuParticleType = null;
		}

		/// <summary>
		/// Load and Unload reset this to -1, so the index must be set again after each Load.
		/// </summary>
		public void SetEvolverIndex(int evolverIndex)
		{
			this.evolverIndex = evolverIndex;
		}

		/// <summary>
		/// Linear search by Name that returns the first matching entry's Index, or -1 when no entry
		/// matches; a null array throws.
		/// </summary>
		private int GetParameterIndex(PropertyIndex[] propertyIndexes, string parameterName)
		{
			for (int i = 0; i < propertyIndexes.Length; ++i)
				if (propertyIndexes[i].Name == parameterName)
					return propertyIndexes[i].Index;
			return -1;
		}
	}
}
