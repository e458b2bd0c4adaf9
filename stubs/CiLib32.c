/*
 * stubs/CiLib32.c: a replacement, written for this project, for the maker's native image library
 * CiLib32.dll, which cannot be had. It holds only the entry points that the C# code calls.
 *
 * Real work: reading JPEG, BMP, TGA, GIF and PNG files (decoded by Debian's libstb), pixel format
 * conversion to 24 bpp, zoom, mosaic, tone, gamma and add on 24-bpp pixels, thumbnails (a libgdiplus
 * bitmap as the HBITMAP, the data as JPEG of at most 7168 bytes) and ID3v1 tags.
 * PCD, MAG, Q0 and RAW files have no served decoder: reading them returns 0.
 * Plain stand-ins, as Windows and the display device are not rebuilt: GetDisplaySet reports the X
 * screen, ChangeDisplaySet, SetShellOpen and HtmlHelp return false, GetHCursor returns 0.
 * Built by gcc into libCiLib32.so, which Mono finds for DllImport("CiLib32.dll").
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <math.h>
#include <stb/stb_image.h>
#include <stb/stb_image_write.h>
#include <stb/stb_image_resize.h>
#include <X11/Xlib.h>

typedef struct { int cx, cy; } SIZE;
typedef struct { int x, y; } POINT;

/* a buffer of this library: a bottom-up 24-bit DIB */
typedef struct { int w, h, stride; unsigned char bits[]; } DIBBUF;

#define MAX_THUMBLEN (7 * 1024)
#define THUMB 96

/* libgdiplus, where Mono's System.Drawing keeps its bitmaps */
int GdipCreateBitmapFromScan0(int w, int h, int stride, int format, unsigned char *scan0, void **bitmap);
int GdipBitmapSetPixel(void *bitmap, int x, int y, unsigned int argb);
int GdipDisposeImage(void *image);
#define PixelFormat32bppRGB 0x00022009

static unsigned char clamp(double v)
{
	return v < 0 ? 0 : v > 255 ? 255 : (unsigned char)(v + 0.5);
}

/* RGB pixels of a file of the types JPG, DIB, TGA, GIF and PNG, NULL for the others */
static unsigned char *load(const char *fname, int citype, int *w, int *h, int *bpp)
{
	int comp;
	if (citype != 1 && citype != 2 && citype != 3 && citype != 8 && citype != 9)
		return NULL;
	unsigned char *px = stbi_load(fname, w, h, &comp, 3);
	if (px != NULL)
		*bpp = citype == 8 ? 8 : comp * 8;
	return px;
}

static void *readdib(const char *fname, int citype, int *xd, int *yd, int *bpp)
{
	int w, h;
	unsigned char *px = load(fname, citype, &w, &h, bpp);
	if (px == NULL)
		return NULL;
	int stride = (w * 3 + 3) & ~3;
	DIBBUF *d = calloc(1, sizeof(DIBBUF) + (size_t)stride * h);
	d->w = w;
	d->h = h;
	d->stride = stride;
	for (int y = 0; y < h; y++) {
		const unsigned char *s = px + (size_t)(h - 1 - y) * w * 3;
		unsigned char *o = d->bits + (size_t)y * stride;
		for (int x = 0; x < w; x++) {
			o[x * 3] = s[x * 3 + 2];
			o[x * 3 + 1] = s[x * 3 + 1];
			o[x * 3 + 2] = s[x * 3];
		}
	}
	stbi_image_free(px);
	*xd = w;
	*yd = h;
	return d;
}

void *CiLib_f7JpgRead(const char *fname, int *xd, int *yd, int *bpp)
{
	return readdib(fname, 1, xd, yd, bpp);
}

void *CiLib_f7RgbRead(const char *fname, int citype, int *xd, int *yd, int *bpp)
{
	return readdib(fname, citype, xd, yd, bpp);
}

