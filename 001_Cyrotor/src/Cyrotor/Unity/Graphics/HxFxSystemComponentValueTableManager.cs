using UnityEngine;
using System.Runtime.InteropServices;

namespace Cyrotor.Unity.Graphics
{
	/// <summary>
	/// The valueTableManager will create a GPU table of value and ensure that these are stored in GPU memory, those are used to drive easing function on the GPU.
	/// </summary>
	public class HxFxSystemComponentValueTableManager : HxFxSystemComponent
	{
		public bool Verbose = false;

		[UnityEngine.SerializeField] private int					floatTableCount = 2048;
		[UnityEngine.SerializeField] private int					gradientTableCount = 256;
		[UnityEngine.SerializeField] private int					floatBufferTableSize = 4096;
		[UnityEngine.SerializeField] private string					floatTablePropertyName = "_FloatTable";
		[UnityEngine.SerializeField] private string					gradientTablePropertyName = "_GradientTable";
		[UnityEngine.SerializeField] private string					floatBufferTablePropertyName = "_FloatBufferTable";

		// Optimisation
		private int floatTablePropertyNameId		= -1;
		private int gradientTablePropertyNameId		= -1;
		private int floatBufferTablePropertyNameId	= -1;

		[StructLayout(LayoutKind.Sequential)]
		private struct FloatValueTable
		{
			[MarshalAs(UnmanagedType.I4)]	public int			TableType;
			[MarshalAs(UnmanagedType.R4)]	public float		Value;
			[MarshalAs(UnmanagedType.R4)]	public float		OtherValue;
			[MarshalAs(UnmanagedType.I4)]	public int			TableSize;
			[MarshalAs(UnmanagedType.I4)]	public int			TableIndex;
			[MarshalAs(UnmanagedType.I4)]	public int			OtherTableSize;
			[MarshalAs(UnmanagedType.I4)]	public int			OtherTableIndex;
			[MarshalAs(UnmanagedType.R4)]	public float		TimeModifier;

			public static FloatValueTable DefaultValue()
			{
				FloatValueTable outTable;
				outTable.TableType			= AnimationSettings.AnimationType.Constant;
				outTable.Value				= 0.0f;
				outTable.OtherValue			= 0.0f;
				outTable.TableSize			= 0;
				outTable.TableIndex			= 0;
				outTable.OtherTableSize		= 0;
				outTable.OtherTableIndex	= 0;
				outTable.TimeModifier		= 0.0f;
				return outTable;
			}
		};

		[StructLayout(LayoutKind.Sequential)]
		private struct GradientValueTable
		{
			[MarshalAs(UnmanagedType.I4)]	public int			TableType;
			public Vector4		Value;
			public Vector4		OtherValue;
			[MarshalAs(UnmanagedType.I4)]	public int			AlphaTableSize;
			[MarshalAs(UnmanagedType.I4)]	public int			ColorTableSize;
			[MarshalAs(UnmanagedType.I4)]	public int			TableIndex;
			[MarshalAs(UnmanagedType.I4)]	public int			OtherAlphaTableSize;
			[MarshalAs(UnmanagedType.I4)]	public int			OtherColorTableSize;
			[MarshalAs(UnmanagedType.I4)]	public int			OtherTableIndex;

			public static GradientValueTable DefaultValue()
			{
				GradientValueTable outTable;
				outTable.TableType				= AnimationSettings.AnimationType.Constant;
				outTable.Value					= Color.black;
				outTable.OtherValue				= Color.black;
				outTable.AlphaTableSize			= 0;
				outTable.ColorTableSize			= 0;
				outTable.TableIndex				= 0;
				outTable.OtherAlphaTableSize	= 0;
				outTable.OtherColorTableSize	= 0;
				outTable.OtherTableIndex		= 0;
				return outTable;
			}
		};

		// GPU Table of float
		private HxFxRWBuffer<FloatValueTable>		floatValueTableCP			= null;
		private HxFxRWBuffer<GradientValueTable>	gradientValueTableCP		= null;
		private HxFxRWBuffer<Vector4>				floatBufferCP				= null;

		// CPU buffer, never reallocate it unless is needed.
		private Vector4[]				floatBufferData						= null;
		private FloatValueTable[]		floatValueTableData					= null;
		private GradientValueTable[]	gradientValueTableData				= null;

