/*
 * Keeps an ordered list of CiItem entries for media files, and builds, edits, searches and saves
 * that list as a .cmn catalog. Items come in through Add, which sets the type from the file
 * extension and fills in a title, a comment and a placeholder thumbnail. LoadCmnEz reads file
 * names from a .cmn file and passes each one through Add. CreateThumb, UpdateThumb and
 * RebuildThumb replace placeholders with thumbnails made by the native CiLib32 library. Each item
 * has slide-show marks in three planes, which drive the playlist, size, search and delete methods,
 * while SaveCmn writes the grid size and slide-show settings as a 132-byte header followed by one
 * 8192-byte record per item.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Collections;

namespace Zalmevio
{
	/// <summary>
	/// cmnファイルハンドリングクラス
	/// </summary>
	public class CiList : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Resource image list of 96x96 placeholder icons. GetDefaultThumb and GetPlayingThumb pick
		/// from it by fixed index, so the order of images in the resource stream must match those
		/// indexes.
		/// </summary>
		private System.Windows.Forms.ImageList imglistDefault;
		private System.ComponentModel.IContainer components;
	
		/// <summary>
		/// Holds the CiItem objects in display order. The indexes the methods take are positions in
		/// this list, and SaveCmn writes records in this order.
		/// </summary>
		private ArrayList m_cilist;				// array of "cilist"
		/// <summary>
		/// Set from offset 4 of a loaded .cmn header; SaveCmn resets it to 4 before writing.
		/// </summary>
		private int m_flgver;					// FlgVerは '04 v3/v4で増設、仕様書とは異なる配置
		/// <summary>
		/// Grid size for simultaneous display, 3 by 2 by default. SaveCmn writes it at header
		/// offsets 6 and 8.
		/// </summary>
		private int m_cx;						// 画面同時表示配置 X軸数
		private int m_cy;						// 画面同時表示配置 Y軸数
		/// <summary>
		/// A value type whose fields the properties below change in place; SaveCmn writes its
		/// members into the header.
		/// </summary>
		private SlideParamStruct m_slParam;		// スライドショー用パラメータ
		private int m_useIaudio;				// 内蔵AUDIOデバイスを使用(0/1)
		private int m_useIvideo;				// 内蔵VIDEOアクセラレータを使用(0/1)  2004/12追加

		/// <summary>
		/// Set by Add, removals, inserts, mark changes, sorting and thumbnail updates, and cleared
		/// by LoadCmnEz and SaveCmn.
		/// </summary>
		private bool m_bedit;					// 編集実行済み

		#region 親ウィンドウからimport
		/// <summary>
		/// CiLib_CreateThumb and CiLib_CreateThumb2 return a bitmap handle, or zero on failure,
		/// which callers turn into a managed Bitmap and then release with CiLib_FreeHbitmap. They
		/// also write the thumbnail bytes and their length into the caller's buffer.
		/// </summary>
		[DllImport("CiLib32.dll")]
		public static extern IntPtr CiLib_AllocHbuffer(int length);
		[DllImport("CiLib32.dll")]
		public static extern IntPtr CiLib_ThumbDatToHbm(IntPtr hbf,int length);
		/// <summary>
		/// Takes the file name as an ANSI string and the CiTypes value as an int, and reports the
		/// source width, height and bit depth through the ref parameters.
		/// </summary>
		[DllImport("CiLib32.dll")]
		public static extern IntPtr CiLib_CreateThumb([MarshalAs(UnmanagedType.LPStr)] string fname,int citype,ref int xd,ref int yd, ref int bpp,IntPtr hbf,ref int plength);
		/// <summary>
		/// Reads locked pixel memory instead of a file; scan0 and stride come from Bitmap.LockBits.
		/// </summary>
		[DllImport("CiLib32.dll")]
		public static extern IntPtr CiLib_CreateThumb2(IntPtr scan0,int stride, int width, int height, IntPtr hbf, ref int zmleng);
		[DllImport("CiLib32.dll")]
		public static extern int CiLib_FreeHbuffer(IntPtr hbf);
		[DllImport("CiLib32.dll")]
		public static extern int CiLib_FreeHbitmap(IntPtr hbm);
		#endregion

		/// <summary>
		/// 初期化
		/// </summary>
		public CiList()
			: base()
		{
			//
			// Windows Form デザイナ サポートに必要です。
			//
			InitializeComponent();

			// Same defaults as the other constructor, except that the slide-show window size and
			// position are reset to empty here instead of being taken from a parameter.
			m_cilist = new ArrayList();
			m_cx = 3;
			m_cy = 2;
			m_flgver= 4;
			m_slParam.SlideWinsize = Size.Empty;
			m_slParam.SlideWinpos = Point.Empty;
			m_useIaudio = 0 ;
			m_useIvideo = 0 ;
			m_bedit = false;

		}

		/// <summary>
		/// 初期化
		/// </summary>
		public CiList(SlideParamStruct slParam)
			: base()
		{
			//
			// Windows Form デザイナ サポートに必要です。
			//
			InitializeComponent();

			m_cilist = new ArrayList();
			m_cx = 3;
			m_cy = 2;
			m_flgver= 4;
			// The caller's slide-show settings become the starting values.
			m_slParam = slParam;
			m_useIaudio = 0 ;
			m_useIvideo = 0 ;
			m_bedit = false;

		}

		/// <summary> 
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The container owns imglistDefault, so disposing it also frees the placeholder
			// images.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region コンポーネント デザイナ生成コード
		/// <summary> 
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CiList));
			this.imglistDefault = new System.Windows.Forms.ImageList(this.components);
			// 
			// imglistDefault
			// 
			this.imglistDefault.ImageSize = new System.Drawing.Size(96, 96);
			this.imglistDefault.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imglistDefault.ImageStream")));
			this.imglistDefault.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// CiList
			// 
			this.Name = "CiList";

		}
		#endregion
		#region プロパティ
		/// <summary>
		/// CiList内件数
		/// </summary>
		public int Count {
			get {
				return (m_cilist.Count);
			}
		}

		/// <summary>
		/// 画面同時表示X
		/// </summary>
		public int X {
			// Not validated here, and SaveCmn casts the value to ushort, so values outside 0 to
			// 65535 are truncated when saved.
			get {
				return (m_cx);
			}
			set {
				m_cx = value;
			}
		}

		/// <summary>
		/// 画面同時表示Y
		/// </summary>
		public int Y {
			get {
				return (m_cy);
			}
			set {
				m_cy = value;
			}
		}

		/// <summary>
		/// スライドショー用パラメータ
		/// </summary>
		public SlideParamStruct SlideParam {
			// Returns the struct by value, so changing a field of the returned value does not
			// change this list. Use the individual Slide properties, or assign a whole struct
			// back.
			get {
				return (m_slParam);
			}
			set {
				m_slParam = value;
			}
		}

		/// <summary>
		/// スライドショー自動調整
		/// </summary>
		public int SlideAuto {
			get {
				return (m_slParam.SlideAuto);
			}
			set {
				m_slParam.SlideAuto = value;
			}
		}

		/// <summary>
		/// スライドショー繰り返し
		/// </summary>
		public int SlideLoop {
			get {
				return (m_slParam.SlideLoop);
			}
			set {
				m_slParam.SlideLoop = value;
			}
		}

		/// <summary>
		/// スライドショー共用時の表示モード
		/// </summary>
		public int SlideMarkmode {
			get {
				return (m_slParam.SlideMarkmode);
			}
			set {
				m_slParam.SlideMarkmode = value;
			}
		}

		/// <summary>
		/// スライドショー切り替え/ホールド種類
		/// </summary>
		public int SlideEffect {
			get {
				return (m_slParam.SlideEffect);
			}
			set {
				m_slParam.SlideEffect = value;
			}
		}

		/// <summary>
		/// スライドショーカーソル表示
		/// </summary>
		public int SlideCursor {
			get {
				return (m_slParam.SlideCursor);
			}
			set {
				m_slParam.SlideCursor = value;
			}
		}

		/// <summary>
		/// スライドショー表示センタリング
		/// </summary>
		public int SlideCenter {
			get {
				return (m_slParam.SlideCenter);
			}
			set {
				m_slParam.SlideCenter = value;
			}
		}

		/// <summary>
		/// スライドショー表示クリアー型
		/// </summary>
		public int SlideClear {
			get {
				return (m_slParam.SlideClear);
			}
			set {
				m_slParam.SlideClear = value;
			}
		}

		/// <summary>
		/// スライドショー表示ホールド時間
		/// </summary>
		public UInt32 SlideHoldmsec {
			// Saved as a 4-byte unsigned value at header offset 16, unlike the 2-byte fields
			// around it.
			get {
				return (m_slParam.SlideHoldmsec);
			}
			set {
				m_slParam.SlideHoldmsec = value;
			}
		}

		/// <summary>
		/// スライドショー表示ウインドウのサイズ
		/// </summary>
		public Size SlideWinsize {
			// Saved as one 32-bit value that packs width and height; see SaveCmn.
			get {
				return (m_slParam.SlideWinsize);
			}
			set {
				m_slParam.SlideWinsize = value;
			}
		}

		/// <summary>
		/// スライドショー表示ウインドウの座標
		/// </summary>
		public Point SlideWinpos {
			// Saved as two 2-byte fields, X at header offset 34 and Y at 36.
			get {
				return (m_slParam.SlideWinpos);
			}
			set {
				m_slParam.SlideWinpos = value;
			}
		}

		/// <summary>
		/// スライドショー表示ズーム率
		/// </summary>
		public int SlideZoom {
			get {
				return (m_slParam.SlideZoom);
			}
			set {
				m_slParam.SlideZoom = value;
			}
		}

		/// <summary>
		/// スライドショー表示ガンマ値
		/// </summary>
		public Double SlideGamma {
			// Saved as an 8-byte double at header offset 50.
			get {
				return (m_slParam.SlideGamma);
			}
			set {
				m_slParam.SlideGamma = value;
			}
		}

        /// <summary>
        /// 2003/10 追加
        /// </summary>
        public int SlScreenChangeUse {
            // The five SlScreenChange values take up header offsets 40 to 48, two bytes each.
            get {
                return (m_slParam.SlScreenChangeUse);
            }
            set {
                m_slParam.SlScreenChangeUse = value;
            }
        }
        /// <summary>
        /// 2003/10 追加
        /// </summary>
        public int SlScreenChangeWidth {
            get {
                return (m_slParam.SlScreenChangeWidth);
            }
            set {
                m_slParam.SlScreenChangeWidth = value;
            }
        }
        /// <summary>
        /// 2003/10 追加
        /// </summary>
        public int SlScreenChangeHeight {
            get {
                return (m_slParam.SlScreenChangeHeight);
            }
            set {
                m_slParam.SlScreenChangeHeight = value;
            }
        }
        /// <summary>
        /// 2003/10 追加
        /// </summary>
        public int SlScreenChangeBpp {
            get {
                return (m_slParam.SlScreenChangeBpp);
            }
            set {
                m_slParam.SlScreenChangeBpp = value;
            }
        }
        /// <summary>
        /// 2003/10 追加
        /// </summary>
        public int SlScreenChangeFreq {
            get {
                return (m_slParam.SlScreenChangeFreq);
            }
            set {
                m_slParam.SlScreenChangeFreq = value;
            }
        }
		/// <summary>
		/// 内蔵AUDIOデバイスを使用(0/1)
		/// </summary>
		public int UseInternalAudio {
			// 0 or 1 by convention. Saved at header offset 58; the video flag goes at 60.
			get {
				return (m_useIaudio);
			}
			set {
				m_useIaudio = value;
			}
		}

		/// <summary>
		/// 内蔵VIDEOアクセラレータを使用(0/1)  2004/12追加
		/// </summary>
		public int UseInternalVideo {
			get {
				return (m_useIvideo);
			}
			set {
				m_useIvideo = value;
			}
		}

		/// <summary>
		/// 内容更新フラグ
		/// </summary>
		public bool Changed  {
			// Editing methods set this flag and LoadCmnEz and SaveCmn clear it. Callers may also
			// set it directly.
			get {
				return (m_bedit);
			}
			set {
				m_bedit = value;
			}
		}
		#endregion

		#region CiItemメソッド
		/// <summary>
		/// Chooses the type from the extension alone, compared in lower case, so "A.JPG" and
		/// "a.jpeg" both give FF_JPG. A name with no extension or an unlisted one gives FF_UNKNOWN,
		/// and the file's contents are never read.
		/// </summary>
		public static CiTypes isCiType(string filename)
		{
			switch (Path.GetExtension(filename).ToLower()) {
				case ".cmn":
					return (CiTypes.FF_CAT);
				case ".jpg":
					return (CiTypes.FF_JPG);
				case ".jpeg":
					return (CiTypes.FF_JPG);
				case ".bmp":
					return (CiTypes.FF_DIB);
				case ".tga":
					return (CiTypes.FF_TGA);
				case ".pcd":
					return (CiTypes.FF_PCD);
				case ".mag":
					return (CiTypes.FF_MAG);
				case ".q0":
					return (CiTypes.FF_Q0);
				case ".raw":
					return (CiTypes.FF_RAW);
				case ".gif":
					return (CiTypes.FF_GIF);
				case ".png":
					return (CiTypes.FF_PNG);
				case ".mid":
					return (CiTypes.FF_MIDI);
				case ".wav":
					return (CiTypes.FF_WAVE);
				case ".ram":
					return (CiTypes.FF_RAM);
				case ".abs":
					return (CiTypes.FF_ABS);
				case ".mp3":
					return (CiTypes.FF_MP3);
				case ".m3u":
					return (CiTypes.FF_M3U);
				case ".wma":
					return (CiTypes.FF_WMA);
				case ".avi":
					return (CiTypes.FF_AVI);
				case ".mpg":
					return (CiTypes.FF_MPG);
				case ".mpeg":
					return (CiTypes.FF_MPG);
				case ".mov":
					return (CiTypes.FF_MOV);
				case ".wmv":
					return (CiTypes.FF_WMV);
				case ".wpl":
					return (CiTypes.FF_WPL);
				case ".rm":
					return (CiTypes.FF_RM);
				case ".divx":
					return (CiTypes.FF_DIVX);

				default:
					return (CiTypes.FF_UNKNOWN);
			}
		}

		/// <summary>
		/// 指定位置のCiItem
		/// </summary>
		public CiItem Item(int index) {
			// An out-of-range index returns null instead of throwing; GetEdit, SetEdit, CloneItem
			// and the thumbnail methods rely on this to ignore a bad index.
			if (index >= 0 && index < m_cilist.Count) {
				return ((CiItem)m_cilist[index]);
			}
			return null;
		}

		/// <summary>
		/// CiItem追加
		/// </summary>
		public void Add(CiItem ci) {
			// The type is always recomputed from the file name, overwriting whatever the caller
			// put in ciType.
			CiTypes citype = isCiType(ci.orgFilename);
			ci.ciType = citype;
			// Only an exactly empty title is replaced; a null title stays null.
			if (ci.Title == "") {
				ci.Title = Path.GetFileName(ci.orgFilename);
			}

			ID3TagStruct tag = new ID3TagStruct();

			// 曲名/アーティストを入力
			if (citype == CiTypes.FF_MP3 && ci.Comment == "") {
				// Only a return of 1 counts as success. The comment then becomes "artist／title"
				// joined by a full-width slash; otherwise it stays empty.
				if (CsCiLib32.GetID3TAG(ci.orgFilename, out tag) == 1) {
					ci.Comment = string.Format("{0}／{1}",tag.artist,
																tag.title);
				}
			}


			// コメントがなければファイル名をコメントとして入力
			if (citype == CiTypes.FF_CAT && ci.Comment == "") {
				ci.Comment = Path.GetFileNameWithoutExtension(ci.orgFilename);
			}

			// サムネイル未生成ならデフォルトサムネイル入力
			if (ci.imgThumb == null) {
				ci.imgThumb = GetDefaultThumb(citype);
				ci.lenThumb = 0;
			}

			// 追加
			m_cilist.Add(ci);
			m_bedit = true;
		}

		/// <summary>
		/// CiItem削除
		/// </summary>
		public void RemoveAt(int index) {
			// An out-of-range index is ignored. Clearing imgThumb first drops the list's reference
			// to the image before the item leaves the list.
			if (index >= 0 && index < m_cilist.Count) {
				((CiItem)m_cilist[index]).imgThumb = null;
				m_cilist.RemoveAt(index);
				m_bedit = true;
			}
		}

		/// <summary>
		/// CiItem挿入
		/// </summary>
		public void Insert(int index,CiItem ci) {
			// Accepts only positions of existing items, so it cannot append at Count. Unlike Add,
			// it does not set type, title, comment or thumbnail, so the caller must pass a fully
			// prepared item.
			if (index >= 0 && index < m_cilist.Count) {
				m_cilist.Insert(index,ci);
				m_bedit = true;
			}
		}

		/// <summary>
		/// 全CiItem削除
		/// </summary>
		public void Clear() {
			int index;

			// Drops each thumbnail reference, then empties the list; the Changed flag is left as
			// it was.
			for (index=0;index<m_cilist.Count;index+=1) {
				((CiItem)m_cilist[index]).imgThumb = null;
			}
			m_cilist.Clear();
		}

		/// <summary>
		/// 指定位置のCiItemのコピー
		/// </summary>
		public CiItem CloneItem(int index) {
			CiItem item, clone;

			item = Item(index);
			if (item == null) {
				return null;
			}

			clone = new CiItem();

			// bufThumb and slideMark are copied into new arrays, so the clone's marks and
			// thumbnail bytes can change on their own. imgThumb is assigned by reference, so both
			// items share one Image object. Both arrays must be non-null.
			clone.bufThumb	= (byte[])item.bufThumb.Clone();		// 96x96サムネイルデータ
			clone.ciType	= item.ciType;			// フィルタータイプ
			clone.Comment	= item.Comment;			// 備考
			clone.imgThumb	= item.imgThumb;		// サムネイル画像
			clone.lenThumb	= item.lenThumb;		// サムネイルデータ長
			clone.orgBpp	= item.orgBpp;			// 元画像:BPP数
			clone.orgFilename=item.orgFilename;		// 元画像:ファイル名
			clone.orgHeight	= item.orgHeight;		// 元画像:高さ
			clone.orgWidth	= item.orgWidth;		// 元画像:幅
			clone.seqno		= item.seqno;			// SEQNO No.は１から開始[cmn、ag2の並び順]
			clone.slideMark	= (short[])item.slideMark.Clone();		// スライドショー識別符号
			clone.sortwkno	= item.sortwkno;		// ソート作業用番号
			clone.Title		= item.Title;			// ファイル題名

			return (clone);
		}
		#endregion
		#region CiPlayListメソッド
		/// <summary>
		/// CiItemを指定範囲のCiItem配列で取得
		/// </summary>
		public CiItem[] GetCiItems(int itop,int iend) {
			// Returns a range of items as an array. When itop is greater than iend, the range
			// wraps past the end of the list back to index 0.
			if (itop < 0) {
				return null;
			}

			CiItem[] citems;
			int index,ii;

			// A negative iend, or an iend equal to itop, asks for the single item at itop.
			if (iend < 0 || itop == iend) {
				if (itop >= 0 && itop < m_cilist.Count) {
					citems = new CiItem[1];
					citems[0] = (CiItem)m_cilist[itop];
					return (citems);
				}
			}

			// The range is inclusive: itop 2 and iend 4 give the three items 2, 3 and 4. iend must
			// be below Count.
			if (itop < iend) {
				citems = new CiItem[1 + (iend-itop)];
				ii = 0;
				for (index = itop;index <= iend;index+=1) {
					citems[ii] = (CiItem)m_cilist[index];	// CiItemを追加
					ii += 1;
				}
				return (citems);
			}

			// Wrapping case: with 8 items, itop 5 and iend 2, the size is 1+(8-5)+2 = 6 and the
			// order is 5, 6, 7, 0, 1, 2.
			citems = new CiItem[1 + (m_cilist.Count-itop) + iend];
			ii = 0;
			for (index = itop;index <m_cilist.Count;index+=1) {
				citems[ii] = (CiItem)m_cilist[index];		// CiItemを追加
				ii += 1;
			}
			for (index = 0;index <= iend;index+=1) {
				citems[ii] = (CiItem)m_cilist[index];		// CiItemを追加
				ii += 1;
			}
			return (citems);
		}
		/// <summary>
		/// CiPlayListを指定範囲のCiItemで作成
		/// </summary>
		public CiPlayList GetCiPlayList(int markmode,int markplane,int itop,int iend) {
			// Builds a playlist from the items whose files exist on disk, in list order from itop
			// to iend inclusive, wrapping past the end when itop is greater than iend.
			if (itop < 0) {
				return null;
			}
			CiPlayList playlist = new CiPlayList();
			// A negative iend becomes itop-1, which takes the wrapping path and covers the whole
			// list starting at itop. With 5 items and itop 3, the order is 3, 4, 0, 1, 2.
			if (iend < 0) {
				iend = itop -1 ;
			}
			CiItem ci;
			CiPlayItem cpi;
			int index;
			if (itop <= iend) {
				for (index=itop;index<=iend;index++) {
					ci = (CiItem)m_cilist[index];
					if (File.Exists(ci.orgFilename)) {
						// markmode 1 keeps items marked exactly 1 on markplane, markmode 2 keeps
						// items marked 0, and markmode 0 keeps all of them. Any other mode adds
						// nothing, and markplane is not range-checked.
						if (markmode == 1 && ci.slideMark[markplane] == 1) {
							cpi = new CiPlayItem(ci.ciType,ci.orgFilename,ci.Comment);
						} else if (markmode == 2 && ci.slideMark[markplane] == 0) {
							cpi = new CiPlayItem(ci.ciType,ci.orgFilename,ci.Comment);
						} else if (markmode == 0) {
							cpi = new CiPlayItem(ci.ciType,ci.orgFilename,ci.Comment);
						} else {
							cpi = null;
						}
						if (cpi != null) {
							playlist.Add(cpi);
						}
					}
				}
				// An empty result is returned as null, not as an empty playlist.
				if (playlist.Count > 0) {
					return (playlist);
				}
				return null;
			}
			// First part of the wrapped range, from itop to the last item; the next loop adds 0 to
			// iend with the same filter.
			for (index=itop;index<m_cilist.Count;index++) {
				ci = (CiItem)m_cilist[index];
				if (File.Exists(ci.orgFilename)) {
					if (markmode == 1 && ci.slideMark[markplane] == 1) {
						cpi = new CiPlayItem(ci.ciType,ci.orgFilename,ci.Comment);
					} else if (markmode == 2 && ci.slideMark[markplane] == 0) {
						cpi = new CiPlayItem(ci.ciType,ci.orgFilename,ci.Comment);
					} else if (markmode == 0) {
						cpi = new CiPlayItem(ci.ciType,ci.orgFilename,ci.Comment);
					} else {
						cpi = null;
					}
					if (cpi != null) {
						playlist.Add(cpi);
					}
				}
			}
			for (index=0;index<=iend;index++) {
				ci = (CiItem)m_cilist[index];
				if (File.Exists(ci.orgFilename)) {
					if (markmode == 1 && ci.slideMark[markplane] == 1) {
						cpi = new CiPlayItem(ci.ciType,ci.orgFilename,ci.Comment);
					} else if (markmode == 2 && ci.slideMark[markplane] == 0) {
						cpi = new CiPlayItem(ci.ciType,ci.orgFilename,ci.Comment);
					} else if (markmode == 0) {
						cpi = new CiPlayItem(ci.ciType,ci.orgFilename,ci.Comment);
					} else {
						cpi = null;
					}
					if (cpi != null) {
						playlist.Add(cpi);
					}
				}
			}
			if (playlist.Count > 0) {
				return (playlist);
			}
			return null;
		}
		#endregion

		#region スライドショー関係
		/// <summary>
		/// スライドショー識別を全CiItemに指定
		/// </summary>
		public void SetMarkAll(int iplane,short iflag) {
			// Planes run from 0 to 2, so each item's slideMark array needs at least three entries.
			// An out-of-range plane is ignored and Changed is left unset.
			if (iplane < 0 || iplane > 2) {
				return;
			}
			for (int ii=0;ii<m_cilist.Count;ii++) {
				((CiItem)m_cilist[ii]).slideMark[iplane] = iflag;
			}
			m_bedit = true;
		}

		/// <summary>
		/// 指定範囲のスライドショー識別を設定
		/// </summary>
		public void SetMark(int iplane,int[] indexes,short iflag) {
			if (iplane < 0 || iplane > 2) {
				return;
			}
			// Each index is used as given and must be a valid position.
			for (int ii=0;ii<indexes.Length;ii++) {
				((CiItem)m_cilist[indexes[ii]]).slideMark[iplane] = iflag;
			}
			m_bedit = true;
		}

		/// <summary>
		/// 指定位置のCiItemのスライドショー識別を設定
		/// </summary>
		public void SetMark(int iplane,int index,short iflag) {
			if (iplane < 0 || iplane > 2) {
				return;
			}
			((CiItem)m_cilist[index]).slideMark[iplane] = iflag;
			m_bedit = true;
		}

		/// <summary>
		/// 指定位置のCiItemのスライドショー識別を反転
		/// </summary>
		public void FlipMark(int iplane,int index) {
			if (iplane < 0 || iplane > 2) {
				return;
			}
			short flag = 0;
			// Toggles the mark: 0 becomes 1, and any non-zero value, including values other than
			// 1, becomes 0.
			if (((CiItem)m_cilist[index]).slideMark[iplane] == 0) {
				flag = 1;
			}
			((CiItem)m_cilist[index]).slideMark[iplane] = flag;
			m_bedit = true;
		}

		/// <summary>
		/// マーク付きアイテムが存在するかチェック
		/// </summary>
		public bool isExistMarkedItem(int iplane) {
			if (iplane < 0 || iplane > 2) {
				return false;
			}

			for (int ii=0;ii<m_cilist.Count;ii+=1) {
				// Any positive mark counts here, while FindMarked looks only for exactly 1.
				if (((CiItem)m_cilist[ii]).slideMark[iplane] > 0) {
					return (true);
				}
			}
			return (false);
		}
		#endregion
		#region CiItem検査メソッド
		/// <summary>
		/// CiItemにファイルが存在するかを調査
		/// </summary>
		public bool isExist(string fname) {
			CiItem ci;

			for (int ii=0;ii<m_cilist.Count;ii++) {
				ci = (CiItem)m_cilist[ii];
				// Compares the whole stored path without regard to case, so "C:\a.jpg" matches
				// "c:\A.JPG" but not a relative form of the same path.
				if (string.Compare(ci.orgFilename,fname,true) == 0) {
					return (true);
				}
			}
			return (false);
		}

		/// <summary>
		/// リスト内イメージ系ファイルの幅最大値を調査
		/// </summary>
		public int isMaxOrgWidth() {
			CiItem ci;
			int iwidth = -1;
			// Looks only at image types from FF_IMAGE_MIN to FF_IMAGE_MAX, and returns -1 when the
			// list holds none.
			for (int ii=0;ii<m_cilist.Count;ii++) {
				ci = (CiItem)m_cilist[ii];
				if (ci.ciType >= CiTypes.FF_IMAGE_MIN && ci.ciType <= CiTypes.FF_IMAGE_MAX) {
					if (ci.orgWidth > iwidth) {
						iwidth = ci.orgWidth;
					}
				}
			}
			return (iwidth);
		}

		/// <summary>
		/// リスト内イメージ系ファイルの高さ最大値を調査
		/// </summary>
		public int isMaxOrgHeight() {
			CiItem ci;
			int iheight = -1;
			for (int ii=0;ii<m_cilist.Count;ii++) {
				ci = (CiItem)m_cilist[ii];
				if (ci.ciType >= CiTypes.FF_IMAGE_MIN && ci.ciType <= CiTypes.FF_IMAGE_MAX) {
					if (ci.orgHeight > iheight) {
						iheight = ci.orgHeight;
					}
				}
			}
			return (iheight);
		}

		/// <summary>
		/// 指定範囲の画像の最大幅高を調査
		/// </summary>
		public Size isMaxOrgSize(int ileft,int iright,int mkmode,int iplane) {
			CiItem ci;
			Size maxsz = new Size(0,0);
			int[] itop = new int[2];
			int[] iend = new int[2];
			int iwalk,ii,jj;

			// Accepts three kinds of range. ileft..iright is taken inclusive. iright -1 scans the
			// whole list and ignores ileft. iright below ileft wraps as two passes, ileft to the
			// end and 0 to iright. Anything else returns 0x0.
			iwalk = 1;
			if (ileft >= 0 && iright >= ileft) {
				itop[0] = ileft;
				iend[0] = iright;
			} else if (ileft >= 0 && iright==-1) {
				itop[0] = 0;
				iend[0] = m_cilist.Count-1;
			} else if (ileft >= 0 && iright >= 0 && iright < ileft) {
				iwalk = 2;
				itop[0] = ileft;
				iend[0] = m_cilist.Count-1;
				itop[1] = 0;
				iend[1] = iright;
			} else {
				return (maxsz);
			}
			for (jj=0;jj<iwalk;jj++) {
				for (ii=itop[jj];ii<=iend[jj];ii+=1) {
					ci = (CiItem)m_cilist[ii];
					if (ci.ciType >= CiTypes.FF_IMAGE_MIN && ci.ciType <= CiTypes.FF_IMAGE_MAX) {
						// mkmode 1 skips items with mark 0 on iplane, and mkmode 2 skips items
						// with mark 1; other modes keep all image items.
						if (mkmode == 1) {		// スライド
							if (ci.slideMark[iplane] == 0) {
								continue;
							}
						} else if (mkmode == 2) {	// スライド外し
							if (ci.slideMark[iplane] == 1) {
								continue;
							}
						}
						// The width and height maxima are taken separately, so the result can pair
						// one image's width with another's height.
						if (ci.orgWidth > maxsz.Width) {
							maxsz.Width =  ci.orgWidth;
						}
						if (ci.orgHeight > maxsz.Height) {
							maxsz.Height = ci.orgHeight;
						}
					}
				}
			}
			return (maxsz);
		}

		/// <summary>
		/// 表示順と一致するように、seqnoを更新
		/// </summary>
		public void BuildSeqno() {
			// seqno starts at 1 and is cast to ushort, so the first position gets 1. SaveCmn
			// writes it into each record.
			for (int ii=0;ii<m_cilist.Count;ii++) {
				((CiItem)m_cilist[ii]).seqno = (ushort)(ii+1);
			}
			m_bedit = true;
		}

		/// <summary>
		/// ファイルを調べて、存在しないファイルのCiItemのリストを戻す
		/// </summary>
		public ArrayList CheckExist() {
			ArrayList alist; 
			string fname;
			AnsCheck anscheck;

			alist = new ArrayList();
			// Each missing file produces an AnsCheck with ivalue -1 and its list index. A null
			// result means every file exists.
			for (int ii=0;ii<m_cilist.Count;ii++) {
				fname = ((CiItem)m_cilist[ii]).orgFilename;
				if (File.Exists(fname) == false) {
					anscheck = new AnsCheck();
					anscheck.ivalue = -1;
					anscheck.fname = fname;
					anscheck.index = ii;
					alist.Add(anscheck);
				}
			}
			if (alist.Count > 0) {
				return (alist);
			}
			return (null);
		}

		/// <summary>
		/// スライドショー用に立てられたファイルをファイルから削除する
		/// </summary>
		public ArrayList KillMarkedFile(int iplane) {
			ArrayList alist; 
			string fname;
			CiItem ci;
			AnsCheck anscheck;

			alist = new ArrayList();
			// Deletes from disk the file of each item with a positive mark on iplane; the items
			// themselves stay in the list.
			for (int ii=0;ii<m_cilist.Count;ii++) {
				ci = (CiItem)m_cilist[ii];
				if (ci.slideMark[iplane] > 0) {
					fname = ci.orgFilename;
					// A failed delete is recorded with ivalue -3 and the loop goes on. A null
					// result means no failure was recorded.
					try {
						File.Delete(fname);
					}
					catch {
						anscheck = new AnsCheck();
						anscheck.ivalue = -3;
						anscheck.fname = ci.orgFilename;
						anscheck.index = ii;
						alist.Add(anscheck);
					}
				}
			}
			if (alist.Count > 0) {
				return (alist);
			}
			return (null);
		}

		/// <summary>
		/// ソース画像ファイルを削除
		/// </summary>
		public bool KillFile(int index) {
			string orgfile;
			CiItem ci;

			// Deletes only the file; the item stays in the list and Changed is not set. Returns
			// false if File.Delete throws.
			ci = (CiItem)m_cilist[index];
			orgfile = ci.orgFilename;
			try {
				File.Delete(orgfile);
				return (true);
			}
			catch {
				return (false);
			}
		}
		#endregion
		#region リストソートメソッド
		/// <summary>
		/// CiItemをソート
		/// </summary>
		public void Sort(int isort,int order) {
			// The ordering comes from a CompType built from isort and order. ArrayList.Sort is not
			// stable, so items that compare equal may swap places.
			IComparer comp = new CompType(isort,order);
			m_cilist.Sort(0,m_cilist.Count,comp);
			// sortwkno records each item's position after the sort.
			for (int ii=0;ii<m_cilist.Count;ii+=1){
				((CiItem)m_cilist[ii]).sortwkno = ii;
			}
			m_bedit = true;
		}
		#endregion

		#region 検索
		/// <summary>
		/// Cached maxima for FindMaxWidth and FindMaxHeight, refreshed only when a search starts at
		/// index 0.
		/// </summary>
		int m_find_widthmax = -1;
		int m_find_heightmax = -1;
		/// <summary>
		/// 一番大きい幅の画像を検索
		/// </summary>
		public int FindMaxWidth(int itop) {
			// A search must start with itop 0 to compute the maximum. Later calls with the last
			// hit plus one reuse the cached value to find the next item with that width. The scan
			// compares orgWidth on every item, not just images.
			if (itop == 0) {
				m_find_widthmax = isMaxOrgWidth();
				if (m_find_widthmax < 0) {
					return (-1);
				}
			}
			for (int ii=itop;ii<m_cilist.Count;ii++) {
				if (((CiItem)m_cilist[ii]).orgWidth == m_find_widthmax) {
					return (ii);
				}
			}
			return (-1);	// not found
		}
		/// <summary>
		/// 一番大きい高さの画像を検索
		/// </summary>
		public int FindMaxHeight(int itop) {
			// Works like FindMaxWidth, but on heights.
			if (itop == 0) {
				m_find_heightmax = isMaxOrgHeight();
				if (m_find_heightmax < 0) {
					return (-1);
				}
			}
			for (int ii=itop;ii<m_cilist.Count;ii++) {
				if (((CiItem)m_cilist[ii]).orgHeight == m_find_heightmax) {
					return (ii);
				}
			}
			return (-1);	// not found
		}

		/// <summary>
		/// スライドショー用に指定された画像のindex値を検索
		/// </summary>
		public int FindMarked(int itop,int iplane) {
			// Returns the first index at or after itop whose mark on iplane is exactly 1, or -1.
			for (int ii=itop;ii<m_cilist.Count;ii++) {
				if (((CiItem)m_cilist[ii]).slideMark[iplane] == 1) {
					return (ii);
				}
			}
			return (-1);	// not found
		}
		/// <summary>
		/// スライドショー用に指定された画像のindex値を検索
		/// </summary>
		public int[] FindMarked(int iplane) {
			// Collects, in list order, every index marked exactly 1 on iplane; returns null when
			// there are none.
			ArrayList alist = new ArrayList();
			for (int ii=0;ii<m_cilist.Count;ii++) {
				if (((CiItem)m_cilist[ii]).slideMark[iplane] == 1) {
					alist.Add(ii);
				}
			}
			if (alist.Count > 0) {
				int[] itops = new int[alist.Count];
				for (int ii=0;ii<alist.Count;ii++) {
					itops[ii] = (int)alist[ii];
				}
				return (itops);
			}
			return (null);
		}
		/// <summary>
		/// ファイル名に件名が含まれているファイルを検索
		/// </summary>
		public int FindFilename(int itop,string stext) {
			for (int ii=itop;ii<m_cilist.Count;ii++) {
				// A match means stext appears anywhere in the path, compared case-sensitively.
				if (((CiItem)m_cilist[ii]).orgFilename.LastIndexOf(stext) >= 0) {
					return (ii);
				}
			}
			return (-1);	// not found
		}
		/// <summary>
		/// コメントに件名が含まれているファイルを検索
		/// </summary>
		public int FindComment(int itop,string stext) {
			for (int ii=itop;ii<m_cilist.Count;ii++) {
				if (((CiItem)m_cilist[ii]).Comment.LastIndexOf(stext) >= 0) {
					return (ii);
				}
			}
			return (-1);	// not found
		}
		/// <summary>
		/// リスト内で最初に見つかったイメージファイル名を戻す
		/// </summary>
		public string FindFirstImagefile() {
			CiItem ci;
			for (int ii=0;ii<m_cilist.Count;ii++) {
				ci = (CiItem)m_cilist[ii];
				if (ci.ciType >= CiTypes.FF_IMAGE_MIN && ci.ciType <= CiTypes.FF_IMAGE_MAX) {
					return (ci.orgFilename);
				}
			}
			// An empty string, not null, means there is no image item.
			return ("");
		}
		#endregion

		#region 編集
		/// <summary>
		/// 指定位置のCiItemをfileのコンテンツにするためのデータ取得
		/// </summary>
		public void GetEdit(int index, ref string orgfile, ref CiTypes citype, ref string comment) {
			CiItem ci;

			// For an invalid index the ref arguments are left unchanged.
			ci = Item(index);
			if (ci == null) {
				return;
			}
			orgfile = ci.orgFilename;
			citype = ci.ciType;
			comment = ci.Comment;
		}

		/// <summary>
		/// 指定位置のCiItemのpropertyを編集する
		/// </summary>
		public void SetEdit(int index,string orgfile,string comment) {
			CiItem ci;

			ci = Item(index);
			if (ci == null) {
				return;
			}
			// Points the item at a new file and takes title and type from the new path. Thumbnail,
			// size and bit depth still describe the old file until a thumbnail method runs.
			ci.orgFilename = orgfile;
			ci.Comment = comment;
			ci.Title = Path.GetFileName(orgfile);
			ci.ciType = isCiType(orgfile);
			m_bedit = true;
		}

		/// <summary>
		/// CiItemのコメントをExport
		/// </summary>
		public void CommentExport(string fname) {
			for (int ii=0;ii<m_cilist.Count;ii++) {
				// Writes one entry per item under the section "Comment", keyed by its list index
				// as text.
				CsWin32.CsWriteProfile("Comment", ii.ToString(), Item(ii).Comment, fname);
			}
		}

		/// <summary>
		/// CiItemのコメントをImport
		/// </summary>
		public void CommentImport(string fname) {
			for (int ii=0;ii<m_cilist.Count;ii++) {
				// Reads comments back by index, so the list must be in the same order as when
				// exported; a missing key passes "" as the default. Changed is set even if nothing
				// differs.
				Item(ii).Comment = CsWin32.CsGetProfile("Comment", ii.ToString(), "", fname);
			}
			m_bedit = true;
		}
		#endregion

		#region サムネイルイメージ
		/// <summary>
		/// ソースDATAの状態が壊れているイメージ用サムネイルを戻す
		/// </summary>
		public Image GetDefaultThumb(CiTypes citype)
		{
			// Image types and FF_UNKNOWN fall through to image 0. Images 3 and 5 are used by
			// GetPlayingThumb.
			switch (citype) {
				case CiTypes.FF_CAT:
					return (imglistDefault.Images[1]);

				case CiTypes.FF_MIDI:
					return (imglistDefault.Images[2]);

				case CiTypes.FF_WAVE:
					return (imglistDefault.Images[4]);

				case CiTypes.FF_AIFF:
					return (imglistDefault.Images[6]);

				case CiTypes.FF_RAM:
					return (imglistDefault.Images[7]);

				case CiTypes.FF_ABS:
					return (imglistDefault.Images[8]);

				case CiTypes.FF_MP3:
					return (imglistDefault.Images[9]);

				case CiTypes.FF_M3U:
					return (imglistDefault.Images[10]);

				case CiTypes.FF_WMA:
					return (imglistDefault.Images[11]);

				case CiTypes.FF_AVI:
					return (imglistDefault.Images[12]);

				case CiTypes.FF_MPG:
					return (imglistDefault.Images[13]);

				case CiTypes.FF_MOV:
					return (imglistDefault.Images[14]);

				case CiTypes.FF_WMV:
					return (imglistDefault.Images[15]);

				case CiTypes.FF_WPL:
					return (imglistDefault.Images[16]);

				case CiTypes.FF_RM:
					return (imglistDefault.Images[17]);

				case CiTypes.FF_DIVX:
					return (imglistDefault.Images[18]);

				default:
					return (imglistDefault.Images[0]);
			}
		}


		/// <summary>
		/// 再生中状態のサムネイル戻す
		/// </summary>
		public Image GetPlayingThumb(CiTypes citype)
		{
			// Only MIDI and WAVE have a playing icon; every other type gets null.
			switch (citype) {
				case CiTypes.FF_MIDI:
					return (imglistDefault.Images[3]);

				case CiTypes.FF_WAVE:
					return (imglistDefault.Images[5]);
			}
			return (null);
		}
		#endregion

		#region サムネイルイメージ生成
		/// <summary>
		/// サムネイルイメージを生成し、CiItemに登録する
		/// </summary>
		public void CreateThumb(CiItem ci) 
		{
			// 画像用のサムネイル生成
			CiTypes citype;
			int thumblength;
			
			// The type comes from the file name, not from ci.ciType, and is not stored back.
			citype = isCiType(ci.orgFilename);

			// GIF/PNGは24bppで読み込んでからサムネイルを生成する
			if (citype == CiTypes.FF_GIF || citype == CiTypes.FF_PNG) {
				thumblength = 0;
				int orgbpp = 0;
				// GIF and PNG are read by a managed helper forced to 24 bpp and handed to the
				// native code as locked pixels. orgbpp receives the source's original depth.
				Image srcimg = CsCiLib32.f7ImageReadForce24bpp(ci.orgFilename,out orgbpp);
				srcimg.RotateFlip(RotateFlipType.RotateNoneFlipY);			// 上下表示するため
	
				// The native output buffer is MAX_THUMBLEN bytes. thumblength reports how many
				// were used, and that many are copied into ci.bufThumb, which must already be at
				// least that large.
				IntPtr hbuf = Marshal.AllocHGlobal((int)CiConst.MAX_THUMBLEN);
				Bitmap bmp = (Bitmap)srcimg;
				BitmapData srcdata = bmp.LockBits(new Rectangle(0,0,srcimg.Width,srcimg.Height),ImageLockMode.ReadOnly,srcimg.PixelFormat);
				IntPtr hbmp = CiLib_CreateThumb2(srcdata.Scan0,srcdata.Stride,srcimg.Width,srcimg.Height,hbuf,ref thumblength);

				// Unlocked right after the native call, since only that call reads the pixels.
				bmp.UnlockBits(srcdata);
				if (hbmp != IntPtr.Zero) {
					// FromHbitmap builds a separate GDI+ bitmap, so the native handle can be
					// released right after.
					ci.imgThumb = Bitmap.FromHbitmap(hbmp);				// サムネイル用のイメージ
					ci.orgBpp = (short)orgbpp;							// 原画像のBPP数
					ci.orgWidth = (short)srcimg.Width;					// 原画像の幅
					ci.orgHeight = (short)srcimg.Height;				// 原画像の高さ
					Marshal.Copy(hbuf,ci.bufThumb,0,thumblength);	// サムネイルのDIB文字列
					ci.lenThumb = (uint)thumblength;					// サムネイル長	
					CiLib_FreeHbitmap(hbmp);
				}
				// The buffer is freed whether or not the call succeeded. On failure the item keeps
				// its previous thumbnail and sizes.
				Marshal.FreeHGlobal(hbuf);
				srcimg.Dispose();
				return;
			}

			// サムネイル生成元が画像の場合
			if (citype >= CiTypes.FF_IMAGE_MIN && citype <= CiTypes.FF_IMAGE_MAX) {
				int width = 0,height = 0,bpp = 0;
				thumblength = 0;

				IntPtr hbuf = Marshal.AllocHGlobal((int)CiConst.MAX_THUMBLEN);
				IntPtr hbmp = CiLib_CreateThumb(ci.orgFilename,(int)citype,ref width,ref height,ref bpp,hbuf,ref thumblength);
				if (hbmp != IntPtr.Zero) {
					ci.imgThumb = Bitmap.FromHbitmap(hbmp);				// サムネイル用のイメージ
					ci.orgBpp = (short)bpp;								// 原画像のBPP数
					ci.orgWidth = (short)width;							// 原画像の幅
					ci.orgHeight = (short)height;						// 原画像の高さ
					Marshal.Copy(hbuf,ci.bufThumb,0,thumblength);		// サムネイルのDIB文字列
					ci.lenThumb = (uint)thumblength;						// サムネイル長	
					CiLib_FreeHbitmap(hbmp);
				}
				Marshal.FreeHGlobal(hbuf);
				return;
			}
		}

		/// <summary>
		/// サムネイルイメージを更新
		/// </summary>
		public bool UpdateThumb(int index, string xcgfile) {
			CiItem ci;

			ci = Item(index);
			if (ci == null) {
				return (false);
			}

			// ユーザ選択画像用のサムネイル生成
			CiTypes citype;
			int thumblength;
			
			// The thumbnail is drawn from xcgfile, while orgFilename, orgWidth and orgHeight still
			// describe the item's own file.
			citype = isCiType(xcgfile);

			// GIF/PNGは24bppで読み込んでからサムネイルを生成する
			if (citype == CiTypes.FF_GIF || citype == CiTypes.FF_PNG) {
				thumblength = 0;
				int orgbpp = 0;
				Image srcimg = CsCiLib32.f7ImageReadForce24bpp(xcgfile,out orgbpp);
				srcimg.RotateFlip(RotateFlipType.RotateNoneFlipY);			// 上下表示するため
	
				IntPtr hbuf = Marshal.AllocHGlobal((int)CiConst.MAX_THUMBLEN);
				Bitmap bmp = (Bitmap)srcimg;
				BitmapData srcdata = bmp.LockBits(new Rectangle(0,0,srcimg.Width,srcimg.Height),ImageLockMode.ReadOnly,srcimg.PixelFormat);
				IntPtr hbmp = CiLib_CreateThumb2(srcdata.Scan0,srcdata.Stride,srcimg.Width,srcimg.Height,hbuf,ref thumblength);

				bmp.UnlockBits(srcdata);
				if (hbmp != IntPtr.Zero) {
					ci.imgThumb = Bitmap.FromHbitmap(hbmp);				// サムネイル用のイメージ
					Marshal.Copy(hbuf,ci.bufThumb,0,thumblength);		// サムネイルのDIB文字列
					ci.lenThumb = (uint)thumblength;					// サムネイル長	
					// Records 24 bpp whatever the source's actual depth.
					ci.orgBpp = 24;										// 原画像のBPP数
					CiLib_FreeHbitmap(hbmp);
					Marshal.FreeHGlobal(hbuf);
					srcimg.Dispose();
					m_bedit = true;
					return (true);
				}
				Marshal.FreeHGlobal(hbuf);
				srcimg.Dispose();
				return (false);
			}

			// サムネイル生成元が画像の場合
			if (citype >= CiTypes.FF_IMAGE_MIN && citype <= CiTypes.FF_IMAGE_MAX) {
				int width = 0,height = 0,bpp = 0;
				thumblength = 0;

				IntPtr hbuf = Marshal.AllocHGlobal((int)CiConst.MAX_THUMBLEN);
				IntPtr hbmp = CiLib_CreateThumb(xcgfile,(int)citype,ref width,ref height,ref bpp,hbuf,ref thumblength);
				if (hbmp != IntPtr.Zero) {
					ci.imgThumb = Bitmap.FromHbitmap(hbmp);				// サムネイル用のイメージ
					Marshal.Copy(hbuf,ci.bufThumb,0,thumblength);		// サムネイルのDIB文字列
					ci.lenThumb = (uint)thumblength;						// サムネイル長	
					ci.orgBpp = 24;										// 原画像のBPP数
					CiLib_FreeHbitmap(hbmp);
					Marshal.FreeHGlobal(hbuf);
					m_bedit = true;
					return (true);
				}
				Marshal.FreeHGlobal(hbuf);
				return (false);
			}
			return (false);
		}

		/// <summary>
		/// サムネイルイメージを再生成
		/// </summary>
		public bool RebuildThumb(int index) {
			CiItem ci;

			ci = Item(index);
			if (ci == null) {
				return (false);
			}

			// Uses the stored ciType instead of recomputing it from the file name. Success also
			// refreshes the recorded size and depth.
			if (ci.ciType == CiTypes.FF_GIF || ci.ciType == CiTypes.FF_PNG) {
				int thumblength;

				thumblength = 0;
				int orgbpp = 0;

				Image srcimg = CsCiLib32.f7ImageReadForce24bpp(ci.orgFilename,out orgbpp);
				srcimg.RotateFlip(RotateFlipType.RotateNoneFlipY);			// 上下表示するため
	
				IntPtr hbuf = Marshal.AllocHGlobal((int)CiConst.MAX_THUMBLEN);
				Bitmap bmp = (Bitmap)srcimg;
				BitmapData srcdata = bmp.LockBits(new Rectangle(0,0,srcimg.Width,srcimg.Height),ImageLockMode.ReadOnly,srcimg.PixelFormat);
				IntPtr hbmp = CiLib_CreateThumb2(srcdata.Scan0,srcdata.Stride,srcimg.Width,srcimg.Height,hbuf,ref thumblength);

				bmp.UnlockBits(srcdata);
				if (hbmp != IntPtr.Zero) {
					ci.imgThumb = Bitmap.FromHbitmap(hbmp);
					Marshal.Copy(hbuf,ci.bufThumb,0,thumblength);
					ci.lenThumb = (uint)thumblength;
					CiLib_FreeHbitmap(hbmp);
					Marshal.FreeHGlobal(hbuf);
					ci.orgBpp = (short)orgbpp;							// 原画像のBPP数
					ci.orgWidth = (short)srcimg.Width;					// 原画像の幅
					ci.orgHeight = (short)srcimg.Height;				// 原画像の高さ

					srcimg.Dispose();
					m_bedit = true;
					return (true);
				}
				Marshal.FreeHGlobal(hbuf);
				srcimg.Dispose();
				return (false);
			}

			// サムネイル生成元が画像の場合
			if (ci.ciType >= CiTypes.FF_IMAGE_MIN && ci.ciType <= CiTypes.FF_IMAGE_MAX) {
				int width = 0,height = 0,bpp = 0,thumblength = 0;

				IntPtr hbuf = Marshal.AllocHGlobal((int)CiConst.MAX_THUMBLEN);
				IntPtr hbmp = CiLib_CreateThumb(ci.orgFilename,(int)ci.ciType,ref width,ref height,ref bpp,hbuf,ref thumblength);
				if (hbmp != IntPtr.Zero) {
					ci.imgThumb = Bitmap.FromHbitmap(hbmp);
					Marshal.Copy(hbuf,ci.bufThumb,0,thumblength);
					ci.lenThumb = (uint)thumblength;
					CiLib_FreeHbitmap(hbmp);
					Marshal.FreeHGlobal(hbuf);
					ci.orgBpp = (short)bpp;
					ci.orgWidth = (short)width;
					ci.orgHeight = (short)height;
					m_bedit = true;
					return (true);
				}
				Marshal.FreeHGlobal(hbuf);
				return (false);
			}
			return (false);
		}
		#endregion

		#region コメントメソッド
		/// <summary>
		/// スライドショー指定時に指定画像のコメントを一致させる
		/// </summary>
		public void CopyComment(int iplane,int index) {
			CiItem ci;

			ci = Item(index);
			if (ci == null) {
				return;
			}

			CiItem work;
			for (int ii=0;ii<m_cilist.Count;ii++) {
				// Copies the comment at index to every other item with a non-zero mark on iplane.
				// The source item is skipped, and iplane is not range-checked.
				if (ii != index) {
					work = Item(ii);
					if (work.slideMark[iplane] != 0) {
						work.Comment = ci.Comment;
						m_bedit = true;
					}
				}
			}
		}
		/// <summary>
		/// .cmnファイルを読み込む(Ezガイド用)
		/// </summary>
		public int LoadCmnEz(string cmnfile) {
			// Returns -1 if the file is missing, -2 if the signature or length is wrong, and
			// otherwise the number of entries read. Entries are appended after any items already
			// in the list.
			if (File.Exists(cmnfile) == false) {
				return (-1);		// error;
			}
			byte[] bytes;
			int	ip;
			FileStream fs = new FileStream(cmnfile, FileMode.Open, FileAccess.Read);
			BinaryReader br = new BinaryReader(fs);
			// Reads the whole file into memory at once.
			bytes = br.ReadBytes((int)fs.Length);
			br.Close();
			fs.Close();

			// A valid file starts with the ASCII bytes "EX" and is at least the 132-byte header
			// long.
			if (bytes.Length < 132 || bytes[0] != 'E' || bytes[1] != 'X') {
				return (-2);
			}
			ip = 2;
			ushort imax;
			// The entry count is at offset 2 and the version at offset 4, both 16-bit values in
			// host byte order as BitConverter reads them.
			imax = (ushort)BitConverter.ToInt16(bytes,ip);		// cmnエントリ内件数
			ip += 2;
			m_flgver = BitConverter.ToInt16(bytes,ip);
			ip += 2;
			// Each entry is a fixed 8192-byte record after the header, so 3 entries need at least
			// 132 + 3*8192 = 24708 bytes.
			if (bytes.Length < 132 + 8192*imax) {
				return (-2);		// エントリ数に足りない
			}

			ip = 132;
			for (int ii=0;ii<imax;ii+=1) {
				CiItem ci = new CiItem();

				ip += 2;	// skip SOH
				string[] savefname;
				// The name is decoded with code page 932 (Shift_JIS) and cut at the first NUL.
				savefname = Encoding.GetEncoding(932).GetString(bytes,ip,256).Split('\0');		// Null Terminaterkun で分割
				ci.orgFilename = savefname[0];
				ip += 256;
				// Every other field of the record is skipped; these offsets must stay in step with
				// the writes in SaveCmn.
				ip += 4;	// キャッシュファイル数
				ip += 4;	// 
				ip += 2;	// if
				ip += 2;	// 使用可能フラグ
				ip += 2;	// 使用変更フラグ
				ip += 2;	// 使用エフェクト数
				ip += 2;	// フェードフレーム数
				ip += 2;	// 待ちフレーム数
				ip += (int)CiConst.MAX_THUMBLEN;	// サムネイルイメージ			
				ip += (int)CiConst.MAX_COMMENTLEN;	// 設定情報
				ip += 2;	// SOH=NULL? 
				ip += 2;	// 反転フラグ
				ip += 2;	// 上下左右フラグ
				ip += 494;	// 内部未使用
				// Add sets type, title, comment and placeholder thumbnail. The thumbnail, comment
				// and marks stored in the file are not restored.
				Add(ci);
			}
			// Cleared after the loop because each Add sets the flag.
			m_bedit = false;
			return (imax);
		}

		/// <summary>
		/// 指定ファイル名で.cmnファイルを保存する
		/// </summary>
		public int SaveCmn(string cmnfile) {
			// One zero-filled buffer for the header and all records, so unwritten gaps and string
			// tails are written as zeros.
			int bufsiz = 132*1 + 8192*m_cilist.Count;		// 1度に書き出すのでバッファを確保

			byte[] buf = new byte[bufsiz];
			byte[] bytes;
			uint value;
			int ip;

			// Common 
			m_flgver = 4;

			// Header layout: "EX", count, version, X, Y, then the slide-show settings from offset
			// 10. The count is cast to ushort, so a count above 65535 is truncated.
			buf[0]=(byte)'E'; buf[1]=(byte)'X';
			ip = 2;
			bytes = BitConverter.GetBytes((ushort)(m_cilist.Count));
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// cmnエントリ内件数
			ip += 2;
			bytes = BitConverter.GetBytes((ushort)(m_flgver));
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// バージョンレベル
			ip += 2;
			bytes = BitConverter.GetBytes((ushort)(m_cx));
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// 画面同時表示配置 X軸数
			ip += 2;
			bytes = BitConverter.GetBytes((ushort)(m_cy));
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// 画面同時表示配置 Y軸数
			ip += 2;
			bytes = BitConverter.GetBytes((ushort)(m_slParam.SlideAuto));
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// スライドショー自動調整
			ip += 2;
			bytes = BitConverter.GetBytes((ushort)(m_slParam.SlideLoop));
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// スライドショー繰り返し
			ip += 2;
			bytes = BitConverter.GetBytes((ushort)(m_slParam.SlideCursor));
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// スライドショーカーソル表示
			ip += 2;
			bytes = BitConverter.GetBytes(m_slParam.SlideHoldmsec);
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// スライドショーホールド時間
			ip += 4;
			bytes = BitConverter.GetBytes((ushort)(m_slParam.SlideMarkmode));
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// スライドショー共用時の表示モード
			ip += 2;
			bytes = BitConverter.GetBytes((ushort)(m_slParam.SlideCenter));
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// スライドショー表示センタリング
			ip += 2;
			bytes = BitConverter.GetBytes((ushort)(m_slParam.SlideClear));
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// スライドショー表示クリアー型
			ip += 2;
			bytes = BitConverter.GetBytes((ushort)(m_slParam.SlideEffect));
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// スライドショー表示エフェクト
			ip += 2;
			ip += 2;	// reserved[0]
			// Width goes in the high 16 bits and height in the low 16: 800x600 gives (800<<16)+600
			// = 52429400.
			value = (uint)((m_slParam.SlideWinsize.Width << 16) + m_slParam.SlideWinsize.Height);
			bytes = BitConverter.GetBytes(value);
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// スライドショー表示ウインドウサイズ
			ip += 4;
			bytes = BitConverter.GetBytes((ushort)(m_slParam.SlideWinpos.X));
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// スライドショー表示ウインドウ座標
			ip += 2;
			bytes = BitConverter.GetBytes((ushort)(m_slParam.SlideWinpos.Y));
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// スライドショー表示ウインドウ座標
			ip += 2;
			bytes = BitConverter.GetBytes((ushort)(m_slParam.SlideZoom));
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// スライドショー表示ズーム率
			ip += 2;

            // 2003/10 ↓
            bytes = BitConverter.GetBytes((ushort)(m_slParam.SlScreenChangeUse));
            Buffer.BlockCopy(bytes, 0, buf, ip, bytes.Length);				// スライドショー画面解像度変更(YES/NO)
            ip += 2;
            bytes = BitConverter.GetBytes((ushort)(m_slParam.SlScreenChangeWidth));
            Buffer.BlockCopy(bytes, 0, buf, ip, bytes.Length);				// スライドショー画面幅
            ip += 2;
            bytes = BitConverter.GetBytes((ushort)(m_slParam.SlScreenChangeHeight));
            Buffer.BlockCopy(bytes, 0, buf, ip, bytes.Length);				// スライドショー画面高
            ip += 2;
            bytes = BitConverter.GetBytes((ushort)(m_slParam.SlScreenChangeBpp));
            Buffer.BlockCopy(bytes, 0, buf, ip, bytes.Length);				// スライドショー色数
            ip += 2;
            bytes = BitConverter.GetBytes((ushort)(m_slParam.SlScreenChangeFreq));
            Buffer.BlockCopy(bytes, 0, buf, ip, bytes.Length);				// スライドショー周波数
            ip += 2;
            // 2003/10 ↑

			bytes = BitConverter.GetBytes(m_slParam.SlideGamma);	
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// スライドショー表示ガンマ値
			ip += 8;
			bytes = BitConverter.GetBytes((ushort)(m_useIaudio));		
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// 内蔵AUDIOデバイスを使用(0/1)
			ip += 2;
			bytes = BitConverter.GetBytes((ushort)(m_useIvideo));		
			Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);				// 内蔵VIDEOアクセラレータを使用(0/1)  2004/12追加
			ip += 2;
			// The fields end at offset 62. The rest of the 132-byte header stays zero, and records
			// start at 132.
			ip = 132;

			ushort dummysiz = 8192;
			for (int ii=0;ii<m_cilist.Count;ii+=1) {
				CiItem ci = (CiItem)m_cilist[ii];

				// Each record begins with the 2-byte value 8192.
				bytes = BitConverter.GetBytes(dummysiz);	
				Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);			// .cmnでは先頭が1文字なのでダミーで増量する(SOH2バイト、8192byte)
				ip += 2;
				bytes = Encoding.GetEncoding(932).GetBytes(ci.orgFilename);
				// At most 255 bytes go into the 256-byte slot, so the last byte stays zero as a
				// terminator.
				Buffer.BlockCopy(bytes,0,buf,ip,Math.Min(bytes.Length,255));	// 終端NULLを残す
				ip += 256;
				bytes = BitConverter.GetBytes(ci.lenThumb);		
				Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);			// Thumblength
				ip += 4;
				ip += 4;	// キャッシュファイル数
				// Mark plane 0 goes in the slot the loader skips as "if"; planes 1 and 2 go near
				// the end of the record.
				bytes = BitConverter.GetBytes(ci.slideMark[0]);	
				Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);			// .cmnではif->WORD 旧仕様
				ip += 2;	// if
				ip += 2;	// 使用可能フラグ
				ip += 2;	// 使用変更フラグ
				// Width, height and depth are stored in slots named for effect and frame counts.
				bytes = BitConverter.GetBytes(ci.orgWidth);		
				Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);			// .cmnではエフェクト数 -> 一時的に orgWidthに充当
				ip += 2;	// 使用エフェクト数
				bytes = BitConverter.GetBytes(ci.orgHeight);		
				Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);			// .cmnではフェードフレーム数 -> orgHeightに充当
				ip += 2;	// フェードフレーム数
				bytes = BitConverter.GetBytes(ci.orgBpp);		
				Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);			// .cmnでは待ちフレーム数 -> orgBppに充当
				ip += 2;	// 待ちフレーム数
				// Always copies MAX_THUMBLEN bytes, so bufThumb must be at least that long
				// whatever lenThumb says.
				Buffer.BlockCopy(ci.bufThumb,0,buf,ip,(int)CiConst.MAX_THUMBLEN);	
				ip += (int)CiConst.MAX_THUMBLEN;
				bytes = Encoding.GetEncoding(932).GetBytes(ci.Comment);
				// The comment is encoded as Shift_JIS and cut to MAX_COMMENTLEN-1 bytes so a
				// trailing zero stays.
				Buffer.BlockCopy(bytes,0,buf,ip,Math.Min(bytes.Length,(int)CiConst.MAX_COMMENTLEN-1));	// コメント(終端NULLを残す)
				ip += (int)CiConst.MAX_COMMENTLEN;
				bytes = BitConverter.GetBytes(ci.seqno);	
				Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);			// .cmnではSOH=NULL? -> seqnoに充当
				ip += 2;	// SOH=NULL?
				bytes = BitConverter.GetBytes(ci.slideMark[1]);		
				Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);			// .cmnでは反転フラグ -> slideMark[1]に充当
				ip += 2;
				bytes = BitConverter.GetBytes(ci.slideMark[2]);		
				Buffer.BlockCopy(bytes,0,buf,ip,bytes.Length);			// .cmnでは上下左右フラグ -> slideMark[2]に充当
				ip += 2;
				// The fixed fields total 778 bytes, so a record fills exactly 8192 bytes only when
				// MAX_THUMBLEN plus MAX_COMMENTLEN is 7414, the record size bufsiz and LoadCmnEz
				// assume.
				ip += 494;	// 内部未使用
			}

			// dataをファイルに出力し、メモリを解放する
			FileStream fs = new FileStream(cmnfile, FileMode.Create, FileAccess.Write);
			BinaryWriter bw = new BinaryWriter(fs);
			bw.Write(buf,0,bufsiz);
			bw.Close();
			fs.Close();
			// Returns 0. Exceptions from creating or writing the file propagate to the caller.
			m_bedit = false;
			return (0);
		}
		#endregion
	}

}
