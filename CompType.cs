/*
 * Orders CiItem objects for an ArrayList sort. The isort value picks the key: title, comment, file
 * type number or seqno, and any other value compares file names without regard to case. An order
 * of 1 negates the result, which sorts descending.
 */
using System;
using System.Collections;

namespace Zalmevio
{
	/// <summary>
	/// CiItemの比較(isort 0:ファイル名 1:題名 2:コメント 3:ファイル種別 4:seqno、order 0:昇順 1:降順)
	/// </summary>
	public class CompType : IComparer
	{
		private int m_isort;
		private int m_order;

		/// <summary>
		/// 初期化
		/// </summary>
		public CompType(int isort, int order) {
			m_isort = isort;
			m_order = order;
		}

		/// <summary>
		/// 比較
		/// </summary>
		public int Compare(object x, object y) {
			CiItem a = (CiItem)x;
			CiItem b = (CiItem)y;
			int r;
			switch (m_isort) {
				case 1:
					r = string.Compare(a.Title, b.Title);
					break;
				case 2:
					r = string.Compare(a.Comment, b.Comment);
					break;
				case 3:
					r = ((int)a.ciType).CompareTo((int)b.ciType);
					break;
				case 4:
					r = a.seqno.CompareTo(b.seqno);
					break;
				default:
					r = string.Compare(a.orgFilename, b.orgFilename, true);
					break;
			}
			if (m_order == 1) {
				return (-r);
			}
			return (r);
		}
	}
}
