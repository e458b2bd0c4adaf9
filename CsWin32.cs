/*
 * Wraps a few Win32 calls from user32 and kernel32 as static helpers: a system beep, a key-down
 * test, a thread sleep, and typed reads and writes of INI-style profile files. It also gives a
 * byte length under code page 932 and a C-style string-to-int. The profile helpers come in int,
 * string and bool overloads that share one file format: bools are written as 0 or 1 and read back
 * as false for zero and true for any other number except -1. No state is kept between calls, and
 * each call names its own section, key and file.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using System.Text;

namespace Zalmevio
{
    /// <summary>
    /// Values are cast to UInt32 and passed unchanged to MessageBeep, with MB_OK being 0.
    /// </summary>
    public enum MbSounds
    {
        MB_OK =0,
        MB_ICONHAND = 0x00000010,
        MB_ICONQUESTION = 0x00000020,
        MB_ICONEXCLAMATION = 0x00000030,
        MB_ICONASTERISK = 0x00000040,
    }
    public class CsWin32
    {
        [DllImport("user32.dll")]
        private static extern Int32 MessageBeep(UInt32 n);

        [DllImport("user32.dll")]
        public static extern Int16 GetAsyncKeyState(int vkey);

        [DllImport("kernel32.dll")]
        private static extern Int32 GetPrivateProfileInt(
            [MarshalAs(UnmanagedType.LPStr)] string lpSection,
            [MarshalAs(UnmanagedType.LPStr)] string lpKeyName,
            Int32 nDefault,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName);

        [DllImport("kernel32.dll")]
        private static extern UInt32 GetPrivateProfileString(
            [MarshalAs(UnmanagedType.LPStr)] string lpSection,
            [MarshalAs(UnmanagedType.LPStr)] string lpKeyName,
            [MarshalAs(UnmanagedType.LPStr)] string lpDefault,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder lpReturnedString,
            UInt32 nSize,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName);

        [DllImport("kernel32.dll")]
        private static extern bool WritePrivateProfileString(
            [MarshalAs(UnmanagedType.LPStr)] string lpSection,
            [MarshalAs(UnmanagedType.LPStr)] string lpKeyName,
            [MarshalAs(UnmanagedType.LPStr)] string lpSzvalue,
            [MarshalAs(UnmanagedType.LPStr)] string lpFileName);
        public static void CsBeep(MbSounds snd)
        {
            MessageBeep((UInt32)snd);
        }
        public static bool CsGetAsyncKeyState(Keys key)
        {
            // Only the high bit 0x8000 is tested, which is set while the key is held down at the
            // moment of the call.
            if ((GetAsyncKeyState((int)key) & 0x8000) == 0)
                return false;
            else
                return true;
        }
        /// <summary>
        /// waiting
        /// </summary>
        public static void CsSleep(int msec)
        {
            Thread.Sleep(msec);
        }
        public static Int32 CsGetProfile(string section, string keyname,
			Int32 defval, string profile)
        {
            return GetPrivateProfileInt(section, keyname, defval, profile);
        }
        public static string CsGetProfile(string section, string keyname,
			string defval, string profile)
        {
            // The buffer holds 1024 characters, and its capacity is passed as nSize so the API
            // never writes past it; longer stored values come back cut short.
            StringBuilder sb = new StringBuilder(1024);
            UInt32 siz = Convert.ToUInt32(sb.Capacity);
            GetPrivateProfileString(section, keyname, defval, sb, siz, profile);
            return sb.ToString();
        }
        public static bool CsGetProfile(string section, string keyname,
			bool defval, string profile)
        {
            Int32 data;
            bool b;
            // -1 serves as the marker for a missing key, so a key that actually stores -1 also
            // yields defval; for example "0" gives false, "5" gives true, and an absent key gives
            // defval.
            data = GetPrivateProfileInt(section, keyname, -1, profile);
            if (data == -1)
                b = defval;
            else if (data == 0)
                b = false;
            else
                b = true;
            return b;
        }
        public static void CsWriteProfile(string section, string keyname,
			Int32 setval, string profile)
        {
            // The int is stored as its decimal text, which the Int32 overload of CsGetProfile
            // reads back.
            WritePrivateProfileString(section, keyname, setval.ToString(), profile);
        }
        public static void CsWriteProfile(string section, string keyname,
			string setval, string profile)
        {
            WritePrivateProfileString(section, keyname, setval, profile);
        }
        public static void CsWriteProfile(string section, string keyname,
			bool setval, string profile)
        {
            Int32 tmp;
            // Writing 0 or 1 keeps the value readable by the bool overload of CsGetProfile, which
            // maps 0 to false and 1 to true.
            if (setval == false)
                tmp = 0;
            else
                tmp = 1;
            WritePrivateProfileString(section, keyname, tmp.ToString(), profile);
        }
        public static Int32 CsStrlen(string s)
        {
            // Counts encoded bytes rather than characters, so a character encoded in two bytes
            // adds 2 while "A" adds 1.
            return Encoding.GetEncoding(932).GetBytes(s).Length;
        }
        public static Int32 atoi(string sval)
        {
            // Empty text returns 0 instead of throwing; any other text goes to Convert.ToInt32,
            // which throws FormatException for non-numeric text and OverflowException outside the
            // Int32 range.
            if (sval.Length== 0)
                return 0;
            return Convert.ToInt32(sval);
        }
    }

}
