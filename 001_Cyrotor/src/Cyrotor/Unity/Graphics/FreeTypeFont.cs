using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.IO;
using Cyrotor.Interop;
using UnityEngine;

namespace Cyrotor.Unity.Graphics
{
	/// <summary>
	/// Wraps one FreeType library handle and at most one loaded face; glyph queries use the face
	/// from the last successful load, and Release must be called to free the library handle.
	/// </summary>
	public class FreeTypeFont
	{
		public struct GlyphPositioningInformation
		{
			public float Width;
			public float Height;
			public float BearingX;
			public float BearingY;
			public float Advance;
		}

		public enum GlyphCurveType
		{
			Linear,
			Quadratic,
			Cubic
		}

		/// <summary>
		/// A curve always owns four point slots; only the first two, three or four are used for
		/// Linear, Quadratic and Cubic.
		/// </summary>
		public class GlyphCurve
		{
			public readonly GlyphCurveType Type;
			public readonly Vector2[] Points = new Vector2[4];

			public GlyphCurve(Vector2 beginPoint, Vector2 endPoint)
			{
				Type = GlyphCurveType.Linear;
				Points[0] = beginPoint;
				Points[1] = endPoint;
			}

			public GlyphCurve(Vector2 beginPoint, Vector2 controlPoint, Vector2 endPoint)
			{
				Type = GlyphCurveType.Quadratic;
				Points[0] = beginPoint;
				Points[1] = controlPoint;
				Points[2] = endPoint;
			}

			public GlyphCurve(Vector2 beginPoint, Vector2 control0Point, Vector2 control1Point, Vector2 endPoint)
			{
				Type = GlyphCurveType.Cubic;
				Points[0] = beginPoint;
				Points[1] = control0Point;
				Points[2] = control1Point;
				Points[3] = endPoint;
			}

			/// <summary>
			/// Reversing swaps the end points and, for cubics, the two control points as well, so
			/// the curve keeps its shape but runs the other way.
			/// </summary>
			public void Reverse()
			{
				switch(Type)
				{
				case GlyphCurveType.Linear:
					SwapVector2(ref Points[0], ref Points[1]);
					break;
				case GlyphCurveType.Quadratic:
					SwapVector2(ref Points[0], ref Points[2]);
					break;
				case GlyphCurveType.Cubic:
					SwapVector2(ref Points[0], ref Points[3]);
					SwapVector2(ref Points[1], ref Points[2]);
					break;
				}
			}

			private static void SwapVector2(ref Vector2 a, ref Vector2 b)
			{
				Vector2 tmp = b; b = a; a = tmp;
			}
		}

		public class GlyphShape
		{
			public List<GlyphCurve> Curves = new List<GlyphCurve>();
		}

		/// <summary>
		/// 96 dots per inch.
		/// </summary>
		public const uint Dpi = 96u;

		/// <summary>
		/// Filled by the outline callbacks during FT_Outline_Decompose, so glyph extraction on one
		/// instance must not overlap.
		/// </summary>
		private GlyphShape currentGlyphShape;
		private uint emSize;

		private readonly IntPtr library = IntPtr.Zero;
		private IntPtr currentFace = IntPtr.Zero;
		// FreeType reads a memory face from its buffer for as long as the face lives, so the buffer
		// stays pinned until the face is released.
		private GCHandle currentFaceData;

		/// <summary>
		/// Pen position carried between callbacks; each segment starts where the previous one
		/// ended.
		/// </summary>
		private Vector2 currentOutlinePoint = Vector2.zero;
		private string fontNameForDebug = string.Empty;

		public FreeTypeFont()
		{
			int error = FreeType.FT_Init_FreeType(out library);
			if(error != 0)
			{
				Cyrotor.Diagnostics.LogError("Failed to initialize the freetype library (error: {0}).", error);
			}
		}

		public void Release()
		{
			if(library != IntPtr.Zero)
			{
				FreeType.FT_Done_FreeType(library);
			}
		}

