using System;
using System.Collections;

namespace Zalmevio
{
	/// <summary>
	/// スライドショーで再生する項目
	/// </summary>
	public class CiPlayItem
	{
		public CiTypes ciType;			// フィルタータイプ
		public string orgFilename;		// 元画像:ファイル名
		public string Comment;			// 備考

		/// <summary>
		/// 初期化
		/// </summary>
		public CiPlayItem(CiTypes ciType, string orgFilename, string comment) {
			this.ciType = ciType;
			this.orgFilename = orgFilename;
			this.Comment = comment;
		}
	}

	/// <summary>
	/// スライドショーの再生リスト(追加順)
	/// </summary>
	public class CiPlayList
	{
		/// <summary>
		/// Items stay in the order they were added; nothing here sorts or removes them, so an index
		/// is the add position.
		/// </summary>
		private ArrayList m_items = new ArrayList();

		/// <summary>
		/// 件数
		/// </summary>
		public int Count {
			get {
				return (m_items.Count);
			}
		}

		/// <summary>
		/// 指定位置の再生項目
		/// </summary>
		public CiPlayItem this[int index] {
			get {
				// An index outside 0..Count-1 makes ArrayList throw ArgumentOutOfRangeException.
				return ((CiPlayItem)m_items[index]);
			}
		}

		/// <summary>
		/// 再生項目追加
		/// </summary>
		public void Add(CiPlayItem cpi) {
			m_items.Add(cpi);
		}
	}
}
