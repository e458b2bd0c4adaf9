/*
 * Wraps the native CiLib32.dll for image reading and 24-bit pixel processing on System.Drawing
 * bitmaps, and also exposes its display-mode, shell-association, HTML help and ID3 tag calls. The
 * native readers return a buffer handle plus its size and depth. The handle's rows are copied into
 * a locked 24bpp Bitmap, the bitmap is flipped vertically, and the handle is freed. Most pixel
 * helpers lock the source read-only and a new 24bpp destination read-write, then pass Scan0
 * pointers, strides and sizes to native code, and unlock both before returning. The ID3 helpers
 * move text through preallocated StringBuilders and an ID3TagStruct.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Text;

namespace Zalmevio
{
	public class CsCiLib32
	{
		/// <summary>
		/// Returns a native buffer handle, or IntPtr.Zero on failure, and fills width, height and
		/// bits per pixel through the ref arguments.
		/// </summary>
		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		private static extern IntPtr CiLib_f7JpgRead([MarshalAs(UnmanagedType.LPStr)] string fname,
			ref Int32 xd, ref Int32 yd, ref Int32 bpp);

		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		private static extern IntPtr CiLib_f7DibRead([MarshalAs(UnmanagedType.LPStr)] string fname,
			ref Int32 xd, ref Int32 yd, ref Int32 bpp);

		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		private static extern IntPtr CiLib_f7RgbRead([MarshalAs(UnmanagedType.LPStr)] string fname, Int32 citype,
			ref Int32 xd, ref Int32 yd, ref Int32 bpp);

		/// <summary>
		/// Copies the handle's pixel rows into caller memory, starting at scan0 and advancing
		/// stride bytes per row for height rows.
		/// </summary>
		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		private static extern IntPtr CiLib_hDIB2Scan0(IntPtr hdib, Int32 height, IntPtr scan0, Int32 stride);

		/// <summary>
		/// Releases a handle from the read functions; every non-zero handle must pass through here
		/// once its pixels are copied.
		/// </summary>
		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		public static extern int CiLib_FreeHbuffer(IntPtr hbf);

		/// <summary>
		/// Takes a bit-depth code and the source palette as ARGB UInt32 values, with qlength giving
		/// the entry count, and writes 24bpp pixels into the destination.
		/// </summary>
		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		public static extern int CiLib_ImageConv24(int bpp, Size size, UInt32[] lprgbq, int qlength,
			IntPtr scan0s, int strides, IntPtr scan0d, int strided);

		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		public static extern int CiLib_Gamma24(IntPtr scan0, int stride, Size size, double gamma);

		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		public static extern int CiLib_Zoom24(IntPtr scan0s, int strides, Size sizes, IntPtr scan0d, int strided, Size sized);

		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		public static extern int CiLib_Mosaic24(IntPtr scan0s, IntPtr scan0d, int stride, Size size, int block);

		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		public static extern int CiLib_Tone24(IntPtr scan0s, IntPtr scan0d, int stride, Size size, double dbtone);

		/// <summary>
		/// Works on the destination in place, using the region of size sizex at pts in the source
		/// and ptd in the destination; the int result is returned to the caller as is.
		/// </summary>
		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		public static extern int CiLib_Add24(IntPtr scan0d, int strided, Size sized, Point ptd, IntPtr scan0s, int strides, Size sizes, Point pts, Size sizex);

		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		public static extern void CiLib_GetDisplaySet(out Size size, out int bpp, out int freq);

		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		public static extern bool CiLib_ChangeDisplaySet(Size size, int bpp, int freq);

		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		public static extern bool CiLib_SetShellOpen([MarshalAs(UnmanagedType.LPStr)] string szext,
											[MarshalAs(UnmanagedType.LPStr)] string szacc,
											[MarshalAs(UnmanagedType.LPStr)] string szdsc,
											[MarshalAs(UnmanagedType.LPStr)] string szcmd,
											[MarshalAs(UnmanagedType.LPStr)] string szico);

		/// <summary>
		/// The native side writes into the StringBuilders, so each must already have capacity for
		/// its field plus a terminator.
		/// </summary>
		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		public static extern int CiLib_GetID3Tag([MarshalAs(UnmanagedType.LPStr)] string fnm,
												[MarshalAs(UnmanagedType.LPStr)] StringBuilder id3title,
												[MarshalAs(UnmanagedType.LPStr)] StringBuilder id3artist,
												[MarshalAs(UnmanagedType.LPStr)] StringBuilder id3album,
												[MarshalAs(UnmanagedType.LPStr)] StringBuilder id3comment,
												[MarshalAs(UnmanagedType.LPStr)] StringBuilder id3year,
												ref int id3genre);

		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		public static extern bool CiLib_SetID3Tag([MarshalAs(UnmanagedType.LPStr)] string fnm,
												[MarshalAs(UnmanagedType.LPStr)] string id3title,
												[MarshalAs(UnmanagedType.LPStr)] string id3artist,
												[MarshalAs(UnmanagedType.LPStr)] string id3album,
												[MarshalAs(UnmanagedType.LPStr)] string id3comment,
												[MarshalAs(UnmanagedType.LPStr)] string id3year,
												int id3genre);

		[DllImport("CiLib32.dll", CharSet = CharSet.Ansi)]
		public static extern bool CiLib_HtmlHelp([MarshalAs(UnmanagedType.LPStr)] string szhlp);

		public static bool CsHtmlHelp(string s)
		{
			return CiLib_HtmlHelp(s);
		}

		public static Image f7JpgRead(string fnm)
		{
			Int32 x = 0, y = 0, bpp = 0;
			IntPtr hdib = CiLib_f7JpgRead(fnm, ref x, ref y, ref bpp);
			if (hdib == IntPtr.Zero)
				return null;
			// Only 24-bit data fits the Format24bppRgb bitmap built below, so any other depth
			// frees the handle and yields null.
			if (bpp != 24)
			{
				CiLib_FreeHbuffer(hdib);
				return null;
			}
			// The width and height from the native call size the bitmap, and the locked stride
			// tells the copy where each row begins.
			Bitmap bm = new Bitmap(x, y, PixelFormat.Format24bppRgb);
			BitmapData bmd = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite, bm.PixelFormat);
			CiLib_hDIB2Scan0(hdib, bm.Height, bmd.Scan0, bmd.Stride);
			bm.UnlockBits(bmd);
			// The flip runs after UnlockBits, because the copied rows come out upside down
			// compared with the bitmap's top-down order.
			bm.RotateFlip(RotateFlipType.RotateNoneFlipY);
			// Freed only after the copy, because hDIB2Scan0 reads from this handle.
			CiLib_FreeHbuffer(hdib);

			return bm;
		}

		/// <summary>
		/// Same flow as f7JpgRead, except citype is passed to the native reader.
		/// </summary>
		public static Image f7RgbRead(string fnm, int citype)
		{
			Int32 x = 0, y = 0, bpp = 0;
			IntPtr hdib = CiLib_f7RgbRead(fnm, citype, ref x, ref y, ref bpp);
			if (hdib == IntPtr.Zero)
				return null;
			if (bpp != 24)
			{
				CiLib_FreeHbuffer(hdib);
				return null;
			}
			Bitmap bm = new Bitmap(x, y, PixelFormat.Format24bppRgb);
			BitmapData bmd = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite, bm.PixelFormat);
			CiLib_hDIB2Scan0(hdib, bm.Height, bmd.Scan0, bmd.Stride);
			bm.UnlockBits(bmd);
			bm.RotateFlip(RotateFlipType.RotateNoneFlipY);
			CiLib_FreeHbuffer(hdib);

			return bm;
		}

		/// <summary>
		/// Any exception from Image.FromFile gives null. On success the file stays locked until the
		/// returned Image is disposed.
		/// </summary>
		public static Image f7ImageRead(string fnm)
		{
			Image oImage;
			try
			{
				oImage = Image.FromFile(fnm);
			}
			catch
			{
				return null;
			}
			return oImage;
		}

		/// <summary>
		/// The bpp output stays 0 when the format is not in the list, for example 24bpp, and the
		/// loaded image is then returned as is. Both 16bpp variants report 16 here, but
		/// f7ImageConv24 passes 15 for RGB555 to the native side.
		/// </summary>
		public static Image f7ImageReadForce24bpp(string fnm, out Int32 bpp)
		{
			bpp = 0;
			Image bmi;
			try
			{
				bmi = Image.FromFile(fnm);
			}
			catch
			{
				return null;
			}
			if (bmi.PixelFormat == PixelFormat.Format1bppIndexed)
				bpp = 1;
			else if (bmi.PixelFormat == PixelFormat.Format4bppIndexed)
				bpp = 4;
			else if (bmi.PixelFormat == PixelFormat.Format8bppIndexed)
				bpp = 8;
			else if (bmi.PixelFormat == PixelFormat.Format32bppArgb)
				bpp = 32;
			else if (bmi.PixelFormat == PixelFormat.Format32bppRgb)
				bpp = 32;
			else if (bmi.PixelFormat == PixelFormat.Format16bppRgb565)
				bpp = 16;
			else if (bmi.PixelFormat == PixelFormat.Format16bppRgb555)
				bpp = 16;
			else
				return bmi;

			// The loaded input is disposed after conversion, so only the new 24bpp image stays
			// alive.
			Image bmo = f7ImageConv24((Bitmap)bmi);
			bmi.Dispose();

			return bmo;
		}

		/// <summary>
		/// Gives null for a null bitmap or for any format not listed, including Format24bppRgb
		/// itself. The bpp code tells the native converter how to read source pixels, so 555 and
		/// 565 get separate codes.
		/// </summary>
		public static Image f7ImageConv24(Bitmap bms)
		{
			if (bms == null)
				return null;
			Int32 bpp = 0;
			if (bms.PixelFormat == PixelFormat.Format1bppIndexed)
				bpp = 1;
			else if (bms.PixelFormat == PixelFormat.Format4bppIndexed)
				bpp = 4;
			else if (bms.PixelFormat == PixelFormat.Format8bppIndexed)
				bpp = 8;
			else if (bms.PixelFormat == PixelFormat.Format32bppArgb)
				bpp = 32;
			else if (bms.PixelFormat == PixelFormat.Format32bppRgb)
				bpp = 32;
			else if (bms.PixelFormat == PixelFormat.Format16bppRgb555)
				bpp = 15;
			else if (bms.PixelFormat == PixelFormat.Format16bppRgb565)
				bpp = 16;
			else
				return null;

			Bitmap bmd = new Bitmap(bms.Width, bms.Height, PixelFormat.Format24bppRgb);

			// Copied so native code can map indexed pixel values to colours; the length is passed
			// alongside.
			UInt32[] lprgbq = new UInt32[bms.Palette.Entries.Length];
			for (int i = 0; i < bms.Palette.Entries.Length; i++)
				lprgbq[i] = (UInt32)bms.Palette.Entries[i].ToArgb();

			// The source is locked in its own pixel format, so native code gets the raw layout
			// that the bpp code describes.
			BitmapData bmds = bms.LockBits(new Rectangle(0, 0, bms.Width, bms.Height), ImageLockMode.ReadOnly, bms.PixelFormat);
			BitmapData bmdd = bmd.LockBits(new Rectangle(0, 0, bmd.Width, bmd.Height), ImageLockMode.ReadWrite, bmd.PixelFormat);

			CiLib_ImageConv24(bpp, bms.Size, lprgbq, lprgbq.Length, bmds.Scan0, bmds.Stride, bmdd.Scan0, bmdd.Stride);

			bms.UnlockBits(bmds);
			bmd.UnlockBits(bmdd);

			return bmd;
		}

		/// <summary>
		/// There is no format check. The source is locked in its own format, but native code
		/// receives only its stride and size, so the source is expected to be 24bpp.
		/// </summary>
		public static Bitmap f7ImageZoom24(Bitmap bms, Size sized)
		{
			Bitmap bmd = new Bitmap(sized.Width, sized.Height, PixelFormat.Format24bppRgb);

			BitmapData bmds = bms.LockBits(new Rectangle(0, 0, bms.Width, bms.Height), ImageLockMode.ReadOnly, bms.PixelFormat);
			BitmapData bmdd = bmd.LockBits(new Rectangle(0, 0, bmd.Width, bmd.Height), ImageLockMode.ReadWrite, bmd.PixelFormat);

			CiLib_Zoom24(bmds.Scan0, bmds.Stride, bms.Size, bmdd.Scan0, bmdd.Stride, bmd.Size);

			bms.UnlockBits(bmds);
			bmd.UnlockBits(bmdd);

			return bmd;
		}

		public static Bitmap f7ImageMosaic24(Bitmap bms, int block)
		{
			Bitmap bmd = new Bitmap(bms.Width, bms.Height, PixelFormat.Format24bppRgb);

			BitmapData bmds = bms.LockBits(new Rectangle(0, 0, bms.Width, bms.Height), ImageLockMode.ReadOnly, bms.PixelFormat);
			BitmapData bmdd = bmd.LockBits(new Rectangle(0, 0, bmd.Width, bmd.Height), ImageLockMode.ReadWrite, bmd.PixelFormat);

			// The source stride is used for both buffers. This works only because the destination
			// has the same width and is 24bpp too. For example, width 101 needs 303 bytes per row,
			// and both strides pad to 304.
			CiLib_Mosaic24(bmds.Scan0, bmdd.Scan0, bmds.Stride, bms.Size, block);

			bms.UnlockBits(bmds);
			bmd.UnlockBits(bmdd);

			return bmd;
		}

		public static Bitmap f7ImageTone24(Bitmap bms, double dbtone)
		{
			Bitmap bmd = new Bitmap(bms.Width, bms.Height, PixelFormat.Format24bppRgb);

			BitmapData bmds = bms.LockBits(new Rectangle(0, 0, bms.Width, bms.Height), ImageLockMode.ReadOnly, bms.PixelFormat);
			BitmapData bmdd = bmd.LockBits(new Rectangle(0, 0, bmd.Width, bmd.Height), ImageLockMode.ReadWrite, bmd.PixelFormat);

			// As in f7ImageMosaic24, one stride covers both buffers, so the source must be 24bpp
			// with the same width.
			CiLib_Tone24(bmds.Scan0, bmdd.Scan0, bmds.Stride, bms.Size, dbtone);

			bms.UnlockBits(bmds);
			bmd.UnlockBits(bmdd);

			return bmd;
		}

		/// <summary>
		/// Adjusts pixels in place inside the passed bitmap. Bitmaps that are not Format24bppRgb
		/// are left untouched without any signal.
		/// </summary>
		public static void f7ImageGamma24(ref Bitmap bm, double gamma)
		{
			if (bm.PixelFormat != PixelFormat.Format24bppRgb)
				return;

			BitmapData bmda = bm.LockBits(new Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite, bm.PixelFormat);

			CiLib_Gamma24(bmda.Scan0, bmda.Stride,bm.Size, gamma);

			bm.UnlockBits(bmda);
		}

		/// <summary>
		/// bmd and bms must be different Bitmap objects, because locking a bitmap that is already
		/// locked fails.
		/// </summary>
		public static int f7ImageAdd24(Bitmap bmd, Point ptd,
			Bitmap bms, Point pts, Size sizex)
		{
			BitmapData bmds = bms.LockBits(new Rectangle(0, 0, bms.Width, bms.Height), ImageLockMode.ReadOnly, bms.PixelFormat);
			BitmapData bmdd = bmd.LockBits(new Rectangle(0, 0, bmd.Width, bmd.Height), ImageLockMode.ReadWrite, bmd.PixelFormat);

			int len=CiLib_Add24(bmdd.Scan0, bmdd.Stride, bmd.Size, ptd,
					bmds.Scan0, bmds.Stride, bms.Size, pts, sizex);

			bms.UnlockBits(bmds);
			bmd.UnlockBits(bmdd);

			return len;
		}

		public static void GetDisplaySet(out Size size, out int bpp, out int freq)
		{
			CiLib_GetDisplaySet(out size, out bpp, out freq);
		}
		
		public static bool ChangeDisplaySet(Size size, int bpp, int freq)
		{
			// Returns whatever the native call reports for the requested size, depth and refresh
			// rate.
			return CiLib_ChangeDisplaySet(size, bpp, freq);
		}

		public static bool SetShellOpen(string ext, string acc, string dsc, string cmd, string ico)
		{
			// The five strings go to native code unchanged as ANSI strings.
			return CiLib_SetShellOpen(ext, acc, dsc, cmd, ico);
		}

		public static int GetID3TAG(string fnm, out ID3TagStruct id3tag)
		{
			// Sized for the ID3v1 fixed fields: 30 characters for the text fields and 4 for the
			// year, each plus one for the terminator.
			StringBuilder sbTitle = new StringBuilder(30 + 1);
			StringBuilder sbArtist = new StringBuilder(30 + 1);
			StringBuilder sbAlbum = new StringBuilder(30 + 1);
			StringBuilder sbComment = new StringBuilder(30 + 1);
			StringBuilder sbYear = new StringBuilder(4 + 1);
			int genre = 0;
			int r = CiLib_GetID3Tag(fnm, sbTitle, sbArtist, sbAlbum, sbComment, sbYear, ref genre);
			// Only a result of 1 counts as success. Any other value leaves all strings empty and
			// genre at 0, and r is returned so the caller can tell the cases apart.
			if (r == 1)
			{
				// Trim strips the padding spaces that fixed-width tag fields often carry.
				id3tag.title = sbTitle.ToString().Trim();
				id3tag.artist = sbArtist.ToString().Trim();
				id3tag.album = sbAlbum.ToString().Trim();
				id3tag.comment = sbComment.ToString().Trim();
				id3tag.year = sbYear.ToString().Trim();
				id3tag.genre = genre;
			}
			else
			{
				id3tag.title = "";
				id3tag.artist = "";
				id3tag.album = "";
				id3tag.comment = "";
				id3tag.year = "";
				id3tag.genre = 0;
			}
			return r;
		}

		public static bool SetID3TAG(string fnm, ID3TagStruct id3)
		{
			// The strings are not trimmed or length-checked here, so how overlong values are
			// handled is left to the native call.
			return CiLib_SetID3Tag(fnm, id3.title, id3.artist, id3.album,
										id3.comment, id3.year, id3.genre);
		}
	}

	/// <summary>
	/// Plain data used by GetID3TAG and SetID3TAG. After a failed read, every string is empty
	/// rather than null.
	/// </summary>
	public struct ID3TagStruct
	{
		public String title;
		public String artist;
		public String album;
		public String year;
		public String comment;
		public Int32 genre;
	}
}