		/// <summary>
		/// Loads a font file into freetype
		/// </summary>
		public bool LoadFont(string filePath, string fontNameForDebug)
		{
			if(library == IntPtr.Zero)
			{
				Cyrotor.Diagnostics.LogError("Freetype library not available.");
				return false;
			}

			if(!File.Exists(filePath))
			{
				Cyrotor.Diagnostics.LogError("File '{0}' does not exist.", filePath);
				return false;
			}

			IntPtr face = IntPtr.Zero;
			int error = FreeType.FT_New_Face(library, filePath, 0, out face);
			if(error != 0)
			{
				Cyrotor.Diagnostics.LogError("Failed to load font file '{0}' (error: {1}).", filePath, error);
				return false;
			}

			// The old face is released only after the new one has loaded, so a failed load keeps
			// the previous font usable.
			ReleaseFont();

			currentFace = face;
			FreeType.FT_FaceRec faceRec = FaceRec(currentFace);
			// Metric conversions divide by this; until a font loads it is zero and ConvertToPixel
			// returns infinity or NaN.
			emSize = faceRec.units_per_EM;
			this.fontNameForDebug = fontNameForDebug;

			return true;
		}

		public bool LoadFontFromMemory(byte[] stream, string fontNameForDebug)
		{
			if(library == IntPtr.Zero)
			{
				Cyrotor.Diagnostics.LogError("Freetype library not available.");
				return false;
			}

			IntPtr face = IntPtr.Zero;
			GCHandle faceData = GCHandle.Alloc(stream, GCHandleType.Pinned);
			// A null stream throws here before reaching FreeType.
			int error = FreeType.FT_New_Memory_Face(library, stream, stream.Length, 0, out face);
			if(error != 0)
			{
				faceData.Free();
				Cyrotor.Diagnostics.LogError("Failed to load font '{0}' from memory (error: {1}).", fontNameForDebug, error);
				return false;
			}

			// The old face is released only after the new one has loaded, so a failed load keeps
			// the previous font usable.
			ReleaseFont();

			currentFace = face;
			currentFaceData = faceData;
			FreeType.FT_FaceRec faceRec = FaceRec(currentFace);
			emSize = faceRec.units_per_EM;
			this.fontNameForDebug = fontNameForDebug;

			return true;
		}

		public void ReleaseFont()
		{
			if(currentFace != IntPtr.Zero)
			{
				FreeType.FT_Done_Face(currentFace);
				currentFace = IntPtr.Zero;
			}

			if(currentFaceData.IsAllocated)
			{
				currentFaceData.Free();
			}

			emSize = 0u;
		}

		public uint EMSize()
		{
			return emSize;
		}

		/// <summary>
		/// Convert number from font units to pixel for the specified pixel size
		/// </summary>
		public float ConvertToPixel(float fontUnit, uint fontSize)
		{
			// For example, 1000 font units at size 32 with a 2048-unit em gives 1000 * 32 / 2048 =
			// 15.625 pixels.
			float pixelRatio = fontSize / (float)EMSize();
			return fontUnit * pixelRatio;
		}

		public bool IsGlyphDefined(uint unicode)
		{
			uint charIndex = FreeType.FT_Get_Char_Index(currentFace, unicode);
			// FreeType returns glyph index 0 for a character the face does not map.
			return charIndex != 0;
		}

		/// <summary>
		/// Extract the vector outline (shape) of a glyph, to use with the ComputeFont shader
		/// </summary>
		public bool ExtractGlyphShape(uint unicode, out FreeTypeFont.GlyphShape glyphShape)
		{
			// Only warns in diagnostic or editor builds; extraction goes on regardless.
			CheckGlyphAvailability(unicode);

			// Load the glyph
			int error = FreeType.FT_Load_Char(currentFace, unicode, FreeType.FT_LOAD_NO_SCALE);
			if(error != 0)
			{
				Cyrotor.Diagnostics.LogError("Failed to load glyph for '{0}'.", unicode);
				glyphShape = null;
				return false;
			}

			// Initialize the outline decomposer functions
			var outlineFunctions = new FreeType.FT_Outline_Funcs();
			// The delegates are held by outlineFunctions, which stays alive across the synchronous
			// decompose call.
			outlineFunctions.move_to = new FreeType.FT_Outline_MoveToFunc(OutlineMoveTo);
			outlineFunctions.line_to = new FreeType.FT_Outline_LineToFunc(OutlineLineTo);
			outlineFunctions.conic_to = new FreeType.FT_Outline_ConicToFunc(OutlineConicTo);
			outlineFunctions.cubic_to = new FreeType.FT_Outline_CubicToFunc(OutlineCubicTo);
			// Zero shift and delta keep the callback coordinates in raw font units, as loaded with
			// FT_LOAD_NO_SCALE.
			outlineFunctions.shift = 0;
			outlineFunctions.delta = 0;

			// Decompose the vector outline into line, quadratic and cubic curves
			FreeType.FT_FaceRec faceRec = FaceRec(currentFace);
			FreeType.FT_GlyphSlotRec glyphSlotRec = GlyphRec(faceRec.glyph);

			// The outline struct is copied into native memory because the decompose and
			// orientation calls take a pointer; it is freed right after both calls.
			IntPtr outlineNativePtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(glyphSlotRec.outline));
			Marshal.StructureToPtr(glyphSlotRec.outline, outlineNativePtr, false);