		// Association between a float Table and its reference.
		private HxFxEvolverMaterial.SavedPropertyFloatTable[]		tableAssociationFloatTables		= null;
		private HxFxEvolverMaterial.SavedPropertyGradientTable[]	tableAssociationGradientTables	= null;

		private FixedSizeLimitedCountAllocator fixedSizeLimitedCountAllocatorFloatTable		= null;
		private FixedSizeLimitedCountAllocator fixedSizeLimitedCountAllocatorGradientTable	= null;

		// dirty, we must update the cp buffer !
		private bool dirty = false;

		/// <summary>
		/// A free list kept in an int array. Each free slot stores the index of the next free slot,
		/// and the head is firstFreeAllocationIndex.
		/// </summary>
		class FixedSizeLimitedCountAllocator
		{
			string name;

			// An array, with the Size given in constructor.
			// The slot next to the last allocated slot is the next slot id.
			// This is like a simple linked list using array. It avoids being complicated.
			int[] allocationIndexes;

			// number of simultaneous allocation
			int count;

			// max id (just count -1)
			int maxIndex;

			// parameter 
			int allocatedSize;

			// start of the linked list !
			int firstFreeAllocationIndex = -1;


			public FixedSizeLimitedCountAllocator(string name, int allocatedSize)
			{
				this.name       = name;
				this.allocatedSize     = allocatedSize;
				this.BuildIndexList(allocatedSize);
				count    = 0;
				maxIndex = 0;
			}


			public string Name { get {return this.name;} }
			public int Size { get {return this.allocatedSize;} }


			public bool CanRegister()
			{
				return (this.firstFreeAllocationIndex != -1);
			}


			public void DefaultGrow()
			{
				Grow(this.allocatedSize*2);
			}


			public void Grow(int nextSize)
			{
				this.allocatedSize = nextSize;
				this.BuildIndexList(nextSize);
			}


			// return an index
			// return -1 if it could not reserve an index
			public int ReserveIndex()
			{
				int outIndexAllocaton = this.firstFreeAllocationIndex;
				// If we have a valid entry
				if (this.firstFreeAllocationIndex != -1)
				{
					// then get the next free index
					this.firstFreeAllocationIndex = this.allocationIndexes[this.firstFreeAllocationIndex];

					// mark the selected index as allocated
					this.allocationIndexes[outIndexAllocaton] = -2;

					// increment counters
					this.count = this.count + 1;
					// maxIndex records the highest number of simultaneous reservations minus one;
					// it never decreases on release.
					if ((this.count-1) > this.maxIndex)
						this.maxIndex = (this.count-1);
				}

				return outIndexAllocaton;
			}


			public void ReleaseIndex(int index)
			{
				// Release the current index in the list
				if (index >= 0)
				{
					// The released slot becomes the new head, so the next ReserveIndex returns it
					// first. A negative index is ignored.
					this.allocationIndexes[index] = this.firstFreeAllocationIndex;
					this.firstFreeAllocationIndex = index;
					this.count = this.count - 1;
				}
			}


			private void BuildIndexList(int allocatedSize)
			{
				int existingIndexesLength = (this.allocationIndexes != null) ? this.allocationIndexes.Length : 0;

				// FirstSlot needs an update
				if (this.allocationIndexes == null)
					this.firstFreeAllocationIndex = 1;
				else if (this.firstFreeAllocationIndex < 0)
					this.firstFreeAllocationIndex = existingIndexesLength;

				// Reallocate if needed!!
				int[] nextIndices = new int[allocatedSize];

				// Fill old data
				for (int i = 0; i < existingIndexesLength; ++i)
					nextIndices[i] = this.allocationIndexes[i];

				// Start the fill on the lst allocated slot
				int initSlot = (existingIndexesLength > 0) ? (existingIndexesLength-1) : 0;

				// Fill the array
				for (int i = initSlot; i < allocatedSize; ++i)
					nextIndices[i] = ((i+1) < allocatedSize) ? (i+1) : (-1);

				// push data to global member
				this.allocationIndexes = nextIndices;
			}
		};

		public override void Load(IHxFxSystem hxFxSystemManager)
		{
			base.Load(hxFxSystemManager);
			Load();
		}

