using System;
using System.Drawing;

namespace Zalmevio
{
	/// <summary>
	/// カタログ項目(cmnファイルの1エントリ)
	/// </summary>
	[Serializable]
	public class CiItem
	{
		public byte[] bufThumb;			// 96x96サムネイルデータ
		public CiTypes ciType;			// フィルタータイプ
		public string Comment;			// 備考
		public Image imgThumb;			// サムネイル画像
		public uint lenThumb;			// サムネイルデータ長
		public short orgBpp;			// 元画像:BPP数
		public short orgWidth;			// 元画像:幅
		public short orgHeight;			// 元画像:高さ
		public string orgFilename;		// 元画像:ファイル名
		public ushort seqno;			// SEQNO No.は１から開始[cmn、ag2の並び順]
		public short[] slideMark;		// スライドショー識別符号(マーク面ごと)
		public int sortwkno;			// ソート作業用番号
		public string Title;			// ファイル題名

		/// <summary>
		/// 初期化
		/// </summary>
		public CiItem() {
			// Must hold MAX_THUMBLEN bytes, because SaveCmn copies exactly that many from it.
			bufThumb = new byte[(int)CiConst.MAX_THUMBLEN];
			ciType = CiTypes.FF_UNKNOWN;
			Comment = "";
			orgFilename = "";
			// One mark per plane 0 to 2, and SaveCmn stores all three.
			slideMark = new short[3];
			Title = "";
		}

		/// <summary>
		/// ファイル名を指定して初期化
		/// </summary>
		public CiItem(string orgFilename)
			: this() {
			this.orgFilename = orgFilename;
		}
	}
}
