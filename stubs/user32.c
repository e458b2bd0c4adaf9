/*
 * stubs/user32.c: a stand-in, written for this project, for the two calls that CsWin32 makes to
 * Windows' user32.dll. Windows' keyboard and speaker are not rebuilt:
 * GetAsyncKeyState reports 0x8000 while the X server sees Shift (0x10), Control (0x11) or
 * Menu/Alt (0x12) down (XQueryKeymap), 0 otherwise; MessageBeep rings the X bell.
 * Built by gcc into libuser32.so, which Mono finds for DllImport("user32.dll").
 */
#include <X11/Xlib.h>
#include <X11/keysym.h>

static Display *dpy;

static Display *display(void)
{
	if (dpy == NULL)
		dpy = XOpenDisplay(NULL);
	return dpy;
}

static int down(const char *keys, KeySym ks)
{
	KeyCode kc = XKeysymToKeycode(dpy, ks);
	return kc != 0 && (keys[kc / 8] & (1 << (kc % 8))) != 0;
}

short GetAsyncKeyState(int vk)
{
	char keys[32];
	KeySym l, r;
	switch (vk) {
	case 0x10: l = XK_Shift_L; r = XK_Shift_R; break;
	case 0x11: l = XK_Control_L; r = XK_Control_R; break;
	case 0x12: l = XK_Alt_L; r = XK_Alt_R; break;
	default: return 0;
	}
	if (display() == NULL)
		return 0;
	XQueryKeymap(dpy, keys);
	return (down(keys, l) || down(keys, r)) ? (short)0x8000 : 0;
}

int MessageBeep(unsigned int type)
{
	if (display() != NULL) {
		XBell(dpy, 0);
		XFlush(dpy);
	}
	return 1;
}