void *CiLib_hDIB2Scan0(void *hdib, int height, unsigned char *scan0, int stride)
{
	DIBBUF *d = hdib;
	int n = d->stride < stride ? d->stride : stride;
	for (int y = 0; y < height && y < d->h; y++)
		memcpy(scan0 + (size_t)y * stride, d->bits + (size_t)y * d->stride, n);
	return scan0;
}

int CiLib_FreeHbuffer(void *hbf)
{
	free(hbf);
	return 1;
}

int CiLib_ImageConv24(int bpp, SIZE size, const unsigned int *rgbq, int qlength,
	const unsigned char *scan0s, int strides, unsigned char *scan0d, int strided)
{
	for (int y = 0; y < size.cy; y++) {
		const unsigned char *s = scan0s + (size_t)y * strides;
		unsigned char *d = scan0d + (size_t)y * strided;
		for (int x = 0; x < size.cx; x++, d += 3) {
			unsigned int c, i = 0;
			switch (bpp) {
			case 1: i = (s[x / 8] >> (7 - x % 8)) & 1; break;
			case 4: i = (s[x / 2] >> (x % 2 ? 0 : 4)) & 15; break;
			case 8: i = s[x]; break;
			}
			if (bpp <= 8) {
				c = (int)i < qlength ? rgbq[i] : 0;
				d[0] = c & 255;
				d[1] = (c >> 8) & 255;
				d[2] = (c >> 16) & 255;
			} else if (bpp == 15 || bpp == 16) {
				c = s[x * 2] | (s[x * 2 + 1] << 8);
				int g6 = bpp == 16;
				d[0] = (c & 31) * 255 / 31;
				d[1] = g6 ? ((c >> 5) & 63) * 255 / 63 : ((c >> 5) & 31) * 255 / 31;
				d[2] = ((c >> (g6 ? 11 : 10)) & 31) * 255 / 31;
			} else {
				memcpy(d, s + x * 4, 3);
			}
		}
	}
	return 1;
}

int CiLib_Gamma24(unsigned char *scan0, int stride, SIZE size, double gamma)
{
	unsigned char lut[256];
	for (int i = 0; i < 256; i++)
		lut[i] = clamp(255.0 * pow(i / 255.0, 1.0 / gamma));
	for (int y = 0; y < size.cy; y++)
		for (int x = 0; x < size.cx * 3; x++)
			scan0[(size_t)y * stride + x] = lut[scan0[(size_t)y * stride + x]];
	return 1;
}

int CiLib_Zoom24(const unsigned char *scan0s, int strides, SIZE sizes, unsigned char *scan0d, int strided, SIZE sized)
{
	return stbir_resize_uint8(scan0s, sizes.cx, sizes.cy, strides, scan0d, sized.cx, sized.cy, strided, 3);
}

int CiLib_Mosaic24(const unsigned char *scan0s, unsigned char *scan0d, int stride, SIZE size, int block)
{
	if (block < 1)
		block = 1;
	for (int by = 0; by < size.cy; by += block)
		for (int bx = 0; bx < size.cx; bx += block) {
			int ey = by + block < size.cy ? by + block : size.cy;
			int ex = bx + block < size.cx ? bx + block : size.cx;
			double sum[3] = { 0, 0, 0 };
			for (int y = by; y < ey; y++)
				for (int x = bx; x < ex; x++)
					for (int c = 0; c < 3; c++)
						sum[c] += scan0s[(size_t)y * stride + x * 3 + c];
			int n = (ey - by) * (ex - bx);
			for (int y = by; y < ey; y++)
				for (int x = bx; x < ex; x++)
					for (int c = 0; c < 3; c++)
						scan0d[(size_t)y * stride + x * 3 + c] = clamp(sum[c] / n);
		}
	return 1;
}

int CiLib_Tone24(const unsigned char *scan0s, unsigned char *scan0d, int stride, SIZE size, double dbtone)
{
	for (int y = 0; y < size.cy; y++)
		for (int x = 0; x < size.cx * 3; x++)
			scan0d[(size_t)y * stride + x] = clamp(scan0s[(size_t)y * stride + x] * dbtone);
	return 1;
}