			currentGlyphShape = new FreeTypeFont.GlyphShape();
			error = FreeType.FT_Outline_Decompose(outlineNativePtr, ref outlineFunctions, System.IntPtr.Zero);
			FreeType.FT_Orientation orientation = FreeType.FT_Outline_Get_Orientation(outlineNativePtr);
			Marshal.FreeCoTaskMem(outlineNativePtr);

			glyphShape = currentGlyphShape;

			// The decomposition give us a PostScript type curve
			// Reverse the curve so that is a Direct3D type curve
			// (PostScript start at the top-left of the glyph)
			// (while Direct3D start at the bottom-left of the glyph)
			if(orientation == FreeType.FT_Orientation.FT_ORIENTATION_POSTSCRIPT)
			{
				foreach(GlyphCurve curve in glyphShape.Curves)
				{
					curve.Reverse();
				}
			}

			return true;
		}

		/// <summary>
		/// Extract the size of the string representation of a glyph, in pixel
		/// </summary>
		public bool GetGlyphPositioningInformation(uint unicode, uint size, out FreeTypeFont.GlyphPositioningInformation glyphPositioningInformation)
		{
			CheckGlyphAvailability(unicode);

			glyphPositioningInformation = new FreeTypeFont.GlyphPositioningInformation();
			int error = 0;
			// Size 0 means unscaled font units; any other size is in pixels.
			bool isFontOutlineConstantWidth = (size == 0);

			// Retrieve the size of the character in freetype units (64th of pixel)
			if(!isFontOutlineConstantWidth)
			{
				error = FreeType.FT_Set_Pixel_Sizes(currentFace, 0, size);
			}
			error = FreeType.FT_Load_Char(currentFace, unicode, isFontOutlineConstantWidth ? FreeType.FT_LOAD_NO_SCALE : FreeType.FT_LOAD_DEFAULT);
			if(error != 0)
			{
				Cyrotor.Diagnostics.LogError("Failed to load glyph for '{0}'.", unicode);
				return false;
			}

			FreeType.FT_FaceRec faceRec = FaceRec(currentFace);
			FreeType.FT_GlyphSlotRec glyphSlotRec = GlyphRec(faceRec.glyph);

			// Convert Freetype units into pixel if there is a max font size
			float pixelRatio = isFontOutlineConstantWidth ? 1.0f : (1.0f / 64.0f);
			glyphPositioningInformation.Width = glyphSlotRec.metrics.width * pixelRatio;
			glyphPositioningInformation.Height = glyphSlotRec.metrics.height * pixelRatio;
			glyphPositioningInformation.BearingX = glyphSlotRec.metrics.horiBearingX * pixelRatio;
			glyphPositioningInformation.BearingY = glyphSlotRec.metrics.horiBearingY * pixelRatio;
			glyphPositioningInformation.Advance = glyphSlotRec.metrics.horiAdvance * pixelRatio;

			return true;
		}

