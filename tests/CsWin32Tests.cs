/*
 * Tests CsWin32's profile, comment and string helpers against an ini file in a fresh temp folder.
 * The profile tests write keys with CsWriteProfile, then check the raw file text and read values
 * back with CsGetProfile: defaults, case-blind names and length limits. The comment test
 * round-trips CiList comments through the same file.
 */
using System;
using System.IO;
using Xunit;

namespace Zalmevio
{
	/// <summary>
	/// CsWin32 over the kernel32 and user32 replacements of stubs/.
	/// </summary>
	public class CsWin32Tests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own empty folder, and
		/// no file exists until a test writes one.
		/// </summary>
		private string m_ini = Path.Combine(Fixture.Dir(), "p.ini");

		[Fact]
		public void ProfileWritesAndReadsBack()
		{
			Assert.Equal(7, CsWin32.CsGetProfile("Main", "Count", 7, m_ini));		// no file yet
			CsWin32.CsWriteProfile("Main", "Count", -12, m_ini);
			CsWin32.CsWriteProfile("Main", "Name", "photos 2004", m_ini);
			CsWin32.CsWriteProfile("View", "Big", true, m_ini);
			CsWin32.CsWriteProfile("View", "Small", false, m_ini);
			CsWin32.CsWriteProfile("main", "count", 3, m_ini);						// names without case
			// The lower-case write replaced the value but kept the stored spellings Main and
			// Count; true and false are stored as 1 and 0.
			Assert.Equal("[Main]\nCount=3\nName=photos 2004\n[View]\nBig=1\nSmall=0\n", File.ReadAllText(m_ini));
			Assert.Equal(3, CsWin32.CsGetProfile("MAIN", "COUNT", 0, m_ini));
			Assert.Equal("photos 2004", CsWin32.CsGetProfile("Main", "Name", "", m_ini));
			Assert.True(CsWin32.CsGetProfile("View", "Big", false, m_ini));
			Assert.False(CsWin32.CsGetProfile("View", "Small", true, m_ini));
			Assert.True(CsWin32.CsGetProfile("View", "None", true, m_ini));
			Assert.Equal("def", CsWin32.CsGetProfile("Other", "Name", "def", m_ini));
			Assert.Equal(0, CsWin32.CsGetProfile("Main", "Name", 5, m_ini));		// no leading integer
		}

		[Fact]
		public void ProfileKeepsOtherLinesAndCutsLongValues()
		{
			File.WriteAllText(m_ini, "; saved\n[A]\n  x = 1 \n\n[B]\ny=2\n");
			CsWin32.CsWriteProfile("A", "z", "new", m_ini);
			CsWin32.CsWriteProfile("A", "X", "9", m_ini);
			// X matched the existing x line, which keeps its spacing around the new value; z goes
			// after the last key of [A], before the blank line.
			Assert.Equal("; saved\n[A]\n  x = 9 \nz=new\n\n[B]\ny=2\n", File.ReadAllText(m_ini));
			Assert.Equal(2, CsWin32.CsGetProfile("B", "y", 0, m_ini));
			CsWin32.CsWriteProfile("B", "long", new string('w', 1100), m_ini);
			Assert.Equal(1023, CsWin32.CsGetProfile("B", "long", "", m_ini).Length);	// at most nSize - 1
		}

		[Fact]
		public void CommentsExportAndImport()
		{
			CiList list = new CiList();
			list.Add(new CiItem("a.jpg"));
			list.Add(new CiItem("b.jpg"));
			list.Item(0).Comment = "first";
			list.Item(1).Comment = "second one";
			list.CommentExport(m_ini);
			list.Item(0).Comment = "changed";
			list.Item(1).Comment = "";
			list.Changed = false;
			list.CommentImport(m_ini);
			Assert.Equal("first", list.Item(0).Comment);
			Assert.Equal("second one", list.Item(1).Comment);
			Assert.True(list.Changed);
		}

		[Fact]
		public void StrlenCountsShiftJisBytesAndAtoi()
		{
			// あ takes two bytes in Shift-JIS and a takes one, giving 3.
			Assert.Equal(3, CsWin32.CsStrlen("あa"));
			Assert.Equal(0, CsWin32.atoi(""));
			Assert.Equal(-42, CsWin32.atoi("-42"));
		}
	}
}
