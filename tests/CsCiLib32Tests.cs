/*
 * Checks the image helpers of CsCiLib32 pixel by pixel. They read JPEG, BMP, GIF and PNG files,
 * widen indexed bitmaps to 24 bpp, and apply zoom, mosaic, tone, gamma and additive blending. Two
 * further tests cover the thumbnails that CiList builds when the board adds files, and ID3 tags on
 * MP3 files. Small bitmaps made by Pixels give results that can be worked out by hand, and Near
 * allows a tolerance for lossy or resampled output.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace Zalmevio
{
	/// <summary>
	/// CsCiLib32 and the thumbnails of CiList, over the CiLib32 replacement of stubs/.
	/// </summary>
	public class CsCiLib32Tests
	{
		private string m_dir = Fixture.Dir();

		private static Bitmap Pixels(params Color[] c)
		{
			// The four colours fill the 2x2 bitmap row by row: index i goes to x=i%2, y=i/2.
			Bitmap bm = new Bitmap(2, 2, PixelFormat.Format24bppRgb);
			for (int i = 0; i < 4; i++)
				bm.SetPixel(i % 2, i / 2, c[i]);
			return bm;
		}

		private static void Near(Color want, Color got, int tol)
		{
			// Each channel may differ by at most tol.
			Assert.True(Math.Abs(want.R - got.R) <= tol && Math.Abs(want.G - got.G) <= tol && Math.Abs(want.B - got.B) <= tol,
				want + " / " + got);
		}

		[Fact]
		public void ReadingImages()
		{
			string jpg = Fixture.Image(m_dir, "a.jpg", 64, 48, Color.Blue, ImageFormat.Jpeg);
			Bitmap j = (Bitmap)CsCiLib32.f7JpgRead(jpg);
			Assert.Equal(new Size(64, 48), j.Size);
			// JPEG is lossy, so colours are compared within a tolerance.
			Near(Color.Blue, j.GetPixel(40, 40), 8);
			Near(Color.White, j.GetPixel(0, 0), 40);		// upright: the white corner stays at the top

			string bmp = Fixture.Image(m_dir, "b.bmp", 5, 3, Color.FromArgb(10, 200, 30), ImageFormat.Bmp);
			Bitmap d = (Bitmap)CsCiLib32.f7RgbRead(bmp, (int)CiTypes.FF_DIB);
			Assert.Equal(new Size(5, 3), d.Size);
			// Pixel (4,2) is the bottom-right of the 5x3 bitmap; finding the set colour there and
			// white at (0,0) shows that the BMP's rows come out upright.
			Assert.Equal(Color.FromArgb(10, 200, 30).ToArgb(), d.GetPixel(4, 2).ToArgb());
			Assert.Equal(Color.White.ToArgb(), d.GetPixel(0, 0).ToArgb());
			// FF_PCD has no decoder, so the read gives null.
			Assert.Null(CsCiLib32.f7RgbRead(bmp, (int)CiTypes.FF_PCD));	// no decoder for PCD
			File.WriteAllText(Path.Combine(m_dir, "x.jpg"), "no picture");
			Assert.Null(CsCiLib32.f7JpgRead(Path.Combine(m_dir, "x.jpg")));
			Assert.Null(CsCiLib32.f7JpgRead(Path.Combine(m_dir, "none.jpg")));

			string gif = Fixture.Image(m_dir, "c.gif", 6, 4, Color.Yellow, ImageFormat.Gif);
			int bpp;
			Image g = CsCiLib32.f7ImageReadForce24bpp(gif, out bpp);
			// bpp reports the source depth, 8 for the GIF, while the image returned is 24 bpp.
			Assert.Equal(8, bpp);
			Assert.Equal(PixelFormat.Format24bppRgb, g.PixelFormat);
			Assert.Equal(((Bitmap)Image.FromFile(gif)).GetPixel(3, 3).ToArgb(), ((Bitmap)g).GetPixel(3, 3).ToArgb());

			string png = Path.Combine(m_dir, "d.png");
			using (Bitmap a = new Bitmap(3, 3, PixelFormat.Format32bppArgb))
			{
				a.SetPixel(1, 2, Color.FromArgb(255, 1, 2, 3));
				a.Save(png, ImageFormat.Png);
			}
			Image p = CsCiLib32.f7ImageReadForce24bpp(png, out bpp);
			Assert.Equal(32, bpp);
			Assert.Equal(PixelFormat.Format24bppRgb, p.PixelFormat);
			// Alpha is dropped and the colour (1,2,3) is kept exactly.
			Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), ((Bitmap)p).GetPixel(1, 2).ToArgb());
			// An unreadable file gives null.
			Assert.Null(CsCiLib32.f7ImageReadForce24bpp(Path.Combine(m_dir, "x.jpg"), out bpp));
		}

		[Fact]
		public void ConvertingIndexedPixels()
		{
			Bitmap one = new Bitmap(9, 1, PixelFormat.Format1bppIndexed);
			BitmapData bd = one.LockBits(new Rectangle(0, 0, 9, 1), ImageLockMode.WriteOnly, one.PixelFormat);
			System.Runtime.InteropServices.Marshal.Copy(new byte[] { 0x41, 0x80 }, 0, bd.Scan0, 2);	// pixels 1, 7 and 8 set
			one.UnlockBits(bd);
			Bitmap c = (Bitmap)CsCiLib32.f7ImageConv24(one);
			// The default 1-bpp palette maps a set bit to white and a clear bit to black.
			Assert.Equal(Color.White.ToArgb(), c.GetPixel(1, 0).ToArgb());
			Assert.Equal(Color.Black.ToArgb(), c.GetPixel(2, 0).ToArgb());
			Assert.Equal(Color.White.ToArgb(), c.GetPixel(8, 0).ToArgb());

			Bitmap four = new Bitmap(2, 1, PixelFormat.Format4bppIndexed);
			bd = four.LockBits(new Rectangle(0, 0, 2, 1), ImageLockMode.WriteOnly, four.PixelFormat);
			System.Runtime.InteropServices.Marshal.WriteByte(bd.Scan0, 0x1C);	// indexes 1 and 12
			four.UnlockBits(bd);
			c = (Bitmap)CsCiLib32.f7ImageConv24(four);
			Assert.Equal(four.Palette.Entries[1].ToArgb(), c.GetPixel(0, 0).ToArgb());
			Assert.Equal(four.Palette.Entries[12].ToArgb(), c.GetPixel(1, 0).ToArgb());
			// An image that is already 24 bpp is not converted and gives null.
			Assert.Null(CsCiLib32.f7ImageConv24(new Bitmap(1, 1, PixelFormat.Format24bppRgb)));
		}

		[Fact]
		public void ImageEffects()
		{
			Bitmap src = Pixels(Color.FromArgb(200, 0, 0), Color.FromArgb(0, 100, 0), Color.FromArgb(0, 0, 40), Color.FromArgb(100, 100, 100));

			// Zooming 2x2 to 8x8 leaves each 4x4 quarter near its source colour, with a tolerance
			// of 40 for interpolation.
			Bitmap z = CsCiLib32.f7ImageZoom24(src, new Size(8, 8));
			Near(Color.FromArgb(200, 0, 0), z.GetPixel(1, 1), 40);
			Near(Color.FromArgb(100, 100, 100), z.GetPixel(6, 6), 40);

			Bitmap m = CsCiLib32.f7ImageMosaic24(src, 2);
			// Mosaic with a block of 2 averages all four pixels: R (200+0+0+100)/4=75, G
			// (0+100+0+100)/4=50, B (0+0+40+100)/4=35.
			Assert.Equal(Color.FromArgb(75, 50, 35).ToArgb(), m.GetPixel(0, 0).ToArgb());
			Assert.Equal(Color.FromArgb(75, 50, 35).ToArgb(), m.GetPixel(1, 1).ToArgb());

			Bitmap t = CsCiLib32.f7ImageTone24(src, 1.5);
			// Tone 1.5 multiplies each channel and clips the result: 200*1.5=300 becomes 255, and
			// 100*1.5=150.
			Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), t.GetPixel(0, 0).ToArgb());
			Assert.Equal(Color.FromArgb(150, 150, 150).ToArgb(), t.GetPixel(1, 1).ToArgb());

			Bitmap g = Pixels(Color.FromArgb(64, 0, 255), Color.Black, Color.Black, Color.Black);
			CsCiLib32.f7ImageGamma24(ref g, 2.0);
			// Gamma 2.0 raises each channel to the power 1/2, so 255*sqrt(64/255) comes to about
			// 128 while 0 and 255 stay as they are.
			Assert.Equal(Color.FromArgb(128, 0, 255).ToArgb(), g.GetPixel(0, 0).ToArgb());

			Bitmap dst = Pixels(Color.FromArgb(100, 100, 100), Color.FromArgb(100, 100, 100), Color.FromArgb(1, 2, 3), Color.FromArgb(1, 2, 3));
			// The 2x2 source placed at (1,0) in a 2x2 target has only one column of room, so 1x2 =
			// 2 pixels are blended.
			Assert.Equal(2, CsCiLib32.f7ImageAdd24(dst, new Point(1, 0), src, new Point(0, 0), new Size(2, 2)));	// clipped to 1x2
			Assert.Equal(Color.FromArgb(100, 100, 100).ToArgb(), dst.GetPixel(0, 0).ToArgb());
			// Blending adds and clips: (100,100,100)+(200,0,0) gives (255,100,100), and
			// (1,2,3)+(0,0,40) gives (1,2,43), while column 0 stays unchanged.
			Assert.Equal(Color.FromArgb(255, 100, 100).ToArgb(), dst.GetPixel(1, 0).ToArgb());
			Assert.Equal(Color.FromArgb(1, 2, 43).ToArgb(), dst.GetPixel(1, 1).ToArgb());
		}

		[Fact]
		public void ThumbnailsOfEveryReadableType()
		{
			CiList list = new CiList();
			CPanelBoard b = Fixture.Board(list, new List<string>());
			b.AttachCItemList(list, 0, -1);
			string[] f = {
				Fixture.Image(m_dir, "a.jpg", 300, 150, Color.Red, ImageFormat.Jpeg),
				Fixture.Image(m_dir, "b.bmp", 50, 200, Color.Green, ImageFormat.Bmp),
				Fixture.Image(m_dir, "c.png", 40, 30, Color.Blue, ImageFormat.Png),
				Fixture.Image(m_dir, "d.gif", 120, 120, Color.Yellow, ImageFormat.Gif) };
			foreach (string s in f)
				Assert.Equal(1, b.CItemAdd(s));
			Assert.Equal(0, b.CItemAdd(f[0]));				// already there
			Assert.Equal(-1, b.CItemAdd(Path.Combine(m_dir, "e.txt")));
			// Thumbnails fit within 96 pixels and keep the aspect ratio: 300x150 becomes 96x48,
			// 50x200 becomes 24x96 and 120x120 becomes 96x96, while the smaller 40x30 is not
			// enlarged.
			Size[] thumb = { new Size(96, 48), new Size(24, 96), new Size(40, 30), new Size(96, 96) };
			Size[] org = { new Size(300, 150), new Size(50, 200), new Size(40, 30), new Size(120, 120) };
			short[] bpp = { 24, 24, 24, 8 };
			for (int i = 0; i < 4; i++)
			{
				CiItem ci = list.Item(i);
				Assert.Equal(thumb[i], ci.imgThumb.Size);
				Assert.Equal(org[i], new Size(ci.orgWidth, ci.orgHeight));
				if (i != 2)									// a 24-bpp PNG is read as it is, its bpp left 0
					Assert.Equal(bpp[i], ci.orgBpp);
				Assert.InRange(ci.lenThumb, 100u, 7168u);
				// Thumbnail data is stored as JPEG, whose data begins with the byte 0xFF.
				Assert.Equal(0xFF, ci.bufThumb[0]);			// JPEG data
			}
			Near(Color.Red, ((Bitmap)list.Item(0).imgThumb).GetPixel(50, 40), 10);

			// UpdateThumb replaces only the thumbnail, taking it from another file, and leaves the
			// original size at 300x150; RebuildThumb then rebuilds it from the item's own file.
			Assert.True(list.UpdateThumb(0, f[1]));
			Assert.Equal(thumb[1], list.Item(0).imgThumb.Size);
			Assert.Equal(new Size(300, 150), new Size(list.Item(0).orgWidth, list.Item(0).orgHeight));
			Assert.True(list.UpdateThumb(1, f[3]));
			Assert.Equal(thumb[3], list.Item(1).imgThumb.Size);
			Assert.True(list.RebuildThumb(0));
			Assert.Equal(thumb[0], list.Item(0).imgThumb.Size);
			Assert.True(list.RebuildThumb(1));
			Assert.Equal(thumb[1], list.Item(1).imgThumb.Size);
			// RebuildThumb also refills the original size, so the width cleared here comes back as
			// 40.
			list.Item(2).orgWidth = 0;
			Assert.True(list.RebuildThumb(2));
			Assert.Equal(40, list.Item(2).orgWidth);

			string bad = Path.Combine(m_dir, "bad.jpg");
			File.WriteAllText(bad, "no picture");
			// An unreadable picture is still added, with no thumbnail data and a 96x96 image in
			// its place, and it cannot be rebuilt.
			Assert.Equal(1, b.CItemAdd(bad));
			Assert.Equal(0u, list.Item(4).lenThumb);
			Assert.Equal(new Size(96, 96), list.Item(4).imgThumb.Size);
			Assert.False(list.RebuildThumb(4));
			Assert.False(list.UpdateThumb(4, bad));
			// Index 9 holds no item.
			Assert.False(list.UpdateThumb(9, f[0]));
		}

		[Fact]
		public void Id3TagsAndTheirComment()
		{
			string mp3 = Path.Combine(m_dir, "song.mp3");
			File.WriteAllBytes(mp3, new byte[300]);
			ID3TagStruct tag;
			// GetID3TAG returns 0 for a file without a tag, 1 when a tag is read, and -1 when the
			// file is missing.
			Assert.Equal(0, CsCiLib32.GetID3TAG(mp3, out tag));
			Assert.Equal(-1, CsCiLib32.GetID3TAG(Path.Combine(m_dir, "none.mp3"), out tag));
			tag = new ID3TagStruct { title = "Old", artist = "Nobody", album = "A", comment = "", year = "1999", genre = 1 };
			Assert.True(CsCiLib32.SetID3TAG(mp3, tag));
			tag = new ID3TagStruct { title = "Song", artist = "Singer", album = "Album", comment = "c", year = "2004", genre = 17 };
			Assert.True(CsCiLib32.SetID3TAG(mp3, tag));
			// An ID3v1 tag takes 128 bytes at the end of the file, and writing twice still leaves
			// only one tag.
			Assert.Equal(300 + 128, new FileInfo(mp3).Length);		// replaced, not appended twice
			ID3TagStruct back;
			Assert.Equal(1, CsCiLib32.GetID3TAG(mp3, out back));
			Assert.Equal(tag, back);

			CiList list = new CiList();
			list.Add(new CiItem(mp3));
			// Adding an MP3 puts "artist／title" from its tag into the comment.
			Assert.Equal("Singer／Song", list.Item(0).Comment);
			Assert.Equal(CiTypes.FF_MP3, list.Item(0).ciType);
			Assert.False(CsCiLib32.SetID3TAG(Path.Combine(m_dir, "none.mp3"), tag));
		}
	}
}