		/// <summary>
		/// Extract the horizontal kerning between two glyphs
		/// </summary>
		public float ExtractKerning(uint leftCharUnicode, uint rightCharUnicode, uint size)
		{
			int error = 0;
			bool isFontOutlineConstantWidth = (size == 0);

			// Retrieve the size of the character in freetype units (64th of pixel)
			if(!isFontOutlineConstantWidth)
			{
				error = FreeType.FT_Set_Pixel_Sizes(currentFace, 0, size);
			}

			FreeType.FT_FaceRec faceRec = FaceRec(currentFace);
			// Bit 6 of face_flags is FreeType's FT_FACE_FLAG_KERNING.
			bool faceHasKerning = (faceRec.face_flags & (1 << 6)) != 0;
			// Check if there is kerning available for this font
			if(!faceHasKerning)
			{
				return 0.0f;
			}

			uint leftCharIndex = FreeType.FT_Get_Char_Index(currentFace, leftCharUnicode);
			uint rightCharIndex = FreeType.FT_Get_Char_Index(currentFace, rightCharUnicode);

			// Load the left glyph
			FreeType.FT_Load_Glyph(currentFace, leftCharIndex, FreeType.FT_LOAD_NO_SCALE);

			// Get the Kerning amount for the pair of character. Depending the font we need to use the unfitted mode or unscaled mode 
			FreeType.FT_Kerning_Mode kerningMode = isFontOutlineConstantWidth ? FreeType.FT_Kerning_Mode.FT_KERNING_UNSCALED : FreeType.FT_Kerning_Mode.FT_KERNING_UNFITTED;
			FreeType.FT_Vector kerning = new FreeType.FT_Vector();
			error = FreeType.FT_Get_Kerning(currentFace, leftCharIndex, rightCharIndex, (uint)kerningMode, ref kerning);

			if(error == 0 && kerning.x != 0) 
			{
				float val = kerning.x;

				// If we don't have constant width font, we need to convert from Freetype units
				if(!isFontOutlineConstantWidth) 
				{
					// 26.6 to pixels, for example 128 / 64 = 2.
					val /= 64.0f;
				}

				return val;
			}
			else 
			{
				return 0.0f;
			}
		}

		/// <summary>
		/// Raster a glyph character to a byte buffer
		/// </summary>
		public bool RasterGlyph(uint unicode, uint size, out byte[] buffer, out uint width, out uint height)
		{	
			CheckGlyphAvailability(unicode);

			// Set rasterizer pixel size
			int error = FreeType.FT_Set_Pixel_Sizes(currentFace, 0, size);

			// Load the glyph
			error = FreeType.FT_Load_Char(currentFace, unicode, FreeType.FT_LOAD_DEFAULT);
			if(error != 0)
			{
				Cyrotor.Diagnostics.LogError("Failed to load glyph for '{0}'.", unicode);
				buffer = null;
				width = 0;
				height = 0;
				return false;
			}

			FreeType.FT_FaceRec faceRec = FaceRec(currentFace);
			FreeType.FT_GlyphSlotRec glyphSlotRec = GlyphRec(faceRec.glyph);

			// Rendering works on a managed copy of the glyph slot, so the bitmap fields read next
			// come from that copy.
			error	= FreeType.FT_Render_Glyph(ref glyphSlotRec, FreeType.FT_Render_Mode.FT_RENDER_MODE_NORMAL); 

			int bmpWidth = glyphSlotRec.bitmap.width;
			int bmpRows = glyphSlotRec.bitmap.rows;

			// if the glyph is an empty glyph, skip to next glyph
			if((bmpWidth > 0) && (bmpRows > 0))
			{
				if(glyphSlotRec.bitmap.buffer == IntPtr.Zero)
				{
					Cyrotor.Diagnostics.LogWarning("Render buffer is null for: {0}", unicode);
					buffer = null;
					width = 0;
					height = 0;
					return false;
				}
				// Copies width * rows bytes, one byte per pixel, in normal render mode.
				buffer = new byte[bmpWidth * bmpRows];
				Marshal.Copy(glyphSlotRec.bitmap.buffer, buffer, 0, buffer.Length);

				width = (uint)bmpWidth;
				height = (uint)bmpRows;

				return true;
			}
			else
			{
				buffer = null;
				width = 0;
				height = 0;

				return false;
			}
		}
		
		private FreeType.FT_FaceRec FaceRec(IntPtr face)
		{
			FreeType.FT_FaceRec rec = (FreeType.FT_FaceRec)Marshal.PtrToStructure(face, typeof(FreeType.FT_FaceRec));
			return rec;
		}

