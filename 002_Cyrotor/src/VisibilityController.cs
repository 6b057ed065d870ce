/*
 * Keeps a fog-of-war distance field for each major empire. Each field is a Resolution by
 * Resolution byte grid in which about 128 marks the edge of explored space. On the hosting side it
 * also recomputes which entities each empire can see. BindServices wires the repository and
 * player-controller events. Load builds the empire arrays and reads the fields from the archive,
 * and OnGalaxyLoaded enables the per-frame Update. Each frame, dirty vision entities stamp shapes
 * into their empire's field. When hosting, pending empire bits in NeedRefreshBits also drive
 * RefreshVisibility, whose layer changes are batched into an OrderUpdateVisibility and posted
 * through the server player controller at most every half second.
 */
#region References

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.UI;
using Cyrotor.Unity.Session;

using UnityEngine;

using Cyrotor.Unity.Debug;

using Debug = Cyrotor.Unity.Debug;

#endregion

/// <summary>
/// The four entity lists below are filled by repository change events and emptied in Releasing.
/// visibleEntities and entityVisibilities must stay index-aligned, because RefreshVisibility reads
/// both by the same index.
/// </summary>
public class VisibilityController : GameAncillary, IVisibilityService, IDumpable
{
	#region Service Registration

	/// <summary>
	/// Each BindService yield waits until its service resolves and then stores it. The event
	/// subscriptions come after all three yields because they dereference both repository services.
	/// IVisibilityService is published only once this wiring is done.
	/// </summary>
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		yield return this.BindService<ISessionService>((ISessionService sessionService) =>
		{
			// Read once at bind time; this decides whether Update runs ServerUpdate in addition to
			// ClientUpdate.
			this.isHosting = sessionService.Session.IsHosting;
		});
		yield return this.BindService<IGameEntityRepositoryService>((IGameEntityRepositoryService service) =>
		{
			this.gameEntityRepositoryService = service;
		});
		yield return this.BindService<IPlayerControllerRepositoryService>((IPlayerControllerRepositoryService service) =>
		{
			this.playerControllerRepositoryService = service;
		});

		this.gameEntityRepositoryService.GameEntityRepositoryChange += this.GameEntityRepositoryService_GameEntityRepositoryChange;
		this.playerControllerRepositoryService.ActivePlayerControllerChange += this.PlayerControllerRepositoryService_ActivePlayerControllerChange;

