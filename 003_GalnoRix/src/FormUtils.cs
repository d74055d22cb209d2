/*
 * Declares three parameterless exception types and FormUtils, a static helper for zoom levels and
 * keyboard accelerators. Zoom levels are index positions in TaxFormDPIList, so the first and last
 * zoom values are that array's bounds. IsAccel translates a virtual key through the current
 * keyboard state with GetAsciiCharacter. It then compares the result with the character that
 * follows '&' in a caption.
 */
using System;
using System.Runtime.InteropServices;

using System.Windows.Forms;

namespace GalnoRix {
    public class EFontsListError : Exception {
        public EFontsListError() { }
        }

    public class EPensListError : Exception {
        public EPensListError() { }
        }

    public class EBrushesListError : Exception {
        public EBrushesListError() { }
        }

    public class FormUtils {
        // Public constants
        public const string ZOOM_INDEX_KEYNAME = "ZoomIndex";
        public const int MAX_DPI = 300;        
        public const int MIN_DPI = 20;
        public const int DEFAULT_MAX_GIFI_LINES = 1000;
        public const string GIFINOTES_LINE_STR = "123456789012345678901234567890123456789012345678901234567890123456789012345678";
        public const string FieldBackgroundGray10 = "FieldBackgroundGray10";
        public const int LeftBorder = 1;
        public const int RightBorder = 2;


        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int MulDiv(int nNumber, int nNumerator, int nDenominator);

        public static int[] TaxFormDPIList = new int[] {
		        86, 
		        95, 
		        104,
		        113,
		        120, 
		        150, 
		        175 
            };

        /// <summary>
        /// The lower bound is 0; with seven entries, GetLastZoomPercent gives 6. GetFirstDPIIndex
        /// and GetLastDPIIndex return these same indexes as ints.
        /// </summary>
        public static TCCHZoomPercent GetFirstZoomPercent() {
	        return (TCCHZoomPercent)(TaxFormDPIList.GetLowerBound(0));
            }

        public static TCCHZoomPercent GetLastZoomPercent() {
	        return (TCCHZoomPercent)(TaxFormDPIList.GetUpperBound(0));
            }

        public static int GetFirstDPIIndex() {
	        return (int)GetFirstZoomPercent();
            }

        public static int GetLastDPIIndex() {
	        int Result = (int)GetLastZoomPercent();
	        return Result;
        }  

        [DllImport("User32.dll")]
        private static extern int ToAscii(int uVirtKey, int uScanCode, byte[] lpbKeyState, byte[] lpChar, int uFlags);

        [DllImport("User32.dll")]
        private static extern int GetKeyboardState(byte[] pbKeyState);

        // Static method for getting the ASCII character equivalent of a keyboard key.
        public static char GetAsciiCharacter(int keyValue, int uScanCode) {
	        // GetKeyboardState needs one byte per virtual key, so the buffer has 256 entries.
	        // ToAscii returns 1 for a single character; 0 (no translation) and 2 (two characters)
	        // both produce '\0'.
	        byte[]KeyboardState = new byte[256];
	        GetKeyboardState(KeyboardState);
	        byte[]s = new byte[2];

	        if (ToAscii(keyValue, uScanCode, KeyboardState, s, 0) == 1)
		        return (char)s[0];
	        else
		        return '\0';
        }

        /// <summary>
        /// Compares case-insensitively under the current culture. For "&amp;Save", iCharStart is 0
        /// and 'S' is compared, so the key for 's' matches. A caption with no '&amp;', or ending in
        /// '&amp;', returns false.
        /// </summary>
        public static bool IsAccel (int keyValue, string accelString) {
            StringComparer c = StringComparer.CurrentCultureIgnoreCase;

            char charKey = GetAsciiCharacter(keyValue, 0);

            int iCharStart = accelString.IndexOf('&');
            if (iCharStart > -1 && (iCharStart + 1 < accelString.Length)) {
                return c.Equals(charKey.ToString(), accelString[iCharStart + 1].ToString());
                }

            return false;
            }

        }
    }