		private FreeType.FT_GlyphSlotRec GlyphRec(IntPtr glyph)
		{
			FreeType.FT_GlyphSlotRec rec = (FreeType.FT_GlyphSlotRec)Marshal.PtrToStructure(glyph, typeof(FreeType.FT_GlyphSlotRec));
			return rec;
		}
		
		private int OutlineMoveTo(IntPtr to, IntPtr user)
		{
			// Read the move to curve parameters
			FreeType.FT_Vector targetPoint = (FreeType.FT_Vector)Marshal.PtrToStructure(to, typeof(FreeType.FT_Vector));
			currentOutlinePoint.x = targetPoint.x;
			currentOutlinePoint.y = targetPoint.y;
			return 0;
		}

		private int OutlineLineTo(IntPtr to, IntPtr user)
		{
			// Read the line to curve parameters
			FreeType.FT_Vector targetPoint = (FreeType.FT_Vector)Marshal.PtrToStructure(to, typeof(FreeType.FT_Vector));
			Vector2 endPoint = new Vector2(targetPoint.x, targetPoint.y);

			// Add the line to the curve if it is not a degenerated line
			if(endPoint != currentOutlinePoint)
			{
				currentGlyphShape.Curves.Add(new FreeTypeFont.GlyphCurve(currentOutlinePoint, endPoint));
			}

			currentOutlinePoint = endPoint;
			return 0;
		}

		private int OutlineConicTo(IntPtr control, IntPtr to, IntPtr user)
		{
			// Read the conic to curve parameters
			FreeType.FT_Vector controlVector = (FreeType.FT_Vector)Marshal.PtrToStructure(control, typeof(FreeType.FT_Vector));
			FreeType.FT_Vector toVector = (FreeType.FT_Vector)Marshal.PtrToStructure(to, typeof(FreeType.FT_Vector));
			Vector2 endPoint = new Vector2(toVector.x, toVector.y);

			// Add the conic to the curve if it is not a degenerated curve
			if(endPoint != currentOutlinePoint)
			{
				Vector2 controlPoint = new Vector2(controlVector.x, controlVector.y);
				currentGlyphShape.Curves.Add(new FreeTypeFont.GlyphCurve(currentOutlinePoint, controlPoint, endPoint));
			}

			currentOutlinePoint = endPoint;
			return 0;
		}

		private int OutlineCubicTo(IntPtr control1, IntPtr control2, IntPtr to, IntPtr user)
		{
			// Read the cubic to curve parameters
			FreeType.FT_Vector control1Vector = (FreeType.FT_Vector)Marshal.PtrToStructure(control1, typeof(FreeType.FT_Vector));
			FreeType.FT_Vector control2Vector = (FreeType.FT_Vector)Marshal.PtrToStructure(control2, typeof(FreeType.FT_Vector));
			FreeType.FT_Vector toVector = (FreeType.FT_Vector)Marshal.PtrToStructure(to, typeof(FreeType.FT_Vector));
			Vector2 endPoint = new Vector2(toVector.x, toVector.y);

			// Add the cubic to the curve if it is not a degenerated curve
			if(endPoint != currentOutlinePoint)
			{
				Vector2 control0Point = new Vector2(control1Vector.x, control1Vector.y);
				Vector2 control1Point = new Vector2(control2Vector.x, control2Vector.y);
				currentGlyphShape.Curves.Add(new FreeTypeFont.GlyphCurve(currentOutlinePoint, control0Point, control1Point, endPoint));
			}

			currentOutlinePoint = endPoint;
			return 0;
		}
		
		/// <summary>
		/// The calls to this method are compiled out unless ENABLE_DIAGNOSTICS or UNITY_EDITOR is
		/// defined.
		/// </summary>
		[System.Diagnostics.Conditional("ENABLE_DIAGNOSTICS"), System.Diagnostics.Conditional("UNITY_EDITOR")]
		private void CheckGlyphAvailability(uint unicode)
		{
			bool isGlyphAvailable = IsGlyphDefined(unicode);
			if(!isGlyphAvailable)
			{
				Cyrotor.Diagnostics.LogWarning("Character '{0}' 0x{1:X} is not available in font {2}", (char)unicode, unicode, fontNameForDebug);
			}
		}
	}
}