		serviceContainer.AddService<IVisibilityService>(this);
		yield break;
	}

	/// <summary>
	/// Only withdraws the service here; the repository and diplomacy event handlers are detached in
	/// Releasing.
	/// </summary>
	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<IVisibilityService>();
	}

	#endregion

	#region Serialization

	/// <summary>
	/// Gets the fog of war distance field associated with the empire.
	/// Length: Resolution * Resolution, pixel format A8 (1 byte / pixel).
	/// Value DistanceField >= 128: Exploration >= Scouted
	/// </summary>
	public byte[] GetFogOfWarDistanceField(Empire empire)
	{
		// A null empire throws before the field array is touched, so callers get an argument error
		// rather than a null reference.
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}

		Game.AssertNotNull(this.fogOfWarDistanceFieldByEmpire);
		// Indexed by Empire.Index, and the outer array holds one slot per fog-of-war empire. The
		// live array is returned, so any write by the caller changes the stored field.
		return this.fogOfWarDistanceFieldByEmpire[empire.Index];
	}

	/// <summary>
	/// Stored as a single byte in the format archive entry. When that entry is absent the value
	/// stays Default, which is read exactly like Alpha8.
	/// </summary>
	private enum FogOfWarSerializationTextureFormat : byte
	{
		Default = 0,
		Alpha8 = 1,
		RGB24 = 2,
	}

	/// <summary>
	/// Rebuilds fogOfWarDistanceFieldByEmpire from archive entries, then derives GalaxyBounds,
	/// caseSize and distanceFieldRange from the galaxy size. With a null archive or missing
	/// entries, a field keeps its freshly allocated zeros, meaning nothing explored. Requires
	/// fogOfWarEmpires and galaxy to be set beforehand.
	/// </summary>
	private void LoadFogOfWar(Archive archive)
	{
		// Used only as the decode target for the stored PNG images; its pixels are read back as
		// Color32 after each LoadImage.
		Texture2D texture2D = new Texture2D(VisibilityController.Resolution, VisibilityController.Resolution, TextureFormat.RGBA32, false);

		this.fogOfWarDistanceFieldByEmpire = new byte[this.fogOfWarEmpires.Length][];
		int length = VisibilityController.Resolution * VisibilityController.Resolution;

		VisibilityController.FogOfWarSerializationTextureFormat format = VisibilityController.FogOfWarSerializationTextureFormat.Default;
		MemoryStream memoryStream;
		// The format tag is the first byte of its entry; without the entry the Alpha8 path is
		// taken.
		if (archive != null && archive.TryGet(VisibilityController.FogOfWarTextureFormatFileName, out memoryStream))
		{
			format = (VisibilityController.FogOfWarSerializationTextureFormat)(byte)memoryStream.ReadByte();
		}

		Diagnostics.Log("Fog of war texture format: {0}.", new object[]
		{
			format,
		});
		switch (format)
		{
			case VisibilityController.FogOfWarSerializationTextureFormat.Default:
			case VisibilityController.FogOfWarSerializationTextureFormat.Alpha8:
				// One image per empire, with entries named by that empire's index.
				for (int i = 0; i < this.fogOfWarEmpires.Length; i++)
				{
					this.fogOfWarDistanceFieldByEmpire[i] = new byte[length];
					byte[] distanceField = this.fogOfWarDistanceFieldByEmpire[i];
					MemoryStream fieldStream;
					if (archive != null && archive.TryGet(string.Format(VisibilityController.FogOfWarDistanceFieldFileName, i), out fieldStream))
					{
						// The entry holds encoded PNG bytes. They are read into distanceField,
						// which serves only as input to LoadImage, and the same array is then
						// overwritten with the decoded values.
						fieldStream.Read(distanceField, 0, length);
						texture2D.LoadImage(distanceField);
						Color32[] pixels = texture2D.GetPixels32();
						for (int j = 0; j < pixels.Length; j++)
						{
							// The Alpha8 save writes the value into all four channels, so the
							// alpha channel alone recovers the field.
							distanceField[j] = pixels[j].a;
						}
					}
				}
				break;

			case VisibilityController.FogOfWarSerializationTextureFormat.RGB24:
				for (int k = 0; k < this.fogOfWarEmpires.Length; k++)
				{
					this.fogOfWarDistanceFieldByEmpire[k] = new byte[length];
				}
				// Images are grouped three empires each, and entries are named by the first index
				// of the group (0, 3, 6, ...), matching SaveFogOfWar_RGB24.
				for (int l = 0; l < this.empires.Length; l += 3)
				{
					Array.Clear(this.buffer, 0, this.buffer.Length);
					MemoryStream packedFieldStream;
					if (archive != null && archive.TryGet(string.Format(VisibilityController.FogOfWarDistanceFieldFileName, l), out packedFieldStream))
					{
						packedFieldStream.Read(this.byteBuffer, 0, length);
						texture2D.LoadImage(this.byteBuffer);
						Color32[] packedPixels = texture2D.GetPixels32();
						for (int m = 0; m < packedPixels.Length; m++)
						{
							// Each RGB24 image carries three empires, one per colour channel. Here
							// the channels are unpacked back to bytes. Example: r=200, g=10, b=0
							// gives packedValue = 200 | 10 << 8 = 2760, so empire l gets 200, empire l+1
							// gets 10 and empire l+2 gets 0.
							int packedValue = packedPixels[m].r | packedPixels[m].g << 8 | packedPixels[m].b << 16;
							// The bound on l + n drops channels past the last empire. With four
							// empires, for example, the second image fills only empire 3, from its
							// red channel.
							for (int n = 0; n < 3 && l + n < this.fogOfWarEmpires.Length; n++)
							{
								this.fogOfWarDistanceFieldByEmpire[l + n][m] = (byte)(packedValue >> 8 * n & 0xff);
							}
						}
					}
				}
				break;

			default:
				// An unknown tag byte stops the load with an exception rather than leaving the
				// fields empty.
				throw new ArgumentOutOfRangeException(format.ToString());
		}

		Game.AssertNotNull(this.galaxy);
		// Builds a rectangle centred on the origin that covers 2.5 times the galaxy's x and z
		// extent. For a galaxy size of x=200, z=100 it starts at (-250, -125) and measures 500 by
		// 250.
		this.GalaxyBounds = new Rect(
			this.galaxy.Size.x / -2f * VisibilityController.GalaxyBoundsScaleFactor,
			this.galaxy.Size.z / -2f * VisibilityController.GalaxyBoundsScaleFactor,
			this.galaxy.Size.x * VisibilityController.GalaxyBoundsScaleFactor,
			this.galaxy.Size.z * VisibilityController.GalaxyBoundsScaleFactor);
		// caseSize is the world size of one pixel. With the example above it is 500/512 ≈ 0.977 by
		// 250/512 ≈ 0.488.
		this.caseSize = this.GalaxyBounds.size / Resolution;
		// The pixel diagonal times SpreadFactor gives the world distance mapped to half the byte
		// range. With the example: sqrt(0.977² + 0.488²) ≈ 1.09.
		this.distanceFieldRange = this.caseSize.magnitude * VisibilityController.SpreadFactor;
	}

	/// <summary>
	/// The images and the format byte written here must agree with what LoadFogOfWar reads back for
	/// the same tag.
	/// </summary>
	private void SaveFogOfWar(IArchiveJobData archiveJobData, FogOfWarSerializationTextureFormat format)
	{
		switch (format)
		{
			case VisibilityController.FogOfWarSerializationTextureFormat.Default:
			case VisibilityController.FogOfWarSerializationTextureFormat.Alpha8:
				this.SaveFogOfWar_Alpha8(archiveJobData);
				break;

			case VisibilityController.FogOfWarSerializationTextureFormat.RGB24:
				this.SaveFogOfWar_RGB24(archiveJobData);
				break;

			default:
				throw new ArgumentOutOfRangeException("format", format, null);
		}
	}

	/// <summary>
	/// Packs three empires into one RGB24 PNG: empire i in red, i+1 in green and i+2 in blue, with
	/// alpha forced to 255. The buffer, colorBuffer and textureRGB24 members are reused for every
	/// group.
	/// </summary>
	private void SaveFogOfWar_RGB24(IArchiveJobData archiveJobData)
	{
		using(new UnityProfilerSample("SaveFogOfWar"))
		{
			int length = VisibilityController.Resolution * VisibilityController.Resolution;

			for (int i = 0; i < this.fogOfWarEmpires.Length; i += 3)
			{
				using(new UnityProfilerSample("BufferOperations"))
				{
					// Packing ORs into buffer, so without this clear the previous group's values
					// would bleed into the current image.
					Array.Clear(this.buffer, 0, this.buffer.Length);

					for(int j = 0; j < 3 && (i + j) < this.fogOfWarEmpires.Length; ++j)
					{
						int empireIndex = i + j;
						byte[] distanceField = this.fogOfWarDistanceFieldByEmpire[empireIndex];

						for (int l = 0; l < length; l++)
						{
							byte b = distanceField[l];
							// Each empire gets its own 8-bit lane: j=0 uses bits 0–7, j=1 bits
							// 8–15 and j=2 bits 16–23. Bytes 200, 10 and 0, for example, pack to
							// 200 | 2560 = 2760.
							this.buffer[l] |= b << 8 * j;
						}
					}

					for (int k = 0; k < length; k++)
					{
						// Splits the lanes back into the red, green and blue channels of the
						// pixel.
						this.colorBuffer[k] = new Color32((byte)(this.buffer[k] & 0xff), (byte)(this.buffer[k] >> 8 & 0xff), (byte)(this.buffer[k] >> 16 & 0xff), 0xff);
					}
				}

				byte[] png = null;
				this.textureRGB24.SetPixels32(this.colorBuffer);
				using(new UnityProfilerSample("EncodeToPNG"))
				{
					png = this.textureRGB24.EncodeToPNG();
				}
				MemoryStream memoryStream = archiveJobData.GetStream();
				memoryStream.Write(png, 0, png.Length);
				// Named by the group's first empire index, which is the name the RGB24 load branch
				// looks up.
				archiveJobData.AddOperation(string.Format(VisibilityController.FogOfWarDistanceFieldFileName, i), memoryStream);
			}

			MemoryStream formatStream = archiveJobData.GetStream();
			formatStream.WriteByte((byte)VisibilityController.FogOfWarSerializationTextureFormat.RGB24);
			// The tag entry is written once, after all images, so a later load decodes them as
			// RGB24.
			archiveJobData.AddOperation(VisibilityController.FogOfWarTextureFormatFileName, formatStream);
		}
	}

	/// <summary>
	/// Writes one PNG per empire with the value copied into every channel; the matching load reads
	/// only the alpha channel.
	/// </summary>
	private void SaveFogOfWar_Alpha8(IArchiveJobData archiveJobData)
	{
		using(new UnityProfilerSample("SaveFogOfWar"))
		{
			int length = VisibilityController.Resolution * VisibilityController.Resolution;

			for (int i = 0; i < this.fogOfWarEmpires.Length; i++)
			{
				byte[] distanceField = this.fogOfWarDistanceFieldByEmpire[i];
				for (int j = 0; j < length; j++)
				{
					byte b = distanceField[j];
					this.colorBuffer[j] = new Color32(b, b, b, b);
				}

				byte[] png = null;
				using(new UnityProfilerSample("SetPixels32"))
				{
					this.textureAlpha8.SetPixels32(this.colorBuffer);
				}
				using(new UnityProfilerSample("EncodeToPNG"))
				{
					png = this.textureAlpha8.EncodeToPNG();
				}

				// The stream comes from the archive job data, and AddOperation registers it under
				// the entry name.
				MemoryStream memoryStream = archiveJobData.GetStream();
				memoryStream.Write(png, 0, png.Length);
				archiveJobData.AddOperation(string.Format(VisibilityController.FogOfWarDistanceFieldFileName, i), memoryStream);
			}

			MemoryStream formatStream = archiveJobData.GetStream();
			formatStream.WriteByte((byte)VisibilityController.FogOfWarSerializationTextureFormat.Alpha8);
			archiveJobData.AddOperation(VisibilityController.FogOfWarTextureFormatFileName, formatStream);
		}
	}

	#endregion
	#region Fog Of War

	/// <summary>
	/// Forcibly refreshes the fog of war of the specified empire, the fog of war texture maybe subsequently modified by the <see cref="AddCircle" /> and <see cref="AddCapsule" /> methods.
	/// </summary>
	/// <param name="fogOfWarProviderEntity"></param>
	public void ForceRefreshFogOfWar(IFogOfWarProviderEntity fogOfWarProviderEntity)
	{
		// Follows the same rules as RefreshFogOfWar: a null entity throws, non-major empires are
		// skipped, and the entity's FogOfWarDirty flag is cleared in both cases.
		this.RefreshFogOfWar(fogOfWarProviderEntity);
	}

	public void RevealBetween(Vector2 center0, Vector2 center1, float radius, Empire empire)
	{
		// Only major empires own fog-of-war fields, so any other empire is ignored.
		if(!(empire is MajorEmpire))
		{
			return;
		}

		// The gameplay field is always updated. The renderer copy and the revision change only
		// when the empire belongs to the local active player.
		this.AddCapsule(center0, center1, radius, empire.Index);

		PlayerController activePlayerController = Gui.GetActivePlayerController();
		if (activePlayerController != null && empire == activePlayerController.Empire)
		{
			// When no renderer service is registered, only the gameplay field changes.
			IFOWRendererService fowService = Cyrotor.Unity.Framework.Services.GetService<IFOWRendererService>();
			if (fowService != null)
			{
				fowService.AddCapsule(center0, center1, radius);
			}

			// Bumped only when the local player's empire was revealed.
			++this.VisibilityRevision;
		}
	}

	public void RevealAround(Vector2 center, float radius, Cyrotor.Unity.Game.Empire empire)
	{
		if (!(empire is MajorEmpire))
		{
			return;
		}

		// Delegates to the index overload, which adds its own range check.
		RevealAround(center, radius, empire.Index);
	}

	public void RevealAround(Vector2 center, float radius, int empireIndex)
	{
		// Out-of-range indices return silently here, unlike CombineFogOfWar, which throws.
		if (empireIndex < 0 || empireIndex >= this.fogOfWarEmpires.Length)
		{
			return;
		}
		
		this.AddCircle(center, radius, empireIndex);

		PlayerController activePlayerController = Gui.GetActivePlayerController();
		if (activePlayerController != null && empireIndex == activePlayerController.Empire.Index)
		{
			IFOWRendererService fowService = Cyrotor.Unity.Framework.Services.GetService<IFOWRendererService>();
			if (fowService != null)
			{
				fowService.AddCircle(center, radius);
			}

			++this.VisibilityRevision;
		}
	}

	/// <summary>
	/// Adds the content of the fog of war of the empire providerEmpire to the fog of war of the empire targetEmpire.
	/// </summary>
	public void CombineFogOfWar(int providerEmpireIndex, int receiverEmpireIndex)
	{
		// Merging an empire into itself is logged as a warning and changes nothing; out-of-range
		// indices throw.
		if (providerEmpireIndex == receiverEmpireIndex)
		{
			Game.LogWarning("CombineFogOfWar requires 2 distinct empires", new object[0]);
			return;
		}

		if (providerEmpireIndex >= this.fogOfWarEmpires.Length || providerEmpireIndex < 0)
		{
			throw new ArgumentException("providerEmpireIndex");
		}

		if (receiverEmpireIndex >= this.fogOfWarEmpires.Length || receiverEmpireIndex < 0)
		{
			throw new ArgumentException("receiverEmpireIndex");
		}

		byte[] source = this.fogOfWarDistanceFieldByEmpire[providerEmpireIndex];
		byte[] destination = this.fogOfWarDistanceFieldByEmpire[receiverEmpireIndex];

		// Takes the per-pixel maximum, so the receiver never loses exploration. Source 180 over
		// destination 90 gives 180, while source 40 over destination 90 keeps 90.
		for (int i = 0; i < source.Length && i < destination.Length; i++)
		{
			if (source[i] > destination[i])
			{
				destination[i] = source[i];
			}
		}

		// For the local receiver the renderer reloads the whole field from gameplay data instead
		// of adding a shape, since the merged area has no simple outline.
		if (this.playerControllerRepositoryService.ActivePlayerController != null && receiverEmpireIndex == this.playerControllerRepositoryService.ActivePlayerController.Empire.Index)
		{
			IFOWRendererService ifowMonoBehaviourService = Cyrotor.Unity.Framework.Services.GetService<IFOWRendererService>();
			if (ifowMonoBehaviourService != null)
			{
				ifowMonoBehaviourService.RefreshFogOfWarFromGameplayData(this.fogOfWarEmpires[receiverEmpireIndex]);
			}
		}

		// Unlike the reveal methods, the revision is bumped whether or not the receiver is the
		// local empire.
		++this.VisibilityRevision;
	}

	/// <summary>
	/// Tests whether or not the given position is explored given the relevant empire.
	/// </summary>
	public bool IsExplored(Empire empire, GalaxyPosition galaxyPosition)
	{
		// An offset of zero tests against the fog edge itself.
		return this.IsExplored(empire, galaxyPosition, 0);
	}

	/// <summary>
	/// Samples the empire's field bilinearly at the position and compares the result against a
	/// threshold near 128, shifted by the given offset.
	/// </summary>
	public bool IsExplored(Empire empire, GalaxyPosition galaxyPosition, float signedDistanceFromFogOfWar)
	{
		if (empire == null)
		{
			throw new ArgumentNullException("empire");
		}

		Game.AssertNotNull(this.fogOfWarDistanceFieldByEmpire);
		byte[] fogOfWarDistanceField = this.fogOfWarDistanceFieldByEmpire[empire.Index];

		Vector2 position = (Vector2)galaxyPosition;
		
		// Pixel centres sit half a pixel inside GalaxyBounds.position, which is the same grid
		// AddCircle and AddCapsule evaluate.
		Vector2 galaxyBoundsPosition = this.GalaxyBounds.position + this.caseSize * 0.5f;
		Vector2 relativePosition = position - galaxyBoundsPosition;
																		   
		// The floor gives the lower-left pixel of the 2×2 neighbourhood that is blended, clamped
		// into the range 0 to Resolution.
		int xFloor = Mathf.Clamp(Mathf.FloorToInt(relativePosition.x / this.caseSize.x), 0, VisibilityController.Resolution);
		int yFloor = Mathf.Clamp(Mathf.FloorToInt(relativePosition.y / this.caseSize.y), 0, VisibilityController.Resolution);
		Vector2 bounds0 = new Vector2(this.caseSize.x * xFloor, this.caseSize.y * yFloor) + galaxyBoundsPosition;
		Vector2 bounds1 = new Vector2(this.caseSize.x * (xFloor + 1), this.caseSize.y * (yFloor + 1)) + galaxyBoundsPosition;

		// These ratios give the position inside the cell, 0 at bounds0 and 1 at bounds1, and serve
		// as the blend weights.
		float xRatio = (position.x - bounds0.x) / (bounds1.x - bounds0.x);
		float yRatio = (position.y - bounds0.y) / (bounds1.y - bounds0.y);
		// Row-major layout, index = x + y * Resolution, the same as AddCircle and AddCapsule.
		byte value00 = fogOfWarDistanceField[xFloor + (yFloor * VisibilityController.Resolution)];
		byte value01 = fogOfWarDistanceField[xFloor + ((yFloor + 1) * VisibilityController.Resolution)];
		byte value10 = fogOfWarDistanceField[xFloor + 1 + (yFloor * VisibilityController.Resolution)];
		byte value11 = fogOfWarDistanceField[xFloor + 1 + ((yFloor + 1) * VisibilityController.Resolution)];
		float interpolateX0 = value00 + xRatio * (value10 - value00);
		float interpolateX1 = value01 + xRatio * (value11 - value01);
		// Blends along x on both rows, then along y between the two results.
		float interpolateY = interpolateX0 + yRatio * (interpolateX1 - interpolateX0);

		// The field stores 255 * (0.5 * d / range + 0.5), so about 128 means d = 0. A positive
		// offset s lowers the threshold, accepting points up to s outside the edge, and
		// ErrorMargin lowers it by a further 6.4. With offset 0 the limit is 121.6; with an offset
		// of half of distanceFieldRange it is 64 − 6.4 = 57.6.
		float isExploredLimit = 128f * (1f - signedDistanceFromFogOfWar / this.distanceFieldRange) - VisibilityController.ErrorMargin * 128f;
		return interpolateY >= isExploredLimit;
	}

	/// <summary>
	/// Stamps a capsule, the segment from center0 to center1 widened by radius, into one field. It
	/// keeps the per-pixel maximum, so exploration only grows. The caller must pass a valid empire
	/// index.
	/// </summary>
	private void AddCapsule(Vector2 center0, Vector2 center1, float radius, int empireIndex)
	{
		// A zero or negative radius reveals nothing.
		if(radius <= float.Epsilon)
		{
			return;
		}

		Game.AssertNotNull(this.fogOfWarDistanceFieldByEmpire);
		byte[] buffer = this.fogOfWarDistanceFieldByEmpire[empireIndex];
		Game.AssertNotNull(buffer);

		float distanceFieldRange = this.distanceFieldRange;

		Vector2 galaxyBoundsPosition = this.GalaxyBounds.position + this.caseSize * 0.5f;
		
		// Compute referential x = Vector2.right and y = Vector2.up
		Vector2 xAxisVector = center1 - center0;
		float xAxisMagnitude = xAxisVector.magnitude;
		float halfXAxisMagnitude = xAxisMagnitude * 0.5f;
		// A zero-length segment falls back to the x axis, and the capsule then degenerates to a
		// circle around center0.
		Vector2 xAxis = xAxisMagnitude > 0 ? xAxisVector / xAxisMagnitude : new Vector2(1f, 0f);
		// The y axis is the x axis rotated by 90 degrees, giving a local frame centred on the
		// segment midpoint.
		Vector2 yAxis = new Vector2(-xAxis.y, xAxis.x);

		Vector2 referentialCenter = (center1 + center0) * 0.5f;

		Vector2 capsuleBoundsLimit0 = new Vector2(Math.Min(center0.x, center1.x), Math.Min(center0.y, center1.y));
		Vector2 capsuleBoundsLimit1 = new Vector2(Math.Max(center0.x, center1.x), Math.Max(center0.y, center1.y));

		// Compute start bounds.
		Vector2 bounds0 = capsuleBoundsLimit0 - Vector2.one * (radius + distanceFieldRange) - galaxyBoundsPosition;
		Vector2 bounds1 = capsuleBoundsLimit1 + Vector2.one * (radius + distanceFieldRange) - galaxyBoundsPosition;

		// The world box becomes pixel indices with floor and ceiling, clamped to [0, Resolution)
		// so the writes stay inside the array.
		int xBegin = Math.Max(0, (int) Math.Floor(bounds0.x / this.caseSize.x));
		int xEnd = Math.Min(VisibilityController.Resolution, (int) Math.Ceiling(bounds1.x / this.caseSize.x));
		int yBegin = Math.Max(0, (int) Math.Floor(bounds0.y / this.caseSize.y));
		int yEnd = Math.Min(VisibilityController.Resolution, (int) Math.Ceiling(bounds1.y / this.caseSize.y));
		for (int y = yBegin; y < yEnd; y++)
		{
			for (int x = xBegin; x < xEnd; x++)
			{
				// Find the signed distance to the capsule
				Vector2 position = new Vector2(this.caseSize.x * x, this.caseSize.y * y) + galaxyBoundsPosition;
				Vector2 sdfVec = position - referentialCenter;
				float xWorldCoordinates = Vector2.Dot(sdfVec, xAxis);
				float yWorldCoordinates = Vector2.Dot(sdfVec, yAxis);

				// Clamp x world coordinates must be between the two capsule's centers
				float xClampedWorldCoordinates = Math.Max(0f, (Math.Abs(xWorldCoordinates) - halfXAxisMagnitude));

				// Despite the name, this value is never negative: it is the distance from the
				// pixel to the segment.
				float signedDistance = new Vector2(xClampedWorldCoordinates, yWorldCoordinates).magnitude;

				// Translate signed distance to capsule to distance to the fog of war edge
				float distanceExplored = radius - signedDistance;

				// Scale the value from [-1;1] to [0;1]
				float valueToWrite01 = 0.5f * distanceExplored / distanceFieldRange + 0.5f;

				// Scale [0;1] to byte range [0;255]
				byte valueToWriteByte = (byte) Math.Max(0, Math.Min(byte.MaxValue, (int)(valueToWrite01 * byte.MaxValue)));

				int index = x + y * VisibilityController.Resolution;
				byte currentValue = buffer[index];
				// Only raises pixels. With radius 5, a pixel 4.5 away and a range of 1.0, the
				// value is 0.5 * 0.5 / 1 + 0.5 = 0.75, which maps to 191 and is written only if
				// the stored byte is below 191.
				if (valueToWriteByte > currentValue)
				{
					buffer[index] = valueToWriteByte;
				}
			}
		}
	}

	/// <summary>
	/// Stamps a disc into one field using the same scan-box and per-pixel-max scheme as AddCapsule.
	/// Unlike AddCapsule, it rejects out-of-range indices silently.
	/// </summary>
	private void AddCircle(Vector2 center, float radius, int empireIndex)
	{
		if (empireIndex < 0 || empireIndex >= this.fogOfWarEmpires.Length)
		{
			return;
		}

		if (radius <= float.Epsilon)
		{
			return;
		}

		Game.AssertNotNull(this.fogOfWarDistanceFieldByEmpire);
		byte[] buffer = this.fogOfWarDistanceFieldByEmpire[empireIndex];
		Game.AssertNotNull(buffer);

		float distanceFieldRange = this.distanceFieldRange;

		Vector2 galaxyBoundsPosition = this.GalaxyBounds.position + this.caseSize * 0.5f;
		
		// Beyond radius + distanceFieldRange the computed value clamps to 0, so the scan box stops
		// there.
		Vector2 extent = Vector2.one * (radius + distanceFieldRange);
		Vector2 bounds0 = center - extent - galaxyBoundsPosition;
		Vector2 bounds1 = center + extent - galaxyBoundsPosition;

		int xBegin = Math.Max(0, (int) Math.Floor(bounds0.x / this.caseSize.x));
		int xEnd = Math.Min(VisibilityController.Resolution, (int) Math.Ceiling(bounds1.x / this.caseSize.x));
		int yBegin = Math.Max(0, (int) Math.Floor(bounds0.y / this.caseSize.y));
		int yEnd = Math.Min(VisibilityController.Resolution, (int) Math.Ceiling(bounds1.y / this.caseSize.y));
		for(int y = yBegin; y < yEnd; y++)
		{
			for(int x = xBegin; x < xEnd; x++)
			{
				// Find the signed distance to the circle
				Vector2 position = new Vector2(this.caseSize.x * x, this.caseSize.y * y) + galaxyBoundsPosition;
				// Positive inside the circle and negative outside. A pixel exactly on the edge
				// maps to (int)(0.5 * 255) = 127, which clears IsExplored's 121.6 limit.
				float sdf = radius - (position - center).magnitude;

				// Translate signed distance to circle to distance to the fog of war edge
				float distanceExplored = sdf;

				// Scale the value from [-1;1] to [0;1]
				float valueToWrite01 = 0.5f * distanceExplored / distanceFieldRange + 0.5f;

				// Scale [0;1] to byte range [0;255]
				byte valueToWriteByte = (byte) Math.Max(0, Math.Min(byte.MaxValue, (int)(valueToWrite01 * byte.MaxValue)));

				int index = x + y * VisibilityController.Resolution;
				byte currentValue = buffer[index];
				if(valueToWriteByte > currentValue)
				{
					buffer[index] = valueToWriteByte;
				}
			}
		}
	}

	/// <summary>
	/// Applies one entity's FogOfWarDiff. If the position moved, the path is swept as a capsule
	/// from the last to the new position using the last radius. If the radius changed, a circle
	/// with the new radius is added at the new position.
	/// </summary>
	private void RefreshFogOfWar(IFogOfWarProviderEntity fogOfWarProviderEntity)
	{
		if (fogOfWarProviderEntity == null)
		{
			throw new ArgumentNullException("fogOfWarProviderEntity");
		}

		if (!(fogOfWarProviderEntity.Empire is MajorEmpire))
		{
			// Non-major empires own no field, so their flag is only cleared; otherwise
			// ClientUpdate would keep calling this.
			fogOfWarProviderEntity.FogOfWarDirty = false;
			return;
		}

		VisibilityController.FogOfWarDiff fogOfWarDiff = fogOfWarProviderEntity.FogOfWarDiffData;
		if (fogOfWarDiff.PositionChanged)
		{
			// Uses the last radius along the whole path; a larger new radius is covered by the
			// circle step below.
			this.AddCapsule((Vector2)fogOfWarDiff.LastGalaxyPosition, (Vector2)fogOfWarDiff.NewGalaxyPosition, fogOfWarDiff.LastFogOfWarRadius, fogOfWarProviderEntity.Empire.Index);
		}

		if (fogOfWarDiff.RadiusChanged)
		{
			this.AddCircle((Vector2)fogOfWarDiff.NewGalaxyPosition, fogOfWarDiff.NewFogOfWarRadius, fogOfWarProviderEntity.Empire.Index);
		}

		// Clearing the flag stops ClientUpdate from re-applying the same diff on every frame.
		fogOfWarProviderEntity.FogOfWarDirty = false;
	}

	#endregion
	#region Visibility

	/// <summary>
	/// Pairs an entity's previous and current position and fog radius. The change tests use
	/// float.Epsilon, the smallest positive float, so practically any difference counts as a
	/// change.
	/// </summary>
	public struct FogOfWarDiff
	{
		public FogOfWarDiff(float lastFogOfWarRadius, float newFogOfWarRadius, GalaxyPosition lastPosition, GalaxyPosition newPosition) :
			this()
		{
			this.NewFogOfWarRadius = newFogOfWarRadius;
			this.LastFogOfWarRadius = lastFogOfWarRadius;
			this.NewGalaxyPosition = newPosition;
			this.LastGalaxyPosition = lastPosition;
		}

		public float LastFogOfWarRadius;
		public GalaxyPosition LastGalaxyPosition;
		public float NewFogOfWarRadius;
		public GalaxyPosition NewGalaxyPosition;

		public bool PositionChanged
		{
			get
			{
				return Math.Abs(this.NewGalaxyPosition.X - this.LastGalaxyPosition.X) > float.Epsilon ||
				       System.Math.Abs(this.NewGalaxyPosition.Y - this.LastGalaxyPosition.Y) > float.Epsilon;
			}
		}
		public bool RadiusChanged
		{
			get { return System.Math.Abs(this.NewFogOfWarRadius - this.LastFogOfWarRadius) > float.Epsilon; }
		}
	}

	/// <summary>
	/// Bit set of empires whose visibility must be recomputed on the next server update. A value of
	/// -1 sets every bit, and RefreshVisibility resets it to 0 once done.
	/// </summary>
	public long NeedRefreshBits { get; private set; }
	/// <summary>
	/// Set by LoadFogOfWar; IsExplored and the stamping methods map world positions to pixels
	/// through it.
	/// </summary>
	public Rect GalaxyBounds { get; private set; }

	/// <summary>
	/// Incremented whenever the local fog of war or the computed visibility changes, and reset to 0
	/// by Load.
	/// </summary>
	public int VisibilityRevision { get; set; }
	/// <summary>
	/// Raised only from NotifyVisibilityHasChanged.
	/// </summary>
	public event VisibilityRefreshedEventHandler VisibilityRefreshed;

	/// <summary>
	/// Emits a request to refresh the fog of war matching the bits of one empire.
	/// </summary>
	public void NotifyVisibilityHasChanged(Empire empire)
	{
		Game.AssertNotNull(empire);
		// Uses the empire's own Bits, not its VisionSharingBits. The event then fires at once,
		// before the refresh itself runs.
		this.NeedRefreshBits |= empire.Bits;
		this.OnVisibilityRefreshed(empire);
	}

	public override IEnumerator OnGalaxyLoaded(Galaxy galaxy)
	{
		yield return base.OnGalaxyLoaded(galaxy);
		this.galaxy = galaxy;
		// Any bits gathered before the galaxy existed are discarded, and galaxyLoaded enables
		// Update.
		this.NeedRefreshBits = 0;
		this.galaxyLoaded = true;
		// Subscribing to turn changes has to wait until the end-turn service exists, which this
		// coroutine polls for.
		Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.WaitAndRefresh(), null);
	}

	/// <summary>
	/// Loads the visibility controller <see cref="Archive"/> data.
	/// </summary>
	public override IEnumerator Load(Archive archive)
	{
		yield return base.Load(archive);
		this.empires = this.Game.Empires;
		this.majorEmpires = this.Game.EnumerableMajorEmpires.ToArray();
		// Fields are allocated only for major empires; the reveal and sampling methods index them
		// by Empire.Index.
		this.fogOfWarEmpires = this.majorEmpires;
		Game.Assert(this.empires != null && this.empires.Length > 0);

		// Must follow the array setup above, because LoadFogOfWar sizes its fields from
		// fogOfWarEmpires.
		this.LoadFogOfWar(archive);
		this.VisibilityRevision = 0;
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		foreach(MajorEmpire empire in this.majorEmpires)
		{
			DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
			Game.AssertNotNull(agency);
			// Each major empire's diplomacy changes can alter vision sharing. gameLoaded tells
			// Releasing that these handlers need removing.
			agency.OnDiplomaticAbilityChanged += this.DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
		}

		this.gameLoaded = true;
	}

	public override void Save(IArchiveJobData archiveJobData)
	{
		base.Save(archiveJobData);
		// Saves always use the packed RGB24 layout, so one image is written per three empires.
		this.SaveFogOfWar(
			archiveJobData, 
			VisibilityController.FogOfWarSerializationTextureFormat.RGB24
		);
	}

	#endregion
	#region Entity visibility

	/// <summary>
	/// The entity is listed even when its empire is null, but then no refresh bits are set for it.
	/// </summary>
	public void AddGameEntityWithVision(IGameEntityWithVision gameEntityWithVision)
	{
		this.gameEntitiesWithVision.Add(gameEntityWithVision);
		Empire empire = gameEntityWithVision.Empire;
		if (empire == null)
		{
			Diagnostics.LogWarning("Game entity {0} ({1}) implement IGameEntityWithVision but doesn't provide any empire.", gameEntityWithVision.GUID, gameEntityWithVision.ToString());
			return;
		}
		// Marks every empire in this empire's VisionSharingBits, since the new vision source
		// affects what they see.
		this.NeedRefreshBits |= empire.VisionSharingBits;
	}

	/// <summary>
	/// Mirrors AddGameEntityWithVision: the entity is removed from the list, and the same sharing
	/// bits are flagged so the lost vision gets recomputed.
	/// </summary>
	public void RemoveGameEntityWithVision(IGameEntityWithVision gameEntityWithVision)
	{
		this.gameEntitiesWithVision.Remove(gameEntityWithVision);
		Empire empire = gameEntityWithVision.Empire;
		if (empire == null)
		{
			Diagnostics.LogWarning("Game entity {0} ({1}) implement IGameEntityWithVision but doesn't provide any empire.", gameEntityWithVision.GUID, gameEntityWithVision.ToString());
			return;
		}
		this.NeedRefreshBits |= empire.VisionSharingBits;
	}

	#endregion
	#region Order Management

	/// <summary>
	/// Toggle allowing the send of orders.
	/// Send order is allowed once per turn.
	/// </summary>
	/// <param name="allow"></param>
	void IVisibilityService.AllowSendOrders(bool allow)
	{
		// Gates the timed post in ServerUpdate and is also passed to OnServerSeeEntity. It becomes
		// true at the first turn-begin state.
		this.canSendOrder = allow;
		Game.Log("IVisibilityService.AllowSendOrders({0})", new object[]{ allow });
	}

	/// <summary>
	/// Forces a refresh on the next Update call.
	/// </summary>
	/// <param name="additionalRefreshBits"></param>
	void IVisibilityService.ForceRefresh(long additionalRefreshBits)
	{
		this.NeedRefreshBits |= additionalRefreshBits;
		// Calls Update directly, so once the galaxy is loaded the refresh runs during this call
		// rather than on a later frame.
		this.Update();
	}

	/// <summary>
	/// Forces a send of the masked order. Fails if there is no server player controller available.
	/// </summary>
	void IVisibilityService.ServerFlushUpdateOrder()
	{
		// Posts the pending order immediately, ignoring both the half-second interval and
		// canSendOrder.
		if (this.orderUpdateVisibility != null && this.orderUpdateVisibility.Operations.Count > 0)
		{
			PlayerController serverPlayerController = ((IPlayerControllerRepositoryControl)this.playerControllerRepositoryService).GetPlayerControllerById("server");
			if (serverPlayerController == null)
			{
				Game.LogError("IVisibilityService.ServerFlushUpdateOrder() has been called, but no server PlayerController is available.", new object[0]);
				return;
			}

			serverPlayerController.PostOrder(this.orderUpdateVisibility);
			// recreate an order next time.
			this.orderUpdateVisibility = null;
			this.lastSendOrder = DateTime.Now;
		}
	}

	#endregion
	#region Release

	protected override void Releasing()
	{
		// The diplomacy handlers were attached only if LoadGame ran, which gameLoaded records.
		if (this.gameLoaded && this.Game != null && this.Game.Empires != null)
		{
			foreach (MajorEmpire empire in this.Game.EnumerableMajorEmpires)
			{
				DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
				Game.AssertNotNull(agency);
				agency.OnDiplomaticAbilityChanged -= this.DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
			}
		}
		base.Releasing();
		if (this.gameEntityRepositoryService != null)
		{
			this.gameEntityRepositoryService.GameEntityRepositoryChange -= this.GameEntityRepositoryService_GameEntityRepositoryChange;
		}

		if (this.playerControllerRepositoryService != null)
		{
			this.playerControllerRepositoryService.ActivePlayerControllerChange -= this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
		}

		this.galaxy = null;
		this.empires = null;
		// Clearing all four lists together keeps visibleEntities and entityVisibilities aligned
		// for any later reuse.
		this.gameEntitiesWithVision.Clear();
		this.visibleEntities.Clear();
		this.entityVisibilities.Clear();
		this.fleets.Clear();
		this.gameEntityRepositoryService = null;
		this.gameLoaded = false;
		this.galaxyLoaded = false;
	}

	#endregion
	#region Miscellaneous

	protected override void Awake()
	{
		base.Awake();
		// The save paths encode through these textures, so they must exist before Save runs.
		this.textureRGB24 = new Texture2D(VisibilityController.Resolution, VisibilityController.Resolution, TextureFormat.RGB24, false);
		this.textureAlpha8 = new Texture2D(VisibilityController.Resolution, VisibilityController.Resolution, TextureFormat.Alpha8, false);
	}

	/// <summary>
	/// A per-frame Unity message that does nothing until OnGalaxyLoaded has run. The host computes
	/// visibility first; every peer then applies its pending fog-of-war diffs.
	/// </summary>
	private void Update()
	{
		if (!this.galaxyLoaded)
		{
			return;
		}

		if (this.isHosting)
		{
			this.ServerUpdate();
		}
		this.ClientUpdate();
	}

	/// <summary>
	/// Only entities with both FogOfWarActive and FogOfWarDirty set change a field.
	/// </summary>
	private void ClientUpdate()
	{
		List<IGameEntityWithVision> localGameEntitiesWithVision = this.gameEntitiesWithVision;
		for(int i = 0, length_i = localGameEntitiesWithVision.Count; i < length_i; ++i)
		{
			IGameEntityWithVision gameEntityWithVision_i = localGameEntitiesWithVision[i];
			if(gameEntityWithVision_i.FogOfWarActive && gameEntityWithVision_i.FogOfWarDirty)
			{
				this.RefreshFogOfWar(gameEntityWithVision_i);
			}
		}
	}

	private void ServerUpdate()
	{
		// Dirty flags are polled only when no refresh is pending. When bits are already set, the
		// refresh runs with them, and dirty visible entities are picked up on a later frame.
		if (this.NeedRefreshBits == 0)
		{
			List<IGameEntityWithVision> localGameEntitiesWithVision = this.gameEntitiesWithVision;
			int localGameEntitiesWithVisionCount = localGameEntitiesWithVision.Count;
			for (int i = 0; i < localGameEntitiesWithVisionCount; i++)
			{
				IGameEntityWithVision gameEntityWithVision = localGameEntitiesWithVision[i];
				Empire empire = gameEntityWithVision.Empire;
				if (empire == null)
				{
					Cyrotor.Diagnostics.LogError("IGameEntityWithVision '{0}' empire is null", gameEntityWithVision.ToString());
				}
				else if (gameEntityWithVision.VisionActive && gameEntityWithVision.VisionDirty)
				{
					// A moving or changed vision source marks every empire that shares this
					// empire's vision.
					this.NeedRefreshBits |= empire.VisionSharingBits;
				}
			}

			List<IVisibleEntity> localVisibleEntities = this.visibleEntities;
			localGameEntitiesWithVisionCount = localVisibleEntities.Count;
			for (int i = 0; i < localGameEntitiesWithVisionCount; i++)
			{
				IVisibleEntity visibleEntity = localVisibleEntities[i];
				if (visibleEntity.VisibilityDirty)
				{
					visibleEntity.VisibilityDirty = false;
					// A visible entity changing can matter to any empire, so every bit is set.
					this.NeedRefreshBits = -1L; // Set all bits
				}
			}
		}

		if (this.orderUpdateVisibility == null)
		{
			// Created lazily so that RefreshVisibility always has an order to write into.
			this.orderUpdateVisibility = new OrderUpdateVisibility();
		}

		if (this.NeedRefreshBits != 0)
		{
			this.RefreshVisibility();
		}

		// Posts at most once per deltaSendOrder (0.5 s), and only after canSendOrder has been
		// allowed. The posted order is dropped, so later changes collect in a new one.
		if(this.orderUpdateVisibility.Operations.Count > 0 && DateTime.Now - lastSendOrder > deltaSendOrder && canSendOrder)
		{
			PlayerController serverPlayerController = ((IPlayerControllerRepositoryControl)this.playerControllerRepositoryService).GetPlayerControllerById("server");
			serverPlayerController.PostOrder(this.orderUpdateVisibility);
			// recreate an order next time.
			this.orderUpdateVisibility = null;
			this.lastSendOrder = DateTime.Now;
		}
	}

	/// <summary>
	/// Recomputes layers in a fixed order. First each EntityVisibility is pre-refreshed for the
	/// pending bits. Then vision entities mark what they see as Visible, and fleets are marked for
	/// empires that see all fleets. Finally each EntityVisibility is post-refreshed, which records
	/// the changes in orderUpdateVisibility.
	/// </summary>
	private void RefreshVisibility()
	{
		long needRefreshBits = this.NeedRefreshBits;

		// array declaration.
		List<EntityVisibility> localEntityVisibilities = this.entityVisibilities;
		int entityVisibilitiesCount = localEntityVisibilities.Count;

		List<IGameEntityWithVision> localGameEntitiesWithVision = this.gameEntitiesWithVision;
		int gameEntitiesWithVisionCount = localGameEntitiesWithVision.Count;

		List<IVisibleEntity> localVisibleEntities = this.visibleEntities;
		int visibleEntitiesCount = localVisibleEntities.Count;

		Vector2[] localEntityPositions = this.entityPositions;
		// The scratch array grows to twice the entity count when it is too small.
		if(localEntityPositions.Length < visibleEntitiesCount)
		{
			localEntityPositions = new Vector2[visibleEntitiesCount * 2];
		}

		// Collect the visible entities positions
		for(int i = 0; i < visibleEntitiesCount; ++i)
		{
			localEntityPositions[i] = (Vector2) localVisibleEntities[i].GalaxyPosition;
		}

		// Layer.Hidden
		for(int i = 0; i < entityVisibilitiesCount; i++)
		{
			EntityVisibility visibility = localEntityVisibilities[i];
			// A null slot is filled from the visible entity at the same index. This relies on
			// AddVisibleEntity and RemoveVisibleEntity keeping the two lists aligned.
			if(visibility == null)
			{
				visibility = localEntityVisibilities[i] = localVisibleEntities[i].Visibility;
			}

			visibility.ServerPreRefreshVisibility(needRefreshBits);
		}

		// Layer.Visible (pass1)
		for (int j = 0; j < gameEntitiesWithVisionCount; j++)
		{
			this.RefreshVision(localGameEntitiesWithVision[j], needRefreshBits, localVisibleEntities, localEntityPositions);
		}

		Galaxy galaxy = this.Game.Galaxy;

		// Layer.Marked
		for (int k = 0; k < this.majorEmpires.Length; k++)
		{
			MajorEmpire majorEmpire = this.majorEmpires[k];
			// Only empires with SeesAllFleets get the Marked pass.
			if (majorEmpire == null || !majorEmpire.SeesAllFleets)
			{
				continue;
			}

			List<Fleet> localFleets = this.fleets;
			for (int fleetIterator = localFleets.Count, j = 0; j < fleetIterator; j++)
			{
				Fleet fleet = localFleets[j];
				EntityVisibility visibility = fleet.Visibility;
				FleetPosition position = fleet.Position;
				// Only fleets still below Marked for this empire are touched, so a Visible result
				// from the vision pass is never lowered.
				if (visibility.ServerGetLayer(majorEmpire) < EntityVisibility.Layer.Marked)
				{
					visibility.ServerSetLayer(majorEmpire, k, EntityVisibility.Layer.Marked);
					// A fleet in orbit marks its node too, and both become Visible when the
					// empire's exploration of that node is at least Visible.
					if (position.IsInOrbit)
					{
						GameNode gameNode = fleet.GetGameNode();
						Game.AssertNotNull(gameNode);
						gameNode.Visibility.ServerSetLayer(majorEmpire, k, EntityVisibility.Layer.Marked);
						if (gameNode.Exploration[majorEmpire] >= EntityExploration.State.Visible)
						{
							visibility.ServerSetLayer(majorEmpire, k, EntityVisibility.Layer.Visible);
							gameNode.Visibility.ServerSetLayer(majorEmpire, k, EntityVisibility.Layer.Visible);
						}
					}
					else
					{
						// A fleet in transit becomes Visible when the link between its movement
						// start and goal is explored to Visible.
						Game.AssertNotNull(position.Movement);
						Link link = galaxy.GetLink(position.Movement.Start, position.Movement.Goal);
						if (link != null && link.Exploration[majorEmpire] >= EntityExploration.State.Visible)
						{
							visibility.ServerSetLayer(majorEmpire, k, EntityVisibility.Layer.Visible);
						}
					}
				}
			}
		}

		// Layer.Visible (pass2)
		for (int i = 0; i < entityVisibilitiesCount; i++)
		{
			// This pass runs last, so the changes it records already include the vision and Marked
			// results.
			localEntityVisibilities[i].ServerPostRefreshVisibility(needRefreshBits, this.orderUpdateVisibility);
		}
		
		++this.VisibilityRevision;
		// Cleared only after every pass, so the bits stay consistent for the whole refresh.
		this.NeedRefreshBits = 0L;
	}

	/// <summary>
	/// Identifies all <see cref="EntityVisibility"/> affected by this vision.
	/// PostCondition: after this call the <see cref="EntityVisibility"/> are updated with their states all <see cref="EntityVisibility.Layer.Visible"/> instances by this vision must recalculate them after this call.
	/// </summary>
	/// <param name="gameEntityWithVision"></param>
	/// <param name="needRefreshBits"></param>
	/// <param name="visibleEntities"></param>
	/// <param name="visibleEntitiesGalaxyPosition"></param>
	private void RefreshVision(IGameEntityWithVision gameEntityWithVision, long needRefreshBits, List<IVisibleEntity> visibleEntities, Vector2[] visibleEntitiesGalaxyPosition)
	{
		bool visionActive = gameEntityWithVision.VisionActive;
		if (!visionActive)
		{
			return;
		}

		Empire empire = gameEntityWithVision.Empire;
		View.AssertNotNull(empire);

		// needRefresh is true when no pending bit is in the empire's VisionSharingBits. The entity
		// is then skipped, and its VisionDirty flag stays set.
		bool needRefresh = (needRefreshBits & empire.VisionSharingBits) == 0L;
		if (needRefresh)
		{
			return;
		}

		// Cleared before the range test, so an entity with zero range also stops reporting dirty.
		gameEntityWithVision.VisionDirty = false;
		float visionRange = gameEntityWithVision.VisionRange;
		bool visionIsNull = visionRange <= 0f;
		if (visionIsNull)
		{
			return;
		}

		GalaxyPosition galaxyPosition = gameEntityWithVision.GalaxyPosition;
		IMovableGameEntityWithVision movableGameEntityWithVision = gameEntityWithVision as IMovableGameEntityWithVision;
		Vector2 galaxyPositionMovementStart = new Vector2();
		Vector2 movementDirection = new Vector2();
		float movementSquaredLength = 0;
		bool isMovementLengthNotZero = false;
		if(movableGameEntityWithVision != null)
		{
			GalaxyPosition previousGalaxyPosition = movableGameEntityWithVision.PreviousGalaxyPosition;
			galaxyPositionMovementStart = new Vector2(previousGalaxyPosition.X, previousGalaxyPosition.Y);
			float dirX = galaxyPosition.X - previousGalaxyPosition.X;
			float dirY = galaxyPosition.Y - previousGalaxyPosition.Y;
			movementSquaredLength = dirX * dirX + dirY * dirY;
			// A movement shorter than float.Epsilon is treated as standing still.
			isMovementLengthNotZero = Math.Abs(movementSquaredLength) > float.Epsilon;
			if(isMovementLengthNotZero)
			{
				movementDirection = new Vector2(dirX, dirY);
			}
		}

		int index = empire.Index;
		for (int i = visibleEntities.Count, j = 0; j < i; j++)
		{
			IVisibleEntity visibleEntity = visibleEntities[j];
			EntityVisibility visibility = visibleEntity.Visibility;
			// Entities invisible to this empire index can never be seen by it.
			bool visibleEntityInvisible = visibility.IsInvisible(index);
			if (visibleEntityInvisible)
			{
				continue;
			}

			Vector2 visibleEntityPosition = visibleEntitiesGalaxyPosition[j];
			float visibilityRadius = visibleEntity.VisibilityRadius;
			float squaredRange = 0;
			if(isMovementLengthNotZero)
			{
				// The projection parameter, clamped to [0, 1], gives the closest point on the
				// path. With start (0,0), current (10,0) and an entity at (4,3): t = 40/100 = 0.4,
				// the closest point is (4,0) and the distance is 3.
				float projectOnMovementVectorSquaredLength = Mathf.Clamp01(Vector2.Dot(visibleEntityPosition - galaxyPositionMovementStart, movementDirection) / movementSquaredLength);
				Vector2 positionClampedOnMovementVector = galaxyPositionMovementStart + projectOnMovementVectorSquaredLength * movementDirection;
				squaredRange = Vector2.Distance(visibleEntityPosition, positionClampedOnMovementVector);
			}
			else
			{
				float distanceX = galaxyPosition.X - visibleEntityPosition.x;
				float distanceY = galaxyPosition.Y - visibleEntityPosition.y;
				// In the static case the entity's VisibilityRadius is subtracted from the centre
				// distance: a distance of 5 with radius 2 gives 3. Despite its name, squaredRange
				// holds a plain distance.
				squaredRange = (float) Math.Sqrt(distanceX * distanceX + distanceY * distanceY) - visibilityRadius;
			}
			// The comparison is strict, so an entity exactly at the vision range is not seen.
			if (visionRange > squaredRange)
			{
				gameEntityWithVision.OnServerSeeEntity(visibleEntity, canSendOrder);
				visibility.ServerSetLayer(empire, index, EntityVisibility.Layer.Visible);
			}
		}
		if(movableGameEntityWithVision != null)
		{
			// Updated after the scan, so the next refresh sweeps only from the current position.
			movableGameEntityWithVision.PreviousGalaxyPosition = galaxyPosition;
		}
	}

	private void OnVisibilityRefreshed(Empire empire)
	{
		if (this.VisibilityRefreshed != null)
		{
			this.VisibilityRefreshed(this, new VisibilityRefreshedEventArgs(empire));
		}
	}

	private void AddVisibleEntity(IVisibleEntity visibleEntity)
	{
		// Both lists grow together, and this shared index is what RefreshVisibility relies on.
		// Fleets are also kept apart for the Marked pass.
		this.visibleEntities.Add(visibleEntity);
		this.entityVisibilities.Add(visibleEntity.Visibility);
		Fleet fleet = visibleEntity as Fleet;
		if (fleet != null)
		{
			this.fleets.Add(fleet);
		}
	}

	private void RemoveVisibleEntity(IVisibleEntity visibleEntity)
	{
		// Removes the same index from both aligned lists.
		int index = this.visibleEntities.IndexOf(visibleEntity);
		this.visibleEntities.RemoveAt(index);
		this.entityVisibilities.RemoveAt(index);
		Fleet fleet = visibleEntity as Fleet;
		if (fleet != null)
		{
			this.fleets.Remove(fleet);
		}
	}

	private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
	{
		switch (e.Action)
		{
			case GameEntityRepositoryChangeAction.Add:
				{
					IGameEntity gameEntity;
					// The event carries only a GUID, so the entity is looked up; a missing one is
					// logged and ignored.
					if (!this.gameEntityRepositoryService.TryGetValue(e.GameEntityGuid, out gameEntity))
					{
						Game.LogError("Game entity {0} not found in repository.", new object[]
						{
							e.GameEntityGuid,
						});
						return;
					}

					// An entity can be both a vision source and visible, so both checks run.
					IGameEntityWithVision gameEntityWithVision = gameEntity as IGameEntityWithVision;
					if (gameEntityWithVision != null)
					{
						this.AddGameEntityWithVision(gameEntityWithVision);
					}
					IVisibleEntity visibleEntity = gameEntity as IVisibleEntity;
					if (visibleEntity != null)
					{
						this.AddVisibleEntity(visibleEntity);
						this.NeedRefreshBits = -1L; // Set all bits
					}
					break;
				}
			case GameEntityRepositoryChangeAction.Remove:
				{
					// Removal scans linearly by GUID and stops at the first match in each list.
					for (int i = 0; i < this.gameEntitiesWithVision.Count; i++)
					{
						if (this.gameEntitiesWithVision[i].GUID == e.GameEntityGuid)
						{
							this.RemoveGameEntityWithVision(this.gameEntitiesWithVision[i]);
							break;
						}
					}
					for (int i = 0; i < this.visibleEntities.Count; i++)
					{
						if (this.visibleEntities[i].GUID == e.GameEntityGuid)
						{
							this.RemoveVisibleEntity(this.visibleEntities[i]);
							this.NeedRefreshBits = -1L; // Set all bits
							break;
						}
					}
					break;
				}
		}
	}

	private void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
	{
		// The new active player's empire and its vision partners are flagged for recomputation.
		this.NeedRefreshBits |= ((Empire)e.ActivePlayerController.Empire).VisionSharingBits;
	}

	private IEnumerator WaitAndRefresh()
	{
		IEndTurnService endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
		// Polls once per frame until the end-turn service is registered.
		while (endTurnService == null)
		{
			yield return null;
			endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
		}
		endTurnService.GameClientStateChange += this.IEndTurnService_GameClientStateChange;
	}

	private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof (GameClientState_Turn_Begin))
		{
			IEndTurnService endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
			// The handler detaches itself, so only the first turn-begin state triggers a full
			// refresh and allows orders.
			endTurnService.GameClientStateChange -= this.IEndTurnService_GameClientStateChange;
			this.NeedRefreshBits = -1L;
			this.canSendOrder = true;
		}
	}

	private void DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged(object sender, DiplomaticAbilityChangeEventArgs e)
	{
		// Only changes to the vision-sharing ability affect this controller.
		if (e.DiplomaticAbilityDefinition.Name != DiplomaticAbilityDefinition.Names.VisionSharing)
		{
			return;
		}
		if (e.Action == DiplomaticAbilityChangeEventArgs.ChangeAction.Add)
		{
			// On Add, the partner's bits are ORed into the empire's VisionSharingBits; any other
			// action flips them with XOR. Either way every empire is flagged, since sharing
			// changes what several empires see.
			e.Empire.VisionSharingBits |= e.EmpireWithWhichTheAbilityChanged.Bits;
		}
		else
		{
			e.Empire.VisionSharingBits ^= e.EmpireWithWhichTheAbilityChanged.Bits;
		}
		this.NeedRefreshBits = -1L;
	}

	private void OnDrawGizmos()
	{
		Camera currentCamera = Camera.current;
		// Draws only for the camera with this name, showing GalaxyBounds on the XZ plane, where
		// galaxy y maps to world z.
		if (currentCamera.name == "Default Camera")
		{
			float x = this.GalaxyBounds.position.x;
			float y = this.GalaxyBounds.position.y;
			float width = this.GalaxyBounds.width;
			float height = this.GalaxyBounds.height;
			Gizmos.DrawLine(new Vector3(x, 0f, y), new Vector3(x + width, 0f, y));
			Gizmos.DrawLine(new Vector3(x + width, 0f, y), new Vector3(x + width, 0f, y + height));
			Gizmos.DrawLine(new Vector3(x + width, 0f, y + height), new Vector3(x, 0f, y + height));
			Gizmos.DrawLine(new Vector3(x, 0f, y + height), new Vector3(x, 0f, y));
		}
	}

	#endregion

	/// <summary>
	/// Scratch input for the PNG bytes read in the RGB24 load branch.
	/// </summary>
	private readonly byte[] byteBuffer = new byte[VisibilityController.Resolution * VisibilityController.Resolution];

	/// <summary>
	/// Pixel buffer filled before SetPixels32 in both save paths.
	/// </summary>
	private readonly Color32[] colorBuffer = new Color32[VisibilityController.Resolution * VisibilityController.Resolution];

	/// <summary>
	/// Holds the three 8-bit lanes packed per pixel during the RGB24 save.
	/// </summary>
	private readonly int[] buffer = new int[VisibilityController.Resolution * VisibilityController.Resolution];

	private readonly List<IGameEntityWithVision> gameEntitiesWithVision = new List<IGameEntityWithVision>();

	private readonly List<IVisibleEntity> visibleEntities = new List<IVisibleEntity>();

	private readonly List<EntityVisibility> entityVisibilities = new List<EntityVisibility>();

	private readonly List<Fleet> fleets = new List<Fleet>();

	/// <summary>
	/// Minimum time between two timed posts of the visibility order.
	/// </summary>
	private readonly TimeSpan deltaSendOrder = TimeSpan.FromSeconds(0.5);

	private Texture2D textureRGB24;

	private Texture2D textureAlpha8;

	/// <summary>
	/// Size, in world common unit, of a pixel element.
	/// </summary>
	private Vector2 caseSize;

	/// <summary>
	/// World distance mapped to half the byte range of the field, derived in LoadFogOfWar.
	/// </summary>
	private float distanceFieldRange;

	/// <summary>
	/// One Resolution² array per fog-of-war empire, row-major, where values of about 128 and above
	/// count as explored.
	/// </summary>
	private byte[][] fogOfWarDistanceFieldByEmpire;

	private const long AllRefreshBitsOn = -1L;

	/// <summary>
	/// 2 Hz, the same rate as the 0.5 s interval in deltaSendOrder.
	/// </summary>
	private const double SendOrderFrequency = 2; // Hz

	#region Services

	private IGameEntityRepositoryService gameEntityRepositoryService;

	private IPlayerControllerRepositoryService playerControllerRepositoryService;

	#endregion

	#region Related Game Engine variables

	private Galaxy galaxy;

	private Empire[] empires;

	/// <summary>
	/// Major empires are the empires taken into account during updates.
	/// </summary>
	private MajorEmpire[] majorEmpires;

	/// <summary>
	/// Fog of war empires are the empires with owned fog of war textures.
	/// </summary>
	private Empire[] fogOfWarEmpires;

	private bool galaxyLoaded;

	private bool gameLoaded;

	private bool canSendOrder;

	/// <summary>
	/// Starting capacity only; RefreshVisibility uses a larger array when more entities exist.
	/// </summary>
	private Vector2[] entityPositions = new Vector2[100]; // pre allocated array for RefreshVisibility.

	/// <summary>
	/// The pending order. Null means none exists; ServerUpdate creates one, and posting clears it.
	/// </summary>
	private OrderUpdateVisibility orderUpdateVisibility;

	#endregion

	#region Rules

	/// <summary>
	/// Formatted with the empire index, or with the group's first index in the RGB24 layout.
	/// </summary>
	public const string FogOfWarDistanceFieldFileName = "Endless Space 2/Fog of War/Empire {0}.png";

	/// <summary>
	/// Entry holding the one-byte format tag.
	/// </summary>
	public const string FogOfWarTextureFormatFileName = "Endless Space 2/Fog of War/.format";

	/// <summary>
	/// Resolution of the fog of war distance field texture.
	/// </summary>
	public const int Resolution = 512;

	/// <summary>
	/// Factor of the spread of the visibility distance field.
	/// The higher it is the larger will be the revealed universe edge.
	/// </summary>
	public const float SpreadFactor = 1.0f;

	/// <summary>
	/// Makes the fog grid cover 2.5 times the galaxy extent in each direction.
	/// </summary>
	private const float GalaxyBoundsScaleFactor = 2.5f;

	/// <summary>
	/// 5% of 128, which lowers IsExplored's threshold by 6.4.
	/// </summary>
	private const float ErrorMargin = 0.05f;

	#endregion

	#region DataTransfertObjects

	private bool isHosting;

	/// <summary>
	/// Initialised at construction, so the first timed post waits at least 0.5 s.
	/// </summary>
	private DateTime lastSendOrder = DateTime.Now;

	#endregion
	#region CompareUnique

	/// <summary>
	/// Orders by GUID, then X, then Y, so that equal GUIDs still sort into a fixed order for the
	/// dumps.
	/// </summary>
	private static int GameEntityWithVisionCompare(IGameEntityWithVision left, IGameEntityWithVision right)
	{
		int comparison = left.GUID.CompareTo(right.GUID);
		if (comparison == 0)
		{
			comparison = left.GalaxyPosition.X.CompareTo(right.GalaxyPosition.X);
			if (comparison == 0)
			{
				comparison = left.GalaxyPosition.Y.CompareTo(right.GalaxyPosition.Y);
			}
		}
		return comparison;
	}

	#endregion

	#region Dump

	public void DumpAsText(StringBuilder content, string indent = "")
	{
		// Sorts the live vision list in place. Visible entities are sorted as a copy, which leaves
		// them aligned with entityVisibilities.
		this.gameEntitiesWithVision.Sort(VisibilityController.GameEntityWithVisionCompare);
		List<IVisibleEntity> sortedVisibleEntities = new List<IVisibleEntity>(this.visibleEntities);
		sortedVisibleEntities.Sort((IVisibleEntity left, IVisibleEntity right) => left.GUID.CompareTo(right.GUID));
		content.AppendFormat("{0}[VisionEntities]\r\n", indent);
		for (int i = 0; i < this.gameEntitiesWithVision.Count; i++)
		{
			IGameEntityWithVision gameEntityWithVision_i = this.gameEntitiesWithVision[i];
			string str = string.Format("#{0,-4} {4,-40}  @({1}, {2}) Radius={3}", new object[]
			{
				gameEntityWithVision_i.GUID,
				gameEntityWithVision_i.GalaxyPosition.X.ToString("R"),
				gameEntityWithVision_i.GalaxyPosition.Y.ToString("R"),
				gameEntityWithVision_i.VisionRange.ToString("R"),
				gameEntityWithVision_i.GetType(),
			});
			content.AppendFormat("{0}  {1}\r\n", indent, str);
		}

		content.AppendFormat("{0}[VisibleEntities]\r\n", indent);
		for (int i = 0; i < sortedVisibleEntities.Count; i++)
		{
			IVisibleEntity e = sortedVisibleEntities[i];
			string str = string.Format("#{0,-4} {4,-16} {5,-24} @({1}, {2}, {3})", new object[]
			{
				e.GUID,
				e.GalaxyPosition.X.ToString("R"),
				e.GalaxyPosition.Y.ToString("R"),
				e.VisibilityRadius.ToString("R"),
				e.Visibility.ToString(),
				e.GetType(),
			});

			content.AppendFormat("{0}  {1}\r\n", indent, str);
		}

		content.AppendFormat("{0}[ExplorableEntities]\r\n", indent);
		for (int i = 0; i < sortedVisibleEntities.Count; i++)
		{
			IVisibleEntity visibleEntity = sortedVisibleEntities[i];
			IExplorableEntity explorableEntity = visibleEntity as IExplorableEntity;
			if (explorableEntity == null)
			{
				continue;
			}

			string str = string.Format("#{0,-4} {1,-16} {2,-24}", visibleEntity.GUID, explorableEntity.Exploration.ToString(), explorableEntity.GetType());

			content.AppendFormat("{0}  {1}\r\n", indent, str);
		}
	}

	/// <summary>
	/// Writes the same three sections as DumpAsText, in the same order, as binary. Strings carry
	/// the BinaryWriter length prefix.
	/// </summary>
	public byte[] DumpAsBytes()
	{
		MemoryStream memoryStream = new MemoryStream();
		using(BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
		{
			this.gameEntitiesWithVision.Sort(VisibilityController.GameEntityWithVisionCompare);
			List<IVisibleEntity> sortedVisibleEntities = new List<IVisibleEntity>(this.visibleEntities);
			sortedVisibleEntities.Sort((IVisibleEntity left, IVisibleEntity right) => left.GUID.CompareTo(right.GUID));
			for (int i = 0; i < this.gameEntitiesWithVision.Count; i++)
			{
				IGameEntityWithVision gameEntityWithVision_i = this.gameEntitiesWithVision[i];
				binaryWriter.Write((ulong)gameEntityWithVision_i.GUID);
				binaryWriter.Write(gameEntityWithVision_i.GalaxyPosition.X);
				binaryWriter.Write(gameEntityWithVision_i.GalaxyPosition.Y);
				binaryWriter.Write(gameEntityWithVision_i.VisionRange);
				binaryWriter.Write(gameEntityWithVision_i.GetType().ToString());
			}

			for (int i = 0; i < sortedVisibleEntities.Count; i++)
			{
				IVisibleEntity e = sortedVisibleEntities[i];
				binaryWriter.Write((ulong)e.GUID);
				binaryWriter.Write(e.GalaxyPosition.X);
				binaryWriter.Write(e.GalaxyPosition.Y);
				binaryWriter.Write(e.VisibilityRadius);
				binaryWriter.Write(e.Visibility.ToString());
				binaryWriter.Write(e.Visibility.GetType().ToString());
			}

			for (int i = 0; i < sortedVisibleEntities.Count; i++)
			{
				IVisibleEntity visibleEntity = sortedVisibleEntities[i];
				IExplorableEntity explorableEntity = visibleEntity as IExplorableEntity;
				if (explorableEntity == null)
				{
					continue;
				}
				binaryWriter.Write((ulong)visibleEntity.GUID);
				binaryWriter.Write(explorableEntity.Exploration.ToString());
				binaryWriter.Write(explorableEntity.GetType().ToString());
			}
		}
		// MemoryStream.ToArray still works after the writer has closed the stream.
		byte[] result = memoryStream.ToArray();
		memoryStream.Close();

		return result;
	}

	#endregion
}
