using System;

namespace Zalmevio
{
	/// <summary>
	/// ファイル検査の結果(-1:ファイルなし、-3:削除できない)
	/// </summary>
	public class AnsCheck
	{
		/// <summary>
		/// Result code, -1 or -3 per the summary; index points into CiList.
		/// </summary>
		public int ivalue;				// 結果
		public string fname;			// ファイル名
		public int index;				// CiListのindex
	}
}
