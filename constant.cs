/*
 * Defines CoolImage constants: length limits, numeric file-type codes grouped into blocks with
 * boundary aliases, and a value struct of slideshow settings.
 */
namespace Zalmevio
{
	/// <summary>
	/// CoolImage 内の定数
	/// </summary>
	public enum CiConst
	{
		MAX_FNAMELEN	= 256,		// 拡張子なし、フォルダ無しのファイル名の最大長
		/// <summary>
		/// Ten below the file-name limit, giving 246.
		/// </summary>
		MAX_COMMENTLEN	= 256-10,	// コメントの最大長
		/// <summary>
		/// 7*1024 gives 7168.
		/// </summary>
		MAX_THUMBLEN	= 7*1024,	// サムネイルデータの最大長
	};

	/// <summary>
	/// ファイル種別
	/// </summary>
	public enum CiTypes
	{
		// FF_<ファイル種別略称>
		FF_UNKNOWN		= 0,
		/// <summary>
		/// Image codes run 1 to 9. FF_IMAGE_MIN and FF_IMAGE_MAX reuse FF_JPG's and FF_PNG's values
		/// so a range check can use them. Such aliases may make ToString return either name.
		/// </summary>
		FF_IMAGE_MIN	= 1,
		FF_JPG			= 1,
		FF_DIB			= 2,
		FF_TGA			= 3,
		FF_PCD			= 4,
		FF_MAG			= 5,
		FF_Q0			= 6,
		FF_RAW			= 7,
		FF_GIF			= 8,
		FF_PNG			= 9,
		FF_IMAGE_MAX	= 9,
		// マルチメディアファイルはコメントの保存形式に互換性がある。
		FF_MCI			= 50,
		FF_MIDI			= 50,
		FF_WAVE			= 51,
		/// <summary>
		/// FF_EXT_SOUND and FF_EXT_MOVIE alias the first code of their blocks, 60 and 70.
		/// </summary>
		FF_EXT_SOUND	= 60,
		FF_AIFF			= 60,
		FF_RAM			= 61,
		FF_ABS			= 62,
		FF_MP3			= 63,
		FF_M3U			= 64,
		FF_WMA			= 65,
		FF_EXT_MOVIE	= 70,
		FF_AVI			= 70,
		FF_MPG			= 71,
		FF_MOV			= 72,
		FF_WMV			= 73,
		FF_WPL			= 74,
		FF_RM			= 75,
		FF_DIVX			= 76,
		FF_CAT			= 80,
	};


	/// <summary>
	/// As a value type, assigning it copies every field.
	/// </summary>
	public struct SlideParamStruct
	{
		public int		SlideAuto;			// 自動実行
		public int		SlideLoop;			// ループ
		public int		SlideMarkmode;		// ﾏｰﾄﾞ
		public int		SlideEffect;		// 効果
		public int		SlideCursor;		// ｶｰｿﾙ
		public int		SlideCenter;		// ｾﾝﾀｰ
		public int		SlideClear;			// ｸﾘｱ
		public uint		SlideHoldmsec;		// 表示時間(msec)
		public System.Drawing.Size	SlideWinsize;		// ｳｨﾝﾄﾞｳｻｲｽﾞ
		public System.Drawing.Point	SlideWinpos;		// ｳｨﾝﾄﾞｳ位置
		public int		SlideZoom;			// ｽﾞｰﾑﾌｧｸﾀ(%)
		public double		SlideGamma;			// ｶﾞﾝﾏ補正
		public int		SlScreenChangeUse;	// スクリーン解像度を自動切り替えする／しない
		public int		SlScreenChangeWidth;	// スライドショー時スクリーンの幅
		public int		SlScreenChangeHeight;	// スライドショー時スクリーンの高さ
		public int		SlScreenChangeBpp;	// スライドショー時スクリーンのBPP
		public int		SlScreenChangeFreq;	// スライドショー時スクリーンの周波数
	};
}