		public void Load()
		{
			// Property ids are looked up once here and reused by AddEvolveParameters.
			this.floatTablePropertyNameId        = HxFxSystemManager.EvolvePart.GetStringId(this.floatTablePropertyName);
			this.gradientTablePropertyNameId     = HxFxSystemManager.EvolvePart.GetStringId(this.gradientTablePropertyName);
			this.floatBufferTablePropertyNameId  = HxFxSystemManager.EvolvePart.GetStringId(this.floatBufferTablePropertyName);

			// Setup sizes to default values if wrong values
			if (this.floatTableCount <= 0)
				this.floatTableCount = 256;
			if (this.gradientTableCount <= 0)
				this.gradientTableCount = 256;

			// Recreate buffers to fit database.
			this.CreateOrRecreateFloatTable(this.floatTableCount);
			this.CreateOrRecreateGradientTable(this.gradientTableCount);
			this.CreateOrRecreateFloatBuffers();

			// Allow a rebuild
			this.dirty = true;
		}

		public override void Unload()
		{
			// All three buffers are created together in Load, so one null test covers them.
			if (this.floatValueTableCP != null)
			{
				this.floatValueTableCP.Release();
				this.gradientValueTableCP.Release();
				this.floatBufferCP.Release();
				
				this.floatValueTableCP		= null;
				this.gradientValueTableCP	= null;
				this.floatBufferCP			= null;
				
				this.floatBufferData			= null;
				this.floatValueTableData		= null;
				this.gradientValueTableData		= null;

				// Entries are cleared first so that no slot keeps a reference to saved properties.
				for (int i = 0; i < this.tableAssociationFloatTables.Length; ++i)
					this.tableAssociationFloatTables[i] = null;
				for (int i = 0; i < this.tableAssociationGradientTables.Length; ++i)
					this.tableAssociationGradientTables[i] = null;
				this.tableAssociationFloatTables		= null;
				this.tableAssociationGradientTables		= null;

				this.fixedSizeLimitedCountAllocatorFloatTable		= null;
				this.fixedSizeLimitedCountAllocatorGradientTable	= null;
			}

			base.Unload();
		}

		public override void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
		{
			base.PreEvolve(hxFxSystemManager, globalIndexBuffer, globalFloatBuffer);

			// Update the buffer
			if (this.dirty == true)
			{
				bool updateSucceeded = false;

				// Each failed pass doubles floatBufferTableSize and recreates the buffer, then
				// packs everything again from index 2. For example, 4096 becomes 8192 and then
				// 16384 until every curve fits. The loop only ends once a pass succeeds.
				do
				{
					// Try to update the data !
					updateSucceeded = AllocAndCopyBuffer();

					// Reallocate if it has failed to fit in memory.
					if (!updateSucceeded)
					{
						// The new size is kept in the serialized field, so later recreations start
						// from the grown value.
						int oldSize = this.floatBufferTableSize;
						this.floatBufferTableSize = this.floatBufferTableSize*2;
						if (this.Verbose)
							Diagnostics.LogWarning("In {0} the dataBuffer is too small, please increase value of floatTableSize ({1}) Resized to {2}", this.name, oldSize, this.floatBufferTableSize);
						this.CreateOrRecreateFloatBuffers();
					}
				}
				while(!updateSucceeded);

				// Apply
				this.floatValueTableCP.Apply();
				this.gradientValueTableCP.Apply();
				this.floatBufferCP.Apply();

				// Reset dirty flag
				this.dirty = false;
			}
		}

		public override int ComputeNeededFlags()
		{
			return HxFxSystemComponent.ComputeNeededFlagsHelper.AnimationSettingsParameters;
		}

		public override void AddEvolveParameters(IHxFxSystem hxFxSystemManager, HxFxSystemManager.EvolvePart evolvePart)
		{
			// Setup Cp buffer
			evolvePart.SetFrontBuffer(this.floatTablePropertyNameId, this.floatTablePropertyName, this.floatValueTableCP, HxFxSystemManager.EvolvePart.SetUniformOptions.gpuReadonly);
			evolvePart.SetFrontBuffer(this.gradientTablePropertyNameId, this.gradientTablePropertyName, this.gradientValueTableCP, HxFxSystemManager.EvolvePart.SetUniformOptions.gpuReadonly);

			// Set Vector buffer
			evolvePart.SetFrontBuffer(this.floatBufferTablePropertyNameId, this.floatBufferTablePropertyName, this.floatBufferCP, HxFxSystemManager.EvolvePart.SetUniformOptions.gpuReadonly);
		}

