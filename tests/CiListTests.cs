/*
 * Checks CiList on its own. Adding an item fills its title, type, comment and thumbnail from the
 * file name; the tests also cover inserting and removing by index, deep cloning, marks on three
 * planes and searching. They go on to item ranges and play lists that may wrap past the end,
 * sorting, saving and loading .cmn files, checking and deleting files, and editing. The last test
 * makes a clipboard round trip through a CPanelBoard. Items live in a temp folder from
 * Fixture.Dir, and List creates the files only when a test needs them on disk.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using Xunit;

namespace Zalmevio
{
	/// <summary>
	/// The catalog CiList and its model classes.
	/// </summary>
	public class CiListTests
	{
		private string m_dir = Fixture.Dir();

		/// <summary>A list of items named a.jpg, b.png, ... in the temp folder, files made when wanted.</summary>
		private CiList List(bool files, params string[] names)
		{
			CiList list = new CiList();
			foreach (string n in names)
			{
				string f = Path.Combine(m_dir, n);
				if (files)
					File.WriteAllText(f, n);
				list.Add(new CiItem(f));
			}
			return list;
		}

		private static string Names(CiList list)
		{
			string s = "";
			for (int i = 0; i < list.Count; i++)
				s += list.Item(i).Title + " ";
			return s.Trim();
		}

		[Fact]
		public void AddInsertRemoveClearAndClone()
		{
			// None of these files exist, yet the .cmn item still gets the catalog type, its base
			// name as comment and a 96x96 thumbnail.
			CiList list = List(false, "a.jpg", "set.cmn", "s.mid");
			CiItem cat = list.Item(1);
			Assert.Equal(CiTypes.FF_CAT, cat.ciType);
			Assert.Equal("set.cmn", cat.Title);
			Assert.Equal("set", cat.Comment);
			Assert.Equal(new Size(96, 96), cat.imgThumb.Size);
			Assert.Equal(CiTypes.FF_MIDI, list.Item(2).ciType);
			Assert.True(list.Changed);
			list.Insert(0, new CiItem("x.jpg"));
			Assert.Equal(4, list.Count);
			Assert.Equal("x.jpg", list.Item(0).orgFilename);
			list.Insert(4, new CiItem("y.jpg"));			// Insert takes only places that hold an item
			Assert.Equal(4, list.Count);
			list.RemoveAt(0);
			// A removal out of range is ignored, like the Insert above.
			list.RemoveAt(9);
			Assert.Equal("a.jpg set.cmn s.mid", Names(list));
			list.Item(1).slideMark[2] = 1;
			CiItem clone = list.CloneItem(1);
			// The clone copies the field values but owns new arrays, which the changes to its
			// marks and thumbnail bytes below confirm.
			Assert.NotSame(cat, clone);
			Assert.Equal(cat.orgFilename, clone.orgFilename);
			Assert.Equal("set", clone.Comment);
			Assert.Equal(1, clone.slideMark[2]);
			clone.slideMark[2] = 0;							// the clone's marks and thumbnail data are its own
			clone.bufThumb[0] = 1;
			Assert.Equal(1, cat.slideMark[2]);
			Assert.Equal(0, cat.bufThumb[0]);
			// Index 3 is past the three items, so there is nothing to clone.
			Assert.Null(list.CloneItem(3));
			list.Clear();
			Assert.Equal(0, list.Count);
			Assert.Null(list.Item(0));
		}

		[Fact]
		public void MarksOnThreePlanes()
		{
			CiList list = List(false, "a.jpg", "b.jpg", "c.jpg", "d.jpg");
			// SetMark takes the plane first, then the indexes and the value.
			list.SetMark(1, new int[] { 1, 3 }, 1);
			Assert.Equal(new int[] { 1, 3 }, list.FindMarked(1));
			// With two arguments FindMarked searches plane 1 from index 2 and finds 3; with one
			// argument it returns every marked index, or null when none is marked.
			Assert.Equal(3, list.FindMarked(2, 1));
			Assert.False(list.isExistMarkedItem(0));
			Assert.Null(list.FindMarked(0));
			// Flipping items 1 and 0 on plane 1 turns {1,3} into {0,3}.
			list.FlipMark(1, 1);
			list.FlipMark(1, 0);
			list.SetMark(2, 2, 1);
			Assert.Equal(new int[] { 0, 3 }, list.FindMarked(1));
			// Plane 2 holds only item 2, and a search from 3 does not wrap back to it.
			Assert.Equal(-1, list.FindMarked(3, 2));
			list.SetMarkAll(0, 1);
			Assert.Equal(4, list.FindMarked(0).Length);
			// Plane 3 lies outside the three mark planes and is left untouched.
			list.SetMarkAll(3, 1);							// no such plane
			Assert.False(list.isExistMarkedItem(3));
		}

		[Fact]
		public void Finding()
		{
			CiList list = List(false, "a.mid", "b.jpg", "c.JPG", "d.bmp");
			short[] w = { 900, 200, 640, 640 }, h = { 900, 480, 100, 480 };
			for (int i = 0; i < 4; i++)
			{
				list.Item(i).orgWidth = w[i];
				list.Item(i).orgHeight = h[i];
				list.Item(i).Comment = "note" + i;
			}
			list.Item(2).slideMark[0] = 1;
			// The widths are 900, 200, 640 and 640: the .mid's 900 is skipped and the tie at 640
			// goes to the first index, 2; the heights give 1 the same way.
			Assert.Equal(2, list.FindMaxWidth(0));			// the .mid is no image
			Assert.Equal(3, list.FindMaxWidth(3));
			Assert.Equal(1, list.FindMaxHeight(0));
			Assert.Equal(3, list.FindMaxHeight(2));
			Assert.Equal(2, list.FindFilename(0, "c.JPG"));
			// Names must match whole, not by prefix, and a search from 3 only sees d.bmp.
			Assert.Equal(-1, list.FindFilename(3, "c."));
			Assert.Equal(3, list.FindComment(1, "note3"));
			Assert.EndsWith("b.jpg", list.FindFirstImagefile());
			// Full paths match without regard to case, while a bare name does not match the stored
			// full path.
			Assert.True(list.isExist(Path.Combine(m_dir, "C.jpg")));
			Assert.False(list.isExist("c.jpg"));
			// isMaxOrgSize takes the start, the end, a mode (0 all, 1 marked, 2 unmarked) and the
			// plane. It returns the largest width and the largest height separately, so items 1-3
			// give max(200,640,640) by max(480,100,480).
			Assert.Equal(new Size(640, 480), list.isMaxOrgSize(1, 3, 0, 0));
			Assert.Equal(new Size(640, 100), list.isMaxOrgSize(1, 3, 1, 0));	// marked only
			Assert.Equal(new Size(640, 480), list.isMaxOrgSize(1, 3, 2, 0));	// unmarked only
			// From 3 round to 1 the result stays 640x480, so the .mid's 900x900 at index 0 is not
			// counted.
			Assert.Equal(new Size(640, 480), list.isMaxOrgSize(3, 1, 0, 0));	// wraps past the end
			Assert.Equal(new Size(640, 480), list.isMaxOrgSize(2, -1, 0, 0));	// the whole list
			Assert.Equal(new Size(640, 100), list.isMaxOrgSize(2, 2, 0, 0));	// one item
			// A negative start gives an empty size.
			Assert.Equal(new Size(0, 0), list.isMaxOrgSize(-1, 2, 0, 0));
			Assert.Equal(-1, new CiList().FindMaxWidth(0));
			Assert.Equal("", new CiList().FindFirstImagefile());
		}

		[Fact]
		public void ItemRangesAndPlayLists()
		{
			CiList list = List(true, "a.jpg", "b.jpg", "c.mp3", "d.jpg", "e.jpg");
			// gone.jpg is listed but never written, so index 5 stands for a missing file.
			list.Add(new CiItem(Path.Combine(m_dir, "gone.jpg")));
			list.SetMark(0, new int[] { 1, 3, 4 }, 1);
			// GetCiItems returns the items themselves from start to end inclusive, and an end of
			// -1 still yields the start item first.
			Assert.Equal(3, list.GetCiItems(1, 3).Length);
			Assert.Same(list.Item(3), list.GetCiItems(3, -1)[0]);
			CiItem[] wrap = list.GetCiItems(4, 1);
			// From 4 round to 1 gives items 4, 5, 0 and 1.
			Assert.Equal(4, wrap.Length);
			Assert.Same(list.Item(0), wrap[2]);
			Assert.Null(list.GetCiItems(-1, 2));

			// GetCiPlayList takes the mode (0 all, 1 marked, 2 unmarked), the plane, the start and
			// the end.
			CiPlayList all = list.GetCiPlayList(0, 0, 0, 5);
			Assert.Equal(5, all.Count);						// the missing file is left out
			Assert.Equal(CiTypes.FF_MP3, all[2].ciType);
			Assert.Equal("c.mp3", Path.GetFileName(all[2].orgFilename));
			Assert.Equal(3, list.GetCiPlayList(1, 0, 0, 5).Count);
			CiPlayList unmarked = list.GetCiPlayList(2, 0, 0, 5);
			// The unmarked items are 0, 2 and the missing 5, which leaves a.jpg and c.mp3.
			Assert.Equal(2, unmarked.Count);
			Assert.Equal("c.mp3", Path.GetFileName(unmarked[1].orgFilename));
			CiPlayList from3 = list.GetCiPlayList(0, 0, 3, -1);	// from 3 round to 2
			Assert.Equal(5, from3.Count);
			Assert.Equal("d.jpg", Path.GetFileName(from3[0].orgFilename));
			Assert.Equal("c.mp3", Path.GetFileName(from3[4].orgFilename));
			// The items run 4, 5, 0, 1 in that order, and of these 4 and 1 are marked.
			Assert.Equal(2, list.GetCiPlayList(1, 0, 4, 1).Count);	// wraps: e, b
			Assert.Equal(1, list.GetCiPlayList(0, 0, 2, 2).Count);	// one item
			// The result is null when no item on plane 2 is marked, and also for a negative start.
			Assert.Null(list.GetCiPlayList(1, 2, 0, 5));
			Assert.Null(list.GetCiPlayList(0, 0, -1, 5));
		}

		[Fact]
		public void SortBothWaysAndBuildSeqno()
		{
			CiList list = List(false, "b.jpg", "C.png", "a.mid");
			list.Item(0).Comment = "z";
			list.Item(1).Comment = "m";
			list.Item(2).Comment = "x";
			// seqno numbers the current order from 1, so the third item gets 3.
			list.BuildSeqno();
			Assert.Equal(3, list.Item(2).seqno);
			list.Sort(0, 0);
			// File names sort without regard to case, so "C.png" follows "b.jpg"; sortwkno then
			// holds each item's new position, which is 2 for the last.
			Assert.Equal("a.mid b.jpg C.png", Names(list));
			Assert.Equal(2, list.Item(2).sortwkno);
			list.Sort(0, 1);
			Assert.Equal("C.png b.jpg a.mid", Names(list));
			list.Sort(2, 0);
			// The comments m, x and z set this order.
			Assert.Equal("C.png a.mid b.jpg", Names(list));
			list.Sort(3, 1);
			// Sorting descending by the type's number puts the .mid first here.
			Assert.Equal("a.mid C.png b.jpg", Names(list));
			list.Sort(4, 0);
			// seqno was built as b=1, C=2, a=3, so sorting by it restores the first order.
			Assert.Equal("b.jpg C.png a.mid", Names(list));
			list.Sort(1, 1);
			// Titles compare by culture rules, so descending gives C, b, a rather than ordinal
			// order.
			Assert.Equal("C.png b.jpg a.mid", Names(list));
			list.BuildSeqno();
			Assert.Equal(1, list.Item(0).seqno);
		}

		[Fact]
		public void CmnFileSavesAndLoads()
		{
			CiList list = List(false, "a.jpg", "写真.png", "s.mp3");
			list.Item(0).Comment = "first";
			string cmn = Path.Combine(m_dir, "cat.cmn");
			// A result of 0 means saved, and saving clears Changed.
			Assert.Equal(0, list.SaveCmn(cmn));
			Assert.False(list.Changed);
			// The file holds 132 bytes plus 8192 for each of the three items.
			Assert.Equal(132 + 3 * 8192, new FileInfo(cmn).Length);

			CiList back = new CiList();
			Assert.Equal(3, back.LoadCmnEz(cmn));
			Assert.Equal(3, back.Count);
			for (int i = 0; i < 3; i++)
				Assert.Equal(list.Item(i).orgFilename, back.Item(i).orgFilename);
			// The Japanese name survives the round trip, with its title and type intact.
			Assert.Equal("写真.png", back.Item(1).Title);
			Assert.Equal(CiTypes.FF_PNG, back.Item(1).ciType);
			Assert.False(back.Changed);

			string bad = Path.Combine(m_dir, "bad.cmn");
			File.WriteAllBytes(bad, new byte[200]);
			// A file of 200 zero bytes is refused with -2, and a missing file gives -1.
			Assert.Equal(-2, back.LoadCmnEz(bad));
			Assert.Equal(-1, back.LoadCmnEz(Path.Combine(m_dir, "none.cmn")));
		}

		[Fact]
		public void FileChecksAndDeletes()
		{
			CiList list = List(true, "a.jpg", "b.jpg", "c.jpg");
			// CheckExist returns null when every file exists and otherwise one AnsCheck for each
			// missing file.
			Assert.Null(list.CheckExist());
			Assert.True(list.KillFile(1));
			Assert.False(File.Exists(list.Item(1).orgFilename));
			ArrayList missing = list.CheckExist();
			Assert.Single(missing);
			AnsCheck a = (AnsCheck)missing[0];
			Assert.Equal(-1, a.ivalue);
			Assert.Equal(1, a.index);
			Assert.Equal(list.Item(1).orgFilename, a.fname);

			// The folder path at index 3 exists but cannot be deleted as a file, so it comes back
			// with -3.
			list.Add(new CiItem(m_dir));					// a folder cannot be deleted as a file
			list.SetMark(0, new int[] { 0, 3 }, 1);
			ArrayList failed = list.KillMarkedFile(0);
			Assert.False(File.Exists(list.Item(0).orgFilename));
			Assert.True(File.Exists(list.Item(2).orgFilename));
			Assert.Single(failed);
			Assert.Equal(-3, ((AnsCheck)failed[0]).ivalue);
			Assert.Equal(3, ((AnsCheck)failed[0]).index);
			Assert.False(list.KillFile(3));
			// With nothing marked, KillMarkedFile returns null rather than an empty list.
			Assert.Null(List(true, "d.jpg").KillMarkedFile(0));
		}

		[Fact]
		public void EditingAndCopyComment()
		{
			CiList list = List(false, "a.jpg", "b.jpg", "c.jpg");
			list.Item(0).Comment = "sunset";
			string f = null, c = null;
			CiTypes t = CiTypes.FF_UNKNOWN;
			// GetEdit fills the file name, type and comment through its ref arguments.
			list.GetEdit(0, ref f, ref t, ref c);
			Assert.EndsWith("a.jpg", f);
			Assert.Equal(CiTypes.FF_JPG, t);
			Assert.Equal("sunset", c);
			list.GetEdit(5, ref f, ref t, ref c);			// no item: left as they were
			Assert.Equal("sunset", c);

			list.Changed = false;
			// SetEdit derives the title and type from the new name and sets Changed.
			list.SetEdit(1, "/pics/x.gif", "new");
			CiItem ci = list.Item(1);
			Assert.Equal("x.gif", ci.Title);
			Assert.Equal(CiTypes.FF_GIF, ci.ciType);
			Assert.Equal("new", ci.Comment);
			Assert.True(list.Changed);

			list.SetMark(1, new int[] { 1, 2 }, 1);
			// With items 1 and 2 marked on plane 1, item 0's comment is copied to both.
			list.CopyComment(1, 0);
			Assert.Equal("sunset", list.Item(1).Comment);
			Assert.Equal("sunset", list.Item(2).Comment);
			list.CopyComment(0, 2);
			Assert.Equal("sunset", list.Item(0).Comment);
		}

		[Fact]
		public void CopyAndPasteThroughTheClipboard()
		{
			List<string> log = new List<string>();
			CiList list = List(false, "a.jpg", "b.jpg", "c.jpg");
			list.Item(2).Comment = "third";
			CPanelBoard b = Fixture.Board(list, log);
			// The list is attached with 1 and 2, and the Ctrl+C below copies exactly items 1 and
			// 2.
			b.AttachCItemList(list, 1, 2);
			// nothing on the clipboard (Mono: no owner, a null data object): Ctrl+V does nothing
			Clipboard.Clear();
			// Ctrl+V is still reported as handled even though there is nothing to paste.
			Assert.True(Fixture.Key(b, Keys.Control | Keys.V));
			Assert.DoesNotContain("paste", log);
			Assert.True(Fixture.Key(b, Keys.Control | Keys.C));
			string type = typeof(CiItem[]).ToString();
			Assert.True(b.ClipboardCheck(type));
			Fixture.Key(b, Keys.Control | Keys.V);
			Assert.Equal("paste", log[log.Count - 1]);
			CiItem[] cis = b.ClipboardGet(type);
			Assert.Equal(2, cis.Length);
			Assert.Equal(list.Item(1).orgFilename, cis[0].orgFilename);
			Assert.Equal("third", cis[1].Comment);
			// Pasted items carry 96x96 thumbnail images.
			Assert.Equal(new Size(96, 96), cis[1].imgThumb.Size);
			Assert.Null(b.ClipboardGet("Zalmevio.None"));
			// another type under the format is refused before it is built
			MemoryStream mem = new MemoryStream();
			// The unrelated type is serialized under the same format name.
			new BinaryFormatter().Serialize(mem, new Foreign());
			DataObject data = new DataObject();
			data.SetData(type, mem);
			Clipboard.SetDataObject(data);
			Assert.ThrowsAny<Exception>(() => b.ClipboardGet(type));
			// Built stays false, so the Foreign object was never created and its OnDeserialized
			// callback never ran.
			Assert.False(Foreign.Built);
		}

		[Serializable]
		private class Foreign
		{
			/// <summary>
			/// Only the OnDeserialized callback sets this, so it shows whether deserialization got
			/// as far as building the object.
			/// </summary>
			public static bool Built;
			[OnDeserialized]
			private void Done(StreamingContext c)
			{
				Built = true;
			}
		}
	}
}
