/*
 * Exposes P/Invoke bindings to the Windows GDI library for registering fonts from memory or from
 * files, creating and releasing font handles, selecting objects into a device context and reading
 * kerning pairs. Under the Win32 API, a font from CreateFont is selected into a device context
 * with SelectObject before GetKerningPairs is called on that context, and DeleteObject releases it
 * afterwards. A handle from AddFontMemResourceEx is released by passing it to
 * RemoveFontMemResourceEx.
 */
using System;
using System.Runtime.InteropServices;

namespace Cyrotor.Interop
{
    /// <summary>
    /// Windows Graphic Device Interface 32 implementation.
    /// http://www.pinvoke.net/default.aspx/gdi32/AddFontResource.html
    /// </summary>
    public static class Gdi32
    {
        /// <summary>
        /// Every import below uses this library name, and the runtime resolves it to gdi32.dll.
        /// SetLastError lets callers read the failure code through Marshal.GetLastWin32Error right
        /// after a call.
        /// </summary>
        internal const string Dll = "gdi32";

        /// <summary>
        /// These are the Win32 character set identifiers that CreateFont takes as fdwCharSet. The
        /// enum is int-based while that parameter is uint, so a value needs an explicit cast, for
        /// example (uint)CHARSET.ANSI_CHARSET.
        /// </summary>
        public enum CHARSET : int
        {
            ANSI_CHARSET            =  0,
            DEFAULT_CHARSET         =  1,
            SYMBOL_CHARSET          =  2,
            MAC_CHARSET             = 77,
            SHIFTJIS_CHARSET        = 0x80,
            HANGUL_CHARSET          = 0x81,
            JOHAB_CHARSET           = 0x82,
            GB2312_CHARSET          = 0x86,
            CHINESEBIG5_CHARSET     = 0x88,
            GREEK_CHARSET           = 0xA1,
            TURKISH_CHARSET         = 0xA2,
            VIETNAMESE_CHARSET      = 0xA3,
            HEBREW_CHARSET          = 0xB1,
            ARABIC_CHARSET          = 0xB2,
            BALTIC_CHARSET          = 0xBA,
            RUSSIAN_CHARSET         = 0xCC,
            THAI_CHARSET            = 0xDE,
            EASTEUROPE_CHARSET      = 0xEE,
            OEM_CHARSET             = 0xFF,
        }

        // http://www.pinvoke.net/default.aspx/gdi32.addfontmemresourceex
        [DllImport(Dll, SetLastError = true)]
        public static extern IntPtr AddFontMemResourceEx(byte[] pbFont, uint cbFont, IntPtr pdv, IntPtr pcFonts);

        // http://www.pinvoke.net/default.aspx/gdi32.removefontmemresourceex
        [DllImport(Dll, SetLastError = true)]
        public static extern bool RemoveFontMemResourceEx(IntPtr fh);

        // http://www.pinvoke.net/default.aspx/gdi32.AddFontResource
        [DllImport(Dll, SetLastError = true)]
        public static extern int AddFontResource(string lpszFilename);

        // http://www.pinvoke.net/default.aspx/gdi32.RemoveFontResource
        [DllImport(Dll, SetLastError = true)]
        public static extern bool RemoveFontResource(string lpFileName);

        // http://www.pinvoke.net/default.aspx/gdi32.CreateFont
        [DllImport(Dll, SetLastError = true)]
        public static extern IntPtr CreateFont(
          int nHeight,                // height of font
          int nWidth,                 // average character width
          int nEscapement,            // angle of escapement
          int nOrientation,           // base-line orientation angle
          int fnWeight,               // font weight
          uint fdwItalic,             // italic attribute option
          uint fdwUnderline,          // underline attribute option
          uint fdwStrikeOut,          // strikeout attribute option
          uint fdwCharSet,            // character set identifier
          uint fdwOutputPrecision,    // output precision
          uint fdwClipPrecision,      // clipping precision
          uint fdwQuality,            // output quality
          uint fdwPitchAndFamily,     // pitch and family
          string lpszFace);           // pointer to typeface name string

        // http://www.pinvoke.net/default.aspx/gdi32.SelectObject
        [DllImport(Dll, SetLastError = true)]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        // http://www.pinvoke.net/default.aspx/gdi32.DeleteObject
        [DllImport(Dll, SetLastError = true)]
        public static extern bool DeleteObject(IntPtr hObject);


        // http://msdn.microsoft.com/en-us/library/windows/desktop/dd144870%28v=vs.85%29.aspx
        public struct KERNINGPAIR
        {
            /// <summary>
            /// The field order and sizes must match the native KERNINGPAIR for the array
            /// marshalling in GetKerningPairs: two 16-bit character codes followed by a 32-bit
            /// amount, 8 bytes in all. Reordering or widening these fields would corrupt the
            /// results.
            /// </summary>
            public ushort wFirst;
            public ushort wSecond;
            /// <summary>
            /// The amount is in logical units of the selected font and may be negative, which moves
            /// the pair closer together.
            /// </summary>
            public int iKernAmount;

            /// <summary>
            /// This constructor only copies the three values into the fields, so results built in
            /// managed code have the same shape as pairs read back from GDI.
            /// </summary>
            public KERNINGPAIR(ushort wFirst, ushort wSecond, int iKernAmount)
            {
                this.wFirst = wFirst;
                this.wSecond = wSecond;
                this.iKernAmount = iKernAmount;
            }
        }

        // http://msdn.microsoft.com/en-us/library/windows/desktop/dd144871%28v=vs.85%29.aspx
        [DllImport(Dll, SetLastError = true)]
        public static extern uint GetKerningPairs(IntPtr hdc, uint nNumPairs, [Out] KERNINGPAIR[] lpkrnpair);
    }
}