		public void OnTableModified()
		{
			// Callers must call this after editing a registered curve or gradient; otherwise the
			// GPU keeps the old data.
			this.dirty = true;
		}

		public int ReserveIndex(HxFxEvolverMaterial.SavedPropertyFloatTable savePropertyFloatTable)
		{
			// Try to fit the float table into the table.
			if (!this.fixedSizeLimitedCountAllocatorFloatTable.CanRegister())
			{
				int oldSize = this.floatTableCount;
				int nextSize = this.floatTableCount*2;
				if (this.Verbose)
					Diagnostics.LogWarning("In {0} the float table buffer is too small and it is resized from {1} to {2}, please increase base value of floatTableCount to avoid performance hit.", this.name, oldSize, nextSize);
				this.CreateOrRecreateFloatTable(nextSize);
			}

			// Get an empty spot
			int outIndex = this.fixedSizeLimitedCountAllocatorFloatTable.ReserveIndex();

			// if valid, fill table
			if (outIndex > 0)
			{
				// Store the reference into the buffer
				this.tableAssociationFloatTables[outIndex] = savePropertyFloatTable;

				// request an update
				this.dirty = true;
			}

			return outIndex;
		}

		public int ReserveIndex(HxFxEvolverMaterial.SavedPropertyGradientTable savePropertyGradientTable)
		{
			// Try to fit the float table into the table.
			if (!this.fixedSizeLimitedCountAllocatorGradientTable.CanRegister())
			{
				int oldSize = this.gradientTableCount;
				int nextSize = this.gradientTableCount*2;
				if (this.Verbose)
					Diagnostics.LogWarning("In {0} the gradient table buffer is too small and it is resized from {1} to {2}, please increase base value of gradientTableCount to avoid performance hit.", this.name, oldSize, nextSize);
				this.CreateOrRecreateGradientTable(nextSize);
			}

			// Get an empty spot
			int outIndex = this.fixedSizeLimitedCountAllocatorGradientTable.ReserveIndex();

			// if valid, fill table
			if (outIndex > 0)
			{
				// Store the reference into the buffer
				this.tableAssociationGradientTables[outIndex] = savePropertyGradientTable;

				// request an update
				this.dirty = true;
			}

			return outIndex;
		}

		private void CreateOrRecreateFloatTable(int nextFloatTableCount)
		{
			// Store the current size
			this.floatTableCount = nextFloatTableCount;

			// Create the CP buffer ;)
			HxFxRWBuffer<FloatValueTable> newFloatTableCP = new HxFxRWBuffer<FloatValueTable>("FloatValueTableCP", nextFloatTableCount, FloatValueTable.DefaultValue(), HxFxRwBufferOption.CPUWritable, 64);
			// The old CPU contents are copied into the new buffer before the old one is released,
			// so existing table entries survive a resize.
			newFloatTableCP.Create(false);

			// Fill the buffer with old contents
			{
				// Fetch the write cpu
				FloatValueTable[] writeBuffer = newFloatTableCP.WriteContent;

				// Fetch the length of old buffer
				int oldTableLength = ((this.floatValueTableData != null) ? this.floatValueTableData.Length : 0);

				// Fetch the number of element...
				int countElement = oldTableLength;

				// Copy content
				for (int i = 0; i < countElement; ++i)
					writeBuffer[i] = this.floatValueTableData[i];
			}

			// Release the existing buffer to prevent leaks !
			if (this.floatValueTableCP != null)
			{
				this.floatValueTableCP.Release();
				this.floatValueTableCP = null;
				// floatValueTableData is cleared here because it belongs to the released buffer;
				// it is repointed to the new WriteContent just below.
				this.floatValueTableData = null;
			}

			// register new CP buffer
			this.floatValueTableCP = newFloatTableCP;

			// update write buffer
			this.floatValueTableData = this.floatValueTableCP.WriteContent;

			// Apply
			this.floatValueTableCP.Apply();

			// Resize the bank associated table
			HxFxEvolverMaterial.SavedPropertyFloatTable[] savedPropertyFloatTables = new HxFxEvolverMaterial.SavedPropertyFloatTable[this.floatTableCount];
			{
				// Fetch the length of old buffer
				int oldAssociationTableLength = ((this.tableAssociationFloatTables != null) ? this.tableAssociationFloatTables.Length : 0);

				// Fetch the number of element...
				int countElement = oldAssociationTableLength;

				// Copy content
				for (int i = 0; i < countElement; ++i)
					savedPropertyFloatTables[i] = this.tableAssociationFloatTables[i];
			}
			// The association array must match floatTableCount, because reserved indexes go up to
			// the new size.
			this.tableAssociationFloatTables = savedPropertyFloatTables;

			// Rebuild Linked List
			if (this.fixedSizeLimitedCountAllocatorFloatTable == null)
			{
				this.fixedSizeLimitedCountAllocatorFloatTable = new FixedSizeLimitedCountAllocator("FloatTable", this.floatTableCount);
			}
			else
			{
				// Grow keeps existing links and reservations and extends the list to the new
				// count.
				this.fixedSizeLimitedCountAllocatorFloatTable.Grow(this.floatTableCount);
			}
		}

