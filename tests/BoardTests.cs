/*
 * Drives a CPanelBoard through key presses and through calls to the cells' protected mouse and
 * paint handlers. It then checks cell contents, the selection and the event log that the Fixture
 * board writes to m_log. Hosted repeats the host's steps: attach the list, add n red 40x30 JPEGs
 * through the board, then call CalcMaxPage and ToPage. The assertions show a page of two rows of
 * three cells, so item 6 opens page 2.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Zalmevio
{
	/// <summary>
	/// CPanelBoard and its cells, CPanel, joined as the example host joins them.
	/// </summary>
	public class BoardTests
	{
		private List<string> m_log = new List<string>();

		private CPanelBoard Hosted(CiList list, int n)
		{
			string dir = Fixture.Dir();
			CPanelBoard b = Fixture.Board(list, m_log);
			b.AttachCItemList(list, 0, -1);
			for (int i = 0; i < n; i++)
				Assert.Equal(1, b.CItemAdd(Fixture.Image(dir, "p" + i + ".jpg", 40, 30, Color.Red, ImageFormat.Jpeg)));
			b.CalcMaxPage();
			b.ToPage(b.CurPage);
			return b;
		}

		[Fact]
		public void AttachedListPagesWithKeysAndClearsCellsPastTheEnd()
		{
			CiList list = new CiList();
			CPanelBoard b = Hosted(list, 8);
			// Eight items at six per page need two pages, and the second holds items 6 and 7
			// followed by four empty cells.
			Assert.Equal(2, b.MaxPage);
			Assert.Equal("p0.jpg", b.apanels[0, 0].Title);
			Assert.Equal(1, b.apanels[0, 0].Selected);
			Assert.True(Fixture.Key(b, Keys.PageDown));
			Assert.Equal(2, b.CurPage);
			Assert.Equal("page 2", m_log[m_log.Count - 1]);
			Assert.Equal(6, b.apanels[0, 0].Index);
			Assert.Equal(7, b.apanels[0, 1].Index);
			Assert.Equal(-1, b.apanels[0, 2].Index);
			Assert.Null(b.apanels[1, 0].ThumbImage);
			Assert.Equal("", b.apanels[1, 0].Title);
			Fixture.Key(b, Keys.PageUp);
			Assert.Equal(1, b.CurPage);
			Assert.Equal(3, b.apanels[1, 0].Index);
		}

		[Fact]
		public void MousePressesSelectLeftAndRightAndOpenTheContext()
		{
			CiList list = new CiList();
			CPanelBoard b = Hosted(list, 4);
			Fixture.Call(b.apanels[0, 1], "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
			Assert.Equal(1, b.SelectedLeftIndex);
			Assert.Equal("left 1", m_log[m_log.Count - 1]);
			Assert.Equal(0, b.apanels[0, 0].Selected);
			Assert.Equal(1, b.apanels[0, 1].Selected);
			// A right press gives the cell Selected 2 and leaves the left selection at item 1.
			Fixture.Call(b.apanels[0, 2], "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0));
			Assert.Equal(2, b.SelectedRightIndex);
			Assert.Equal(2, b.apanels[0, 2].Selected);
			// A right press on the cell already selected with the left button is what logs the
			// context request.
			Fixture.Call(b.apanels[0, 1], "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, 10, 10, 0));
			Assert.Equal("context 1", m_log[m_log.Count - 1]);
			// an empty cell takes no press
			int n = m_log.Count;
			// Cell [1,2] is index 5, past the four items, so its Index is -1 and OnMouseDown
			// returns before raising anything.
			Fixture.Call(b.apanels[1, 2], "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
			Assert.Equal(1, b.SelectedLeftIndex);
			Assert.Equal(n, m_log.Count);
		}

		[Fact]
		public void DoubleClickAndKeysAskToView()
		{
			CiList list = new CiList();
			CPanelBoard b = Hosted(list, 4);
			Fixture.Call(b.apanels[1, 0], "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 10, 10, 0));
			Fixture.Call(b.apanels[1, 0], "OnDoubleClick", EventArgs.Empty);
			// A double-click asks for mode 0 and Shift+Enter for mode 1, both on the left-selected
			// item 3.
			Assert.Equal("view 3 0", m_log[m_log.Count - 1]);
			Fixture.Key(b, Keys.Shift | Keys.Enter);
			Assert.Equal("view 3 1", m_log[m_log.Count - 1]);
			Fixture.Key(b, Keys.E);
			Assert.Equal("edit 3", m_log[m_log.Count - 1]);
		}

		[Fact]
		public void MarkingGraysTheCell()
		{
			CiList list = new CiList();
			CPanelBoard b = Hosted(list, 2);
			list.Changed = false;
			CPanel p = b.apanels[0, 0];
			// Masking off the low four bits of each channel tolerates JPEG rounding around pure
			// red.
			Assert.Equal(Color.Red.ToArgb() & 0xF0F0F0, Centre(p).ToArgb() & 0xF0F0F0);
			Fixture.Key(b, Keys.Space);
			Assert.Equal(1, p.Marked);
			Assert.Equal(1, list.Item(0).slideMark[0]);
			Assert.Equal("changed", m_log[m_log.Count - 1]);
			Color c = Centre(p);
			// Red turned gray comes to about 0.299*255 = 76, with equal channels inside the 40-120
			// band.
			Assert.True(c.R == c.G && c.G == c.B && c.R > 40 && c.R < 120, c.ToString());
			// another mark plane shows the cell unmarked
			Fixture.Key(b, Keys.Control | Keys.M);
			Assert.Equal(1, b.MarkPlane);
			Assert.Equal(0, b.apanels[0, 0].Marked);
		}

		private static Color Centre(CPanel p)
		{
			using (Bitmap bm = new Bitmap(p.Width, p.Height))
			using (Graphics g = Graphics.FromImage(bm))
			{
				Fixture.Call(p, "OnPaint", new PaintEventArgs(g, new Rectangle(0, 0, p.Width, p.Height)));
				// Samples the centre of the thumbnail square: x is half the width, and y is the
				// 4-pixel top gap plus half of 96.
				return bm.GetPixel(p.Width / 2, 4 + 48);
			}
		}

		[Fact]
		public void DeleteKeysAskTheHostAndRemoveRemovesTheSelection()
		{
			CiList list = new CiList();
			CPanelBoard b = Hosted(list, 5);
			Fixture.Key(b, Keys.Right);
			Assert.Equal(1, b.SelectedLeftIndex);
			Fixture.Key(b, Keys.Delete);
			// The log reads the delete code, then the left-selected index.
			Assert.Equal("delete 0 1", m_log[m_log.Count - 1]);
			b.SelectedCItemRemove();
			Assert.Equal(4, list.Count);
			Assert.Equal("p2.jpg", b.apanels[0, 1].Title);
			Fixture.Key(b, Keys.Space);
			Fixture.Key(b, Keys.Shift | Keys.Delete);
			// With a mark present, Shift+Delete reports code 1 and index -1.
			Assert.Equal("delete 1 -1", m_log[m_log.Count - 1]);
			b.MarkedCItemRemove();
			Assert.Equal(3, list.Count);
			// Space marked item 1, which was p2.jpg after the first removal, so removing the
			// marked items leaves p0, p3 and p4.
			Assert.Equal("p3.jpg", list.Item(1).Title);
		}
	}
}