int CiLib_Add24(unsigned char *scan0d, int strided, SIZE sized, POINT ptd,
	const unsigned char *scan0s, int strides, SIZE sizes, POINT pts, SIZE sizex)
{
	int n = 0;
	for (int y = 0; y < sizex.cy; y++)
		for (int x = 0; x < sizex.cx; x++) {
			int sx = pts.x + x, sy = pts.y + y, dx = ptd.x + x, dy = ptd.y + y;
			if (sx < 0 || sy < 0 || sx >= sizes.cx || sy >= sizes.cy ||
				dx < 0 || dy < 0 || dx >= sized.cx || dy >= sized.cy)
				continue;
			unsigned char *d = scan0d + (size_t)dy * strided + dx * 3;
			const unsigned char *s = scan0s + (size_t)sy * strides + sx * 3;
			for (int c = 0; c < 3; c++)
				d[c] = d[c] + s[c] > 255 ? 255 : d[c] + s[c];
			n++;
		}
	return n;
}

typedef struct { unsigned char *buf; int len; int over; } JPGOUT;

static void jpgwrite(void *ctx, void *data, int size)
{
	JPGOUT *o = ctx;
	if (o->len + size > MAX_THUMBLEN) {
		o->over = 1;
		return;
	}
	memcpy(o->buf + o->len, data, size);
	o->len += size;
}

/* a thumbnail, within 96x96, of w x h top-down RGB pixels: its JPEG data into hbf, a GpBitmap returned */
static void *thumb(const unsigned char *rgb, int w, int h, unsigned char *hbf, int *plength)
{
	int tw = w, th = h;
	if (w > THUMB || h > THUMB) {
		tw = w >= h ? THUMB : w * THUMB / h;
		th = w >= h ? h * THUMB / w : THUMB;
		tw = tw < 1 ? 1 : tw;
		th = th < 1 ? 1 : th;
	}
	unsigned char *t = malloc((size_t)tw * th * 3);
	stbir_resize_uint8(rgb, w, h, 0, t, tw, th, 0, 3);
	JPGOUT o = { hbf, 0, 1 };
	for (int q = 90; q > 0 && o.over; q -= 10) {
		o.len = 0;
		o.over = 0;
		stbi_write_jpg_to_func(jpgwrite, &o, tw, th, 3, t, q);
	}
	*plength = o.over ? 0 : o.len;
	void *bmp = NULL;
	if (GdipCreateBitmapFromScan0(tw, th, 0, PixelFormat32bppRGB, NULL, &bmp) == 0)
		for (int y = 0; y < th; y++)
			for (int x = 0; x < tw; x++) {
				const unsigned char *p = t + ((size_t)y * tw + x) * 3;
				GdipBitmapSetPixel(bmp, x, y, 0xFF000000u | (p[0] << 16) | (p[1] << 8) | p[2]);
			}
	free(t);
	return bmp;
}

void *CiLib_CreateThumb(const char *fname, int citype, int *xd, int *yd, int *bpp, unsigned char *hbf, int *plength)
{
	int w, h;
	unsigned char *px = load(fname, citype, &w, &h, bpp);
	if (px == NULL)
		return NULL;
	*xd = w;
	*yd = h;
	void *bmp = thumb(px, w, h, hbf, plength);
	stbi_image_free(px);
	return bmp;
}

void *CiLib_CreateThumb2(const unsigned char *scan0, int stride, int width, int height, unsigned char *hbf, int *zmleng)
{
	/* a bottom-up 24-bpp BGR image */
	unsigned char *rgb = malloc((size_t)width * height * 3);
	for (int y = 0; y < height; y++) {
		const unsigned char *s = scan0 + (size_t)(height - 1 - y) * stride;
		unsigned char *d = rgb + (size_t)y * width * 3;
		for (int x = 0; x < width; x++) {
			d[x * 3] = s[x * 3 + 2];
			d[x * 3 + 1] = s[x * 3 + 1];
			d[x * 3 + 2] = s[x * 3];
		}
	}
	void *bmp = thumb(rgb, width, height, hbf, zmleng);
	free(rgb);
	return bmp;
}