		private void CreateOrRecreateGradientTable(int nextGradientTableCount)
		{
			// Store the current size
			this.gradientTableCount = nextGradientTableCount;

			// Create the CP buffer ;)
			HxFxRWBuffer<GradientValueTable> newGradientValueTableCP = new HxFxRWBuffer<GradientValueTable>("GradientValueTable", nextGradientTableCount, GradientValueTable.DefaultValue(), HxFxRwBufferOption.CPUWritable, 64);
			newGradientValueTableCP.Create(false);

			// Fill the buffer with old contents
			{
				// Fetch the write cpu
				GradientValueTable[] writeBuffer = newGradientValueTableCP.WriteContent;

				// Fetch the length of old buffer
				int oldTableLength = ((this.gradientValueTableData != null) ? this.gradientValueTableData.Length : 0);

				// Fetch the number of element...
				int countElement = oldTableLength;

				// Copy content
				for (int i = 0; i < countElement; ++i)
					writeBuffer[i] = this.gradientValueTableData[i];
			}

			// Release the existing buffer to prevent leaks !
			if (this.gradientValueTableCP != null)
			{
				this.gradientValueTableCP.Release();
				this.gradientValueTableCP = null;
				// Cleared because the array belongs to the released buffer; repointed just below.
				this.gradientValueTableData = null;
			}

			// register new CP buffer
			this.gradientValueTableCP = newGradientValueTableCP;

			// update write buffer
			this.gradientValueTableData = this.gradientValueTableCP.WriteContent;

			// Apply
			this.gradientValueTableCP.Apply();

			// Resize the bank associated table
			HxFxEvolverMaterial.SavedPropertyGradientTable[] savePropertyGradientTables = new HxFxEvolverMaterial.SavedPropertyGradientTable[this.gradientTableCount];
			{
				// Fetch the length of old buffer
				int oldAssociationTableLength = ((this.tableAssociationGradientTables != null) ? this.tableAssociationGradientTables.Length : 0);

				// Fetch the number of element...
				int countElement = oldAssociationTableLength;

				// Copy content
				for (int i = 0; i < countElement; ++i)
					savePropertyGradientTables[i] = this.tableAssociationGradientTables[i];
			}
			this.tableAssociationGradientTables = savePropertyGradientTables;

			// Rebuild Linked List
			if (this.fixedSizeLimitedCountAllocatorGradientTable == null)
			{
				this.fixedSizeLimitedCountAllocatorGradientTable = new FixedSizeLimitedCountAllocator("GradientTable", this.gradientTableCount);
			}
			else
			{
				// Grow keeps existing links and reservations and extends the list to the new
				// count.
				this.fixedSizeLimitedCountAllocatorGradientTable.Grow(this.gradientTableCount);
			}
		}

		private bool AllocAndCopyBuffer()
		{
			///////////////////////////////////////////////////////////////////////
			// !! First cell do not exist, it corresponds to the NoAnimation type !!
			// So, let's make up some values.
			///////////////////////////////////////////////////////////////////////
			this.floatBufferData[0] = new Vector4(0.0f, 1.0f, 0.0f, 0.0f);
			// Cells 0 and 1 are filled every pass, so curve data always starts at index 2. A table
			// whose TableIndex stays 0 with size 2 therefore reads these two fixed keys.
			this.floatBufferData[1] = new Vector4(1.0f, 1.0f, 0.0f, 0.0f);
			// Float tables are packed first and gradients follow in the same buffer. A failed pass
			// restarts from here, so nothing from a partial write is kept.
			int currentIndex = 2;

			// Process all floats
			bool outSucceeded = AllocAndCopyBufferFloatTable(ref currentIndex);
			if (!outSucceeded)
				return false;

			// Process all Gradients
			outSucceeded = AllocAndCopyBufferGradientTable(ref currentIndex);
			if (!outSucceeded)
				return false;

			return true;
		}

