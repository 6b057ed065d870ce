// Stand-in for the game's FreeType interop class (Cyrotor.Interop.FreeType), which is not in the tree: the
// calls that the glyph and font code makes, bound to the FreeType library that the system serves
// (libfreetype, from the machine's FreeType package), so fonts load and glyphs render for real. The
// records follow FreeType 2's public layout on a 64-bit system whose C long is pointer-sized (FT_Long,
// FT_Pos and FT_Fixed are nint), and stop after their last public field.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Cyrotor.Interop
{
    public static class FreeType
    {
        public const int FT_LOAD_DEFAULT = 0x0;

        public const int FT_LOAD_NO_SCALE = 0x1;

        internal const string Dll = "freetype";

        /// <summary>Memory faces read their font from these buffers until the face is done with.</summary>
        private static readonly Dictionary<IntPtr, IntPtr> memoryFaceBuffers = new Dictionary<IntPtr, IntPtr>();

        static FreeType()
        {
            NativeLibrary.SetDllImportResolver(typeof(FreeType).Assembly, ResolveLibrary);
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int FT_Outline_MoveToFunc(IntPtr to, IntPtr user);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int FT_Outline_LineToFunc(IntPtr to, IntPtr user);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int FT_Outline_ConicToFunc(IntPtr control, IntPtr to, IntPtr user);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int FT_Outline_CubicToFunc(IntPtr control1, IntPtr control2, IntPtr to, IntPtr user);

        /// <summary>
        /// FreeType's FT_Render_Mode also has LIGHT, MONO, LCD and LCD_V modes; this stub names
        /// only NORMAL, so any other mode can be passed only as a cast integer.
        /// </summary>
        public enum FT_Render_Mode
        {
            FT_RENDER_MODE_NORMAL = 0,
        }

        /// <summary>
        /// FreeType also defines FT_KERNING_DEFAULT as 0, which this stub leaves out; the two
        /// values named here match FreeType's.
        /// </summary>
        public enum FT_Kerning_Mode
        {
            FT_KERNING_UNFITTED = 1,
            FT_KERNING_UNSCALED = 2,
        }

        /// <summary>
        /// FreeType's orientation also has FT_ORIENTATION_TRUETYPE (0) and FT_ORIENTATION_NONE (2);
        /// this stub names only POSTSCRIPT, so those results come back as unnamed enum values.
        /// </summary>
        public enum FT_Orientation
        {
            FT_ORIENTATION_POSTSCRIPT = 1,
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FT_Vector
        {
            public nint x;
            public nint y;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FT_BBox
        {
            public nint xMin;
            public nint yMin;
            public nint xMax;
            public nint yMax;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FT_Generic
        {
            public IntPtr data;
            public IntPtr finalizer;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FT_FaceRec
        {
            public nint num_faces;
            public nint face_index;
            public nint face_flags;
            public nint style_flags;
            public nint num_glyphs;
            public IntPtr family_name;
            public IntPtr style_name;
            public int num_fixed_sizes;
            public IntPtr available_sizes;
            public int num_charmaps;
            public IntPtr charmaps;
            public FT_Generic generic;
            public FT_BBox bbox;
            public ushort units_per_EM;
            public short ascender;
            public short descender;
            public short height;
            public short max_advance_width;
            public short max_advance_height;
            public short underline_position;
            public short underline_thickness;
            public IntPtr glyph;
            public IntPtr size;
            public IntPtr charmap;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FT_Glyph_Metrics
        {
            public nint width;
            public nint height;
            public nint horiBearingX;
            public nint horiBearingY;
            public nint horiAdvance;
            public nint vertBearingX;
            public nint vertBearingY;
            public nint vertAdvance;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FT_Bitmap
        {
            public int rows;
            public int width;
            public int pitch;
            public IntPtr buffer;
            public ushort num_grays;
            public byte pixel_mode;
            public byte palette_mode;
            public IntPtr palette;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FT_Outline
        {
            public short n_contours;
            public short n_points;
            public IntPtr points;
            public IntPtr tags;
            public IntPtr contours;
            public int flags;
        }

        /// <summary>The whole slot, private fields included: rendering writes into it.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct FT_GlyphSlotRec
        {
            public IntPtr library;
            public IntPtr face;
            public IntPtr next;
            public uint glyph_index;
            public FT_Generic generic;
            public FT_Glyph_Metrics metrics;
            public nint linearHoriAdvance;
            public nint linearVertAdvance;
            public FT_Vector advance;
            public uint format;
            public FT_Bitmap bitmap;
            public int bitmap_left;
            public int bitmap_top;
            public FT_Outline outline;
            public uint num_subglyphs;
            public IntPtr subglyphs;
            public IntPtr control_data;
            public nint control_len;
            public nint lsb_delta;
            public nint rsb_delta;
            public IntPtr other;
            public IntPtr @internal;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FT_Outline_Funcs
        {
            public FT_Outline_MoveToFunc move_to;
            public FT_Outline_LineToFunc line_to;
            public FT_Outline_ConicToFunc conic_to;
            public FT_Outline_CubicToFunc cubic_to;
            public int shift;
            public nint delta;
        }

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int FT_Init_FreeType(out IntPtr library);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int FT_Done_FreeType(IntPtr library);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int FT_New_Face(IntPtr library, string filePathName, nint faceIndex, out IntPtr face);

        /// <summary>
        /// FreeType reads a memory face from its buffer for as long as the face lives, so the bytes are
        /// copied to memory that does not move and kept until FT_Done_Face.
        /// </summary>
        public static int FT_New_Memory_Face(IntPtr library, byte[] fileBase, nint fileSize, nint faceIndex, out IntPtr face)
        {
            // A null array throws here before FreeType is reached, where FreeType given a null
            // base returns an invalid-argument error code.
            IntPtr buffer = Marshal.AllocHGlobal(fileBase.Length);
            Marshal.Copy(fileBase, 0, buffer, fileBase.Length);
            int error = FT_New_Memory_Face(library, buffer, fileSize, faceIndex, out face);
            // On failure the copy is freed at once, since no face exists to own it and nothing is
            // recorded for FT_Done_Face.
            if (error != 0)
            {
                Marshal.FreeHGlobal(buffer);
                return error;
            }

            lock (memoryFaceBuffers)
            {
                memoryFaceBuffers[face] = buffer;
            }

            return error;
        }

        /// <summary>
        /// Unlike FreeType's FT_Done_Face, which never frees a memory face's buffer, this one also
        /// frees the copy made by FT_New_Memory_Face, and only after the native call, because the
        /// face reads that buffer until it is gone; faces opened with FT_New_Face have no entry, so
        /// nothing more is freed for them.
        /// </summary>
        public static int FT_Done_Face(IntPtr face)
        {
            int error = FT_Done_Face_Native(face);
            lock (memoryFaceBuffers)
            {
                IntPtr buffer;
                if (memoryFaceBuffers.TryGetValue(face, out buffer))
                {
                    memoryFaceBuffers.Remove(face);
                    Marshal.FreeHGlobal(buffer);
                }
            }

            return error;
        }

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int FT_Set_Pixel_Sizes(IntPtr face, uint pixelWidth, uint pixelHeight);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern uint FT_Get_Char_Index(IntPtr face, nuint charCode);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int FT_Load_Char(IntPtr face, nuint charCode, int loadFlags);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int FT_Load_Glyph(IntPtr face, uint glyphIndex, int loadFlags);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int FT_Render_Glyph(ref FT_GlyphSlotRec slot, FT_Render_Mode renderMode);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int FT_Get_Kerning(IntPtr face, uint leftGlyph, uint rightGlyph, uint kernMode, ref FT_Vector kerning);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern int FT_Outline_Decompose(IntPtr outline, ref FT_Outline_Funcs funcInterface, IntPtr user);

        [DllImport(Dll, CallingConvention = CallingConvention.Cdecl)]
        public static extern FT_Orientation FT_Outline_Get_Orientation(IntPtr outline);

        [DllImport(Dll, EntryPoint = "FT_New_Memory_Face", CallingConvention = CallingConvention.Cdecl)]
        private static extern int FT_New_Memory_Face(IntPtr library, IntPtr fileBase, nint fileSize, nint faceIndex, out IntPtr face);

        [DllImport(Dll, EntryPoint = "FT_Done_Face", CallingConvention = CallingConvention.Cdecl)]
        private static extern int FT_Done_Face_Native(IntPtr face);

        /// <summary>The library goes by "freetype" on Windows; a system without its development files has only the versioned name.</summary>
        private static IntPtr ResolveLibrary(string libraryName, Assembly assembly, DllImportSearchPath? searchPath)
        {
            IntPtr handle;
            if (libraryName != Dll)
            {
                return IntPtr.Zero;
            }

            if (NativeLibrary.TryLoad(libraryName, assembly, searchPath, out handle))
            {
                return handle;
            }

            return NativeLibrary.TryLoad("libfreetype.so.6", out handle) ? handle : IntPtr.Zero;
        }
    }
}