int CiLib_FreeHbitmap(void *hbm)
{
	return GdipDisposeImage(hbm) == 0;
}

/* a field of the ID3v1 tag without its trailing blanks and zeros */
static void field(char *dst, const char *src, int n)
{
	memcpy(dst, src, n);
	dst[n] = '\0';
	for (int i = (int)strlen(dst) - 1; i >= 0 && dst[i] == ' '; i--)
		dst[i] = '\0';
}

int CiLib_GetID3Tag(const char *fnm, char *title, char *artist, char *album, char *comment, char *year, int *genre)
{
	unsigned char tag[128];
	FILE *fp = fopen(fnm, "rb");
	if (fp == NULL)
		return -1;
	int r = fseek(fp, -128, SEEK_END) == 0 && fread(tag, 1, 128, fp) == 128 && memcmp(tag, "TAG", 3) == 0;
	fclose(fp);
	if (!r)
		return 0;
	field(title, (char *)tag + 3, 30);
	field(artist, (char *)tag + 33, 30);
	field(album, (char *)tag + 63, 30);
	field(year, (char *)tag + 93, 4);
	field(comment, (char *)tag + 97, 30);
	*genre = tag[127];
	return 1;
}

int CiLib_SetID3Tag(const char *fnm, const char *title, const char *artist, const char *album,
	const char *comment, const char *year, int genre)
{
	unsigned char tag[128] = "TAG", old[3];
	const char *f[5] = { title, artist, album, year, comment };
	int at[5] = { 3, 33, 63, 93, 97 }, len[5] = { 30, 30, 30, 4, 30 };
	for (int i = 0; i < 5; i++)
		if (f[i] != NULL)
			strncpy((char *)tag + at[i], f[i], len[i]);
	tag[127] = (unsigned char)genre;
	FILE *fp = fopen(fnm, "r+b");
	if (fp == NULL)
		return 0;
	/* replace the tag that is there, else append it */
	if (fseek(fp, -128, SEEK_END) != 0 || fread(old, 1, 3, fp) != 3 || memcmp(old, "TAG", 3) != 0)
		fseek(fp, 0, SEEK_END);
	else
		fseek(fp, -128, SEEK_END);
	int r = fwrite(tag, 1, 128, fp) == 128;
	return fclose(fp) == 0 && r;
}

/* stand-in: reports the X screen the program runs on */
void CiLib_GetDisplaySet(SIZE *size, int *bpp, int *freq)
{
	Display *dpy = XOpenDisplay(NULL);
	size->cx = size->cy = *bpp = *freq = 0;
	if (dpy == NULL)
		return;
	size->cx = DisplayWidth(dpy, DefaultScreen(dpy));
	size->cy = DisplayHeight(dpy, DefaultScreen(dpy));
	*bpp = DefaultDepth(dpy, DefaultScreen(dpy));
	XCloseDisplay(dpy);
}

/* stand-in: no display mode change here */
int CiLib_ChangeDisplaySet(SIZE size, int bpp, int freq)
{
	return 0;
}

/* stand-in: Windows file associations are not rebuilt */
int CiLib_SetShellOpen(const char *szext, const char *szacc, const char *szdsc, const char *szcmd, const char *szico)
{
	return 0;
}

/* stand-in: the Windows help viewer is not rebuilt */
int CiLib_HtmlHelp(const char *szhlp)
{
	return 0;
}

/* stand-in: the drag cursors were art in the DLL; Mono shows the default cursor for 0 */
void *CiLib_GetHCursor(int cuno)
{
	return NULL;
}
