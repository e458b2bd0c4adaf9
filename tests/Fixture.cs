using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalmevio
{
	/// <summary>
	/// Input made at run time: image files in a temp folder, and a board whose nine events are recorded.
	/// </summary>
	public static class Fixture
	{
		public static string Dir()
		{
			// A new Guid per call keeps tests from sharing files; the folder is never removed
			// here.
			string d = Path.Combine(Path.GetTempPath(), "zt" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(d);
			return d;
		}

		public static string Image(string dir, string name, int w, int h, Color c, ImageFormat fmt)
		{
			string f = Path.Combine(dir, name);
			using (Bitmap bm = new Bitmap(w, h, PixelFormat.Format24bppRgb))
			{
				using (Graphics g = Graphics.FromImage(bm))
					g.Clear(c);
				bm.SetPixel(0, 0, Color.White);
				bm.Save(f, fmt);
			}
			return f;
		}

		public static CPanelBoard Board(CiList list, List<string> log)
		{
			CPanelBoard b = new CPanelBoard(list.Y, list.X);
			// All handlers append to one log, so a test can assert the exact order of events.
			b.CPanelBoardPageChanged += s => log.Add("page " + b.CurPage);
			b.CPanelBoardLeftSelectChanged += (s, i) => log.Add("left " + i);
			b.CPanelBoardCItemChenged += s => log.Add("changed");
			b.CPanelBoardCItemDelete += (s, t, i) => log.Add("delete " + t + " " + i);
			b.CPanelBoardCItemAdd += s => log.Add("add");
			b.CPanelBoardCItemPaste += s => log.Add("paste");
			b.CPanelBoardCItemView += (s, i, m) => log.Add("view " + i + " " + m);
			b.CPanelBoardCItemEdit += (s, i) => log.Add("edit " + i);
			b.CPanelBoardCItemContext += (s, i, p) => log.Add("context " + i);
			return b;
		}

		/// <summary>A key pressed on the board, through its own ProcessCmdKey.</summary>
		public static bool Key(CPanelBoard b, Keys k)
		{
			// Zero window handle and parameters; only the message id and k carry the key.
			Message m = Message.Create(IntPtr.Zero, 0x0100, IntPtr.Zero, IntPtr.Zero);
			return (bool)Call(b, "ProcessCmdKey", m, k);
		}

		/// <summary>A protected handler of a control called as Windows Forms would call it.</summary>
		public static object Call(object o, string name, params object[] args)
		{
			// Exceptions thrown inside the handler arrive wrapped in TargetInvocationException; an
			// unknown or overloaded name fails before the call.
			return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
		}
	}
}