		private bool AllocAndCopyBufferFloatTable(ref int currentIndex)
		{
			for (int i = 0; i < this.tableAssociationFloatTables.Length; ++i)
			{
				HxFxEvolverMaterial.SavedPropertyFloatTable savedPropTable = this.tableAssociationFloatTables[i];

				// The existing entry is read first, so fields not set below keep their previous
				// values.
				FloatValueTable outTable = this.floatValueTableData[i];

				if (savedPropTable != null)
				{
					outTable.TableType          = savedPropTable.TableType;
					outTable.Value              = savedPropTable.Value;
					outTable.OtherValue         = savedPropTable.OtherValue;
					// Size 2 with index 0 points at the two fixed cells written in
					// AllocAndCopyBuffer. These values stay when the type has no curve or the
					// curve is null.
					outTable.TableSize          = 2;
					outTable.TableIndex         = 0;
					outTable.TimeModifier       = savedPropTable.TimeModifier;
					outTable.OtherTableSize     = 2;
					outTable.OtherTableIndex    = 0;

					if (savedPropTable.Curve != null)
					{
						if (savedPropTable.TableType == AnimationSettings.AnimationType.AnimationCurve
							|| savedPropTable.TableType == AnimationSettings.AnimationType.ModulateCurve
							|| savedPropTable.TableType == AnimationSettings.AnimationType.RandomBetweenTwoCurves)
						{
							int startIndex = currentIndex;
							bool succeeded = AddToFloatBuffer(ref currentIndex, savedPropTable.Curve);
							if (!succeeded)
								return false;

							// The size is the number of keyframes written, one Vector4 each
							// holding (time, value, inTangent, outTangent).
							outTable.TableSize  = currentIndex - startIndex;
							outTable.TableIndex = startIndex;
						}
					}

					// Add second curve.
					if (savedPropTable.OtherCurve != null && savedPropTable.TableType == AnimationSettings.AnimationType.RandomBetweenTwoCurves)
					{
						int startIndex = currentIndex;
						bool succeeded = AddToFloatBuffer(ref currentIndex, savedPropTable.OtherCurve);
						if (!succeeded)
							return false;

						outTable.OtherTableSize  = currentIndex - startIndex;
						outTable.OtherTableIndex = startIndex;
					}
				}
				else
				{
					// An empty slot is reset to the constant default, so a released slot uploads
					// no stale curve.
					outTable = FloatValueTable.DefaultValue();
				}

				// Copy result back !
				this.floatValueTableData[i] = outTable;
			}

			return true;
		}

		private bool AllocAndCopyBufferGradientTable(ref int currentIndex)
		{
			for (int i = 0; i < this.tableAssociationGradientTables.Length; ++i)
			{
				HxFxEvolverMaterial.SavedPropertyGradientTable savedPropTable = this.tableAssociationGradientTables[i];

				// The existing entry is read first, so fields not set below keep their previous
				// values.
				GradientValueTable outTable = this.gradientValueTableData[i];
				if (savedPropTable != null)
				{
					outTable.TableType				= savedPropTable.TableType;
					outTable.Value					= new Vector4(savedPropTable.Value.r, savedPropTable.Value.g, savedPropTable.Value.b, savedPropTable.Value.a);
					outTable.OtherValue				= new Vector4(savedPropTable.OtherValue.r, savedPropTable.OtherValue.g, savedPropTable.OtherValue.b, savedPropTable.OtherValue.a);
					// Same fallback to the two fixed cells, used when no gradient keys are packed.
					outTable.AlphaTableSize			= 2;
					outTable.ColorTableSize			= 2;
					outTable.TableIndex				= 0;
					outTable.OtherAlphaTableSize	= 2;
					outTable.OtherColorTableSize	= 2;
					outTable.OtherTableIndex		= 0;

					if (savedPropTable.Gradient != null)
					{
						if (savedPropTable.TableType == AnimationSettings.AnimationType.GradientCurve || savedPropTable.TableType == AnimationSettings.AnimationType.RandomBetweenTwoGradients)
						{
							int startIndex = currentIndex;
							bool succeeded = AddToFloatBuffer(ref currentIndex, savedPropTable.Gradient.alphaKeys);
							// Alpha keys are written first, starting at startIndex.
							outTable.AlphaTableSize = currentIndex - startIndex;
							if (!succeeded)
								return false;
							succeeded = AddToFloatBuffer(ref currentIndex, savedPropTable.Gradient.colorKeys);
							// ColorTableSize is measured from the same startIndex, so it counts
							// alpha and colour keys together. For example, 3 alpha keys and 4
							// colour keys from index 10 give AlphaTableSize 3 and ColorTableSize
							// 7.
							outTable.ColorTableSize = currentIndex - startIndex;
							if (!succeeded)
								return false;
							outTable.TableIndex = startIndex;
						}
					}
						
					// Add second curve.
					if (savedPropTable.OtherGradient != null && savedPropTable.TableType == AnimationSettings.AnimationType.RandomBetweenTwoGradients)
					{
						int startIndex = currentIndex;
						bool succeeded = AddToFloatBuffer(ref currentIndex, savedPropTable.OtherGradient.alphaKeys);
						outTable.OtherAlphaTableSize = currentIndex - startIndex;
						if (!succeeded)
							return false;
						succeeded = AddToFloatBuffer(ref currentIndex, savedPropTable.OtherGradient.colorKeys);
						// As above, this count includes the alpha keys of the second gradient.
						outTable.OtherColorTableSize = currentIndex - startIndex;
						if (!succeeded)
							return false;
						outTable.OtherTableIndex = startIndex;
					}
				}
				else
				{
					outTable = GradientValueTable.DefaultValue();
				}

				// Copy
				this.gradientValueTableData[i] = outTable;
			}

			return true;
		}

		private bool AddToFloatBuffer(ref int currentIndex, AnimationCurve curve)
		{
			// Check if we write pass the end of table
			if ((currentIndex + curve.length) < this.floatBufferData.Length)
			{
				for (int i = 0; i < curve.length; ++i)
				{
					Keyframe keyframe = curve.keys[i];
					this.floatBufferData[currentIndex] = new Vector4(keyframe.time, keyframe.value, keyframe.inTangent, keyframe.outTangent);
					currentIndex++;
				}
				return true;
			}
			return false;
		}

		private bool AddToFloatBuffer(ref int currentIndex, GradientAlphaKey[] keys)
		{
			// Check if we write pass the end of table
			if ((currentIndex + keys.Length) < this.floatBufferData.Length)
			{
				for (int i = 0; i < keys.Length; ++i)
				{
					GradientAlphaKey key = keys[i];
					this.floatBufferData[currentIndex] = new Vector4(key.time, key.alpha, 0.0f, 0.0f);
					currentIndex++;
				}
				return true;
			}
			return false;
		}

		private bool AddToFloatBuffer(ref int currentIndex, GradientColorKey[] keys)
		{
			// Check if we write pass the end of table
			if ((currentIndex + keys.Length) < this.floatBufferData.Length)
			{
				for (int i = 0; i < keys.Length; ++i)
				{
					GradientColorKey key = keys[i];
					this.floatBufferData[currentIndex] = new Vector4(key.time, key.color.r, key.color.g, key.color.b);
					currentIndex++;
				}
				return true;
			}
			return false;
		}

		private void CreateOrRecreateFloatBuffers()
		{
			// Release the existing buffer to prevent leaks !
			if (this.floatBufferCP != null)
			{
				this.floatBufferCP.Release();
				this.floatBufferCP = null;
				// The CPU array belongs to the released buffer, so AllocAndCopyBuffer must write
				// into the new WriteContent.
				this.floatBufferData = null;
			}

			// Create the CP buffer ;)
			this.floatBufferCP = new HxFxRWBuffer<Vector4>("FloatBufferCP", this.floatBufferTableSize, Vector4.zero, HxFxRwBufferOption.CPUWritable, 64);
			this.floatBufferCP.Create(true);

			// Get the cpu buffer to update data.
			this.floatBufferData = this.floatBufferCP.WriteContent;
		}
	};
};
