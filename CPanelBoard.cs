/*
 * Displays a CiList catalog as pages of CPanel thumbnails laid out in a fixed grid, with m_XY
 * items per page, and keeps a left selection, an optional right selection (both global list
 * indices) and a current mark plane (0 to 2). A global index k is on page k/m_XY+1, and its row
 * and column on that page come from the remainder. Clicks, the wheel, keys and drag starts are
 * turned into paging, selection moves and mark changes. Viewing, editing, deleting, inserting and
 * pasting are left to subscribers of the public events. AttachCItemList must run before most
 * members, since they dereference m_cilist, and events are raised without a null check, so each
 * one needs a subscriber before anything raises it.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

namespace Zalmevio
{
	/// <summary>
	/// CPanelBoard の概要の説明です。
	/// </summary>
	public class CPanelBoard : System.Windows.Forms.UserControl
	{
		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		//CPanel
		public CPanel[,] apanels;
		//カタログリスト
		private CiList m_cilist = null;

		//マンパー、Ｘ方向
		private int m_X = 0;
		//マンパー、Ｙ方向
		private int m_Y = 0;
		//マンパーの合計
		private int m_XY = 0;
		//総ページ数
		private int m_maxPage;
		//現在のページ
		private int m_curPage = 1;
		//	現在選択中(左クリックによる)のパネルのインデックス
		private int m_selindexLeft = -1;
		//	現在選択中(右クリックによる)のパネルのインデックス
		private int m_selindexRight = -1;
		//現在のマーク面
		private int m_markPlane = 0;
		//マンパーの横サイズ
		private const int CPanelWidth = 122;
		//マンパーの縦サイズ
		private const int CPanelHeight = 136;

		//ドラッグオーナーか
		private bool m_ddowner = false;

		/// <summary>
		/// Returns a cursor handle for an index; the constructors call it for indices 0 to 3 and
		/// wrap each handle in a Cursor for the drag feedback.
		/// </summary>
		[DllImport("CiLib32.dll")]
		private static extern IntPtr CiLib_GetHCursor(int cuno);

		//仮想的な制御カーソル代替品
		private Cursor[] m_ddcursor = new Cursor[4];

		#region "追加イベント"

		#region "CPanelBoardPageChanged"
		/// <summary>
		/// ページ変更後のイベント宣言
		/// </summary>
		/// <param name="sender"></param>
		public delegate void CPanelBoardPageChangedEventHandler(object sender);
		/// <summary>
		/// Each private backing event is raised directly by this class, and the matching public
		/// event only exposes add and remove.
		/// </summary>
		private event CPanelBoardPageChangedEventHandler CPanelBoardPageChangedEvent;
		public event CPanelBoardPageChangedEventHandler CPanelBoardPageChanged
		{
			add { CPanelBoardPageChangedEvent += value; }
			remove { CPanelBoardPageChangedEvent -= value; }
		}
		#endregion

		#region "CPanelBoardLeftSelectChanged"

		/// <summary>
		/// 左側選択の変更イベント
		/// </summary>
		/// <param name="sender"></param>
		public delegate void CPanelBoardLeftSelectChangedEventHandler(object sender,int index);
		private event CPanelBoardLeftSelectChangedEventHandler CPanelBoardLeftSelectChangedEvent;
		public event CPanelBoardLeftSelectChangedEventHandler CPanelBoardLeftSelectChanged
		{
			add { CPanelBoardLeftSelectChangedEvent += value; }
			remove { CPanelBoardLeftSelectChangedEvent -= value; }
		}
		#endregion	

		#region "CPanelBoardCItemDelete"

		/// <summary>
		/// Delete 操作要求
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="deltype">0:現在選択されているのみ　1:マークされているのみ</param>
		/// <param name="indexL">現在選択されている場合のみ</param>
		public delegate void CPanelBoardCItemDeleteEventHandler(object sender,int deltype,int indexL);
		/// <summary>
		/// deltype is raised as 0 (Delete), 16 (Ctrl+Delete), 1 (Shift+Delete) and 17
		/// (Ctrl+Shift+Delete); indexL is -1 for the two marked-item cases.
		/// </summary>
		private event CPanelBoardCItemDeleteEventHandler CPanelBoardCItemDeleteEvent;
		public event CPanelBoardCItemDeleteEventHandler CPanelBoardCItemDelete
		{
			add { CPanelBoardCItemDeleteEvent += value; }
			remove { CPanelBoardCItemDeleteEvent -= value; }
		}
		#endregion

		#region "CPanelBoardCItemAdd"
		/// <summary>
		/// Insert 操作要求
		/// </summary>
		/// <param name="sender"></param>
		public delegate void CPanelBoardCItemAddEventHandler(object sender);
		private event CPanelBoardCItemAddEventHandler CPanelBoardCItemAddEvent;
		public event CPanelBoardCItemAddEventHandler CPanelBoardCItemAdd
		{
			add { CPanelBoardCItemAddEvent += value; }
			remove { CPanelBoardCItemAddEvent -= value; }
		}
		#endregion

		#region "CPanelBoardCItemView"
		/// <summary>
		/// View マーク操作が必要な場合あり
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="index"></param>
		/// <param name="imode"></param>
		public delegate void CPanelBoardCItemViewEventHandler(object sender,int index,int imode);
		/// <summary>
		/// imode is 0 for a plain view and 1 for Shift+Enter or a Shift double-click.
		/// </summary>
		private event CPanelBoardCItemViewEventHandler CPanelBoardCItemViewEvent;
		public event CPanelBoardCItemViewEventHandler CPanelBoardCItemView
		{
			add { CPanelBoardCItemViewEvent += value; }
			remove { CPanelBoardCItemViewEvent -= value; }
		}
		#endregion
	
		#region "CPanelBoardCItemEdit"
		/// <summary>
		/// CItemの名称変更、スライドノートの編集
		/// </summary>
		/// <param name="sender"></param>
		public delegate void CPanelBoardCItemEditEventHandler(object sender,int index);
		private event CPanelBoardCItemEditEventHandler CPanelBoardCItemEditEvent;
		public event CPanelBoardCItemEditEventHandler CPanelBoardCItemEdit
		{
			add { CPanelBoardCItemEditEvent += value; }
			remove { CPanelBoardCItemEditEvent -= value; }
		}
		#endregion

		#region "CPanelBoardCItemContext"
		/// <summary>
		/// アプリケーション起動キー押下による、コンテクストメニューの起動
		/// </summary>
		/// <param name="sender"></param>
		public delegate void CPanelBoardCItemContextEventHandler(object sender, int index, Point pt);
		private event CPanelBoardCItemContextEventHandler CPanelBoardCItemContextEvent;
		public event CPanelBoardCItemContextEventHandler CPanelBoardCItemContext
		{
			add { CPanelBoardCItemContextEvent += value; }
			remove { CPanelBoardCItemContextEvent -= value; }
		}
		#endregion

		#region "CPanelBoardCItemChanged"
		/// <summary>
		/// マークが変更された時
		/// </summary>
		/// <param name="sender"></param>
		public delegate void CPanelBoardCItemChangedEventHandler(object sender);
		/// <summary>
		/// Raised by MarkPanel only when the list was not already flagged as changed before the
		/// mark operation.
		/// </summary>
		private event CPanelBoardCItemChangedEventHandler CPanelBoardCItemChangedEvent;
		public event CPanelBoardCItemChangedEventHandler CPanelBoardCItemChenged
		{
			add { CPanelBoardCItemChangedEvent += value; }
			remove { CPanelBoardCItemChangedEvent -= value; }
		}
		#endregion

		#region "CPanelBoardCItemPaste"
		/// <summary>
		/// クリップボードからの復元動作が要求された
		/// </summary>
		/// <param name="sender"></param>
		public delegate void CPanelBoardCItemPasteEventHandler(object sender);
		private event CPanelBoardCItemPasteEventHandler CPanelBoardCItemPasteEvent;
		public event CPanelBoardCItemPasteEventHandler CPanelBoardCItemPaste
		{
			add { CPanelBoardCItemPasteEvent += value; }
			remove { CPanelBoardCItemPasteEvent -= value; }
		}
		#endregion

		#endregion

		public CPanelBoard(int y,int x)
		{
			// Builds y rows by x columns of panels; both selections keep their field default of
			// -1, and m_cilist stays null until AttachCItemList.
			InitializeComponent();

			//マンパーを作成
			apanels = new CPanel[y,x];
			for( int i=0; i<y; i++ )
			{
				for( int j=0; j<x; j++ )
				{
					apanels[i,j] = new CPanel(i,j);
					apanels[i,j].Parent = this;
					// Each cell has a 4-pixel margin. Example: column 2, row 1 is placed at
					// (4+244, 4+136) = (248, 140).
					apanels[i,j].Location = new Point( 4+j*CPanelWidth, 4+i*CPanelHeight );
					// Selection, double-click and drag start from every panel are routed to this
					// board's handlers, which use the panel's Index to know which item was hit.
					apanels[i,j].CPanelSelected += new CPanel.CPanelSelectedEventHandler(CPanelBoard_CPanelSelected);
					apanels[i,j].CPanelDoubleClick += new CPanel.CPanelDoubleClickEventHandler(CPanelBoard_CPanelDoubleClick);
					apanels[i,j].CPanelDragStart +=new CPanel.CPanelDragStartEventHandler(CPanelBoard_CPanelDragStart);
				}
			}

			//自律リサイズ
			this.Width = 8 + CPanelWidth*x;
			// The control sizes itself around the grid plus both margins, e.g. x=3, y=2 gives 374
			// by 280, the same as CalcPanelSize(3,2).
			this.Height = 8 + CPanelHeight*y;

			//ユーザーコントロールの内部サイズを保存
			m_X = x;
			m_Y = y;
			m_XY = x*y;

			m_ddowner = false;

			//仮想カーソルの取得と配列化
			for( int i=0; i<4; i++ )
			{
				// Used by OnGiveFeedback: 0 for a single-item copy, 1 for a single-item move, 2
				// for a range copy, 3 for a range move.
				m_ddcursor[i] = new Cursor(CiLib_GetHCursor(i));
			}
		}
		public CPanelBoard(int y,int x,int selLeft,int selRight)
		{
			InitializeComponent();

			//マンパーを作成
			apanels = new CPanel[y,x];
			for( int i=0; i<y; i++ )
			{
				for( int j=0; j<x; j++ )
				{
					apanels[i,j] = new CPanel(i,j);
					apanels[i,j].Parent = this;
					apanels[i,j].Location = new Point( 4+j*CPanelWidth, 4+i*CPanelHeight );
					apanels[i,j].CPanelSelected += new CPanel.CPanelSelectedEventHandler(CPanelBoard_CPanelSelected);
					apanels[i,j].CPanelDoubleClick += new CPanel.CPanelDoubleClickEventHandler(CPanelBoard_CPanelDoubleClick);
					apanels[i,j].CPanelDragStart +=new CPanel.CPanelDragStartEventHandler(CPanelBoard_CPanelDragStart);
				}
			}

			//自律リサイズ
			this.Width = 8 + CPanelWidth*x;
			this.Height = 8 + CPanelHeight*y;

			//ユーザーコントロールの内部サイズを保存
			m_X = x;
			m_Y = y;
			m_XY = x*y;

			// Same as the other constructor, except that the initial selections are set here
			// without any range check against a list.
			m_selindexLeft = selLeft;
			m_selindexRight = selRight;

			m_ddowner = false;

			//仮想カーソルの取得と配列化
			for( int i=0; i<4; i++ )
			{
				m_ddcursor[i] = new Cursor(CiLib_GetHCursor(i));
			}
		}

		/// <summary> 
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region コンポーネント デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			// 
			// CPanelBoard
			// 
			this.BackColor = SystemColors.Control;
			this.Name = "CPanelBoard";
			this.Size = new System.Drawing.Size(384,252);
		}
		#endregion

		#region "Public プロパティ"
		/// <summary>
		/// 横に並ぶマンパーの数
		/// </summary>
		public int Columns{get{return m_X;}}
		/// <summary>
		/// 縦に並ぶマンパーの数
		/// </summary>
		public int Rows{get{return m_Y;}}
		/// <summary>
		/// 最大ページ
		/// </summary>
		public int MaxPage{get{return m_maxPage;}}
		/// <summary>
		/// 現在表示されるページ
		/// </summary>
		public int CurPage{get{return m_curPage;}}
		/// <summary>
		/// 左クリックで選択されたインデックス
		/// </summary>
		public int SelectedLeftIndex{get{return m_selindexLeft;}}
		/// <summary>
		/// 右クリックで選択されたインデックス
		/// </summary>
		public int SelectedRightIndex{get{return m_selindexRight;}}
		/// <summary>
		/// マーク面
		/// </summary>
		public int MarkPlane
		{
			get{return m_markPlane;}
			set
			{
				// Values outside 0 to 2 are ignored. A valid value reloads the current page so
				// that each panel shows that plane's marks; this needs an attached list.
				if(value<0||value>2)return;
				m_markPlane = value;
				ToPage(m_curPage);
			}
		}
		/// <summary>
		/// ドラッグオーナーかどうかをお返しする
		/// </summary>
		public bool isDragOwner{get{return m_ddowner;}}
		#endregion

		#region "Public メソッド"

		/// <summary>
		/// マンパー横数Xと縦数Yを計算
		/// </summary>
		/// <param name="size"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		public static void CalcPanelUnits(Size size,out int x,out int y)
		{
			// Inverse of CalcPanelSize; integer division drops partial cells. Example: the
			// designer size 384 by 252 gives x = 376/122 = 3 and y = 244/136 = 1.
			x = (size.Width-8) / CPanelWidth;
			y = (size.Height-8) / CPanelHeight;
		}
		/// <summary>
		/// 指定のマンパー数から、横と縦のサイズを返す
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public static Size CalcPanelSize(int x,int y)
		{
			// Example: CalcPanelSize(3,1) is 374 by 144, and feeding that back into CalcPanelUnits
			// gives 3 and 1.
			return new Size(CPanelWidth*x+8,CPanelHeight*y+8);
		}
		/// <summary>
		/// ページ側のマンパー消去
		/// </summary>
		private void _panelBoardClear()
		{
			for(int i=0;i<m_Y;i++)
			{
				for(int j=0;j<m_X;j++)
				{
					apanels[i,j].Selected = 0;
					apanels[i,j].ThumbImage = null;
					apanels[i,j].Marked = 0;
					apanels[i,j].Title = "";
					// Index -1 marks a panel as holding no item; SelectPanelAbsolute and the
					// bottom-right search depend on it.
					apanels[i,j].Index = -1;
					apanels[i,j].CiType = CiTypes.FF_UNKNOWN;
				}
			}
			// After each clear, subscribers see the left selection as -1; _panelBoardLoad raises
			// it again if the selected item is on the loaded page.
			this.CPanelBoardLeftSelectChangedEvent(this,-1);
		}
		private void _panelBoardLoad(int ipage)
		{
			// First global index of the page, e.g. page 2 with 6 panels starts at k=6. Panels are
			// filled row by row.
			int k = (ipage-1)*m_XY;
			for(int i=0;i<m_Y;i++)
			{
				for(int j=0;j<m_X;j++)
				{
					// break leaves only the inner loop, but k stays at or past Count, so every
					// later row also breaks immediately. Panels past the end keep the cleared
					// state, so callers clear first.
					if(k>=m_cilist.Count)
						break;
					apanels[i,j].Index = k;
					apanels[i,j].Title = m_cilist.Item(k).Title;
					apanels[i,j].Marked = m_cilist.Item(k).slideMark[m_markPlane];
					apanels[i,j].ThumbImage = m_cilist.Item(k).imgThumb;
					apanels[i,j].CiType = m_cilist.Item(k).ciType;
					// When left and right hold the same index, the left state wins.
					if(k==m_selindexLeft)
					{
						//左クリック選択
						apanels[i,j].Selected = 1;
						CPanelBoardLeftSelectChangedEvent(this,m_selindexLeft);
					}
					else if(k==m_selindexRight)
					{
						//右クリック選択
						apanels[i,j].Selected = 2;
					}
					k++;
				}
			}
		}
		private void _panelLoad(int i,int j)
		{
			// Loads one panel from its row and column on the current page; if that index is past
			// the end of the list, the panel is left as it is.
			int k = (m_curPage-1)*m_XY+(m_X*i)+j;
			if(k>=m_cilist.Count)
				return;
			apanels[i,j].Index = k;
			apanels[i,j].Title = m_cilist.Item(k).Title;
			apanels[i,j].Marked = m_cilist.Item(k).slideMark[m_markPlane];
			apanels[i,j].ThumbImage = m_cilist.Item(k).imgThumb;
			apanels[i,j].CiType = m_cilist.Item(k).ciType;
			if(k==m_selindexLeft)
			{
				//左クリック選択
				apanels[i,j].Selected = 1;
				CPanelBoardLeftSelectChangedEvent(this,m_selindexLeft);
			}
			else if(k==m_selindexRight)
			{
				//右クリック選択
				apanels[i,j].Selected = 2;
			}
			// Update forces an immediate repaint of this single panel instead of waiting for the
			// next paint cycle.
			apanels[i,j].Invalidate();
			apanels[i,j].Update();
		}
		/// <summary>
		/// 最大ページ数を求める
		/// </summary>
		/// <returns></returns>
		private int _calcMaxPage()
		{
			// The integer division already rounds up, and Math.Max makes an empty list count as
			// one page. Example: 13 items with 6 per page gives 18/6 = 3; 0 items gives 5/6 = 0,
			// so 1.
			return (int)Math.Max(1d,Math.Ceiling((double)((m_cilist.Count + m_XY - 1)/m_XY)));
		}
		/// <summary>
		/// 指定したインデックスは何ページ目にあるか
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		private int _calcAtPage(int index)
		{
			// Example: with 6 per page, index 5 is on page 1 and index 6 is on page 2.
			return (index/m_XY)+1;
		}
		/// <summary>
		/// 指定したインデックスが、マンパーのどこに表示されるか
		/// </summary>
		/// <param name="k"></param>
		/// <returns></returns>
		private Point _calcIJ(int k)
		{
			// X is the column and Y is the row, so callers pass pt.Y as i and pt.X as j. Example:
			// m_X=3, m_XY=6, k=10 gives 10%6 = 4, column 1, row 1.
			int ti = (k%m_XY)%m_X;
			int tj = (k%m_XY)/m_X;
			return new Point(ti,tj);
		}
		/// <summary>
		/// カレントページのトップエンドインデックスを返します
		/// </summary>
		/// <param name="ktop"></param>
		/// <param name="kend"></param>
		public void GetIndexCurPageTopEnd(out int ktop,out int kend)
		{
			// kend is the last slot of the page, not the last item, so on a partly filled last
			// page it can exceed Count-1.
			ktop = (m_curPage-1)*m_XY;
			kend = ktop+m_XY-1;
		}
		/// <summary>
		/// インデックスがカレントページ内にあるかどうか。
		/// </summary>
		/// <param name="k"></param>
		/// <returns></returns>
		public bool isVisibleIndex(int k)
		{
			// Tests only the page range, not Count. A selection of -1 is never visible, because on
			// page 1 ti is 0.
			int ti = (m_curPage-1)*m_XY;
			if(k>=ti && k<(ti+m_XY))
				return true;
			return false;
		}
		/// <summary>
		/// マークされたカタログ項目の存在有無
		/// </summary>
		/// <returns></returns>
		public bool isExistMarkedItem()
		{
			return m_cilist.isExistMarkedItem(m_markPlane);
		}
		public void APanelReload(int k)
		{
			// Refreshes a single panel in place when the item is on screen; items on other pages
			// need no repaint.
			if(isVisibleIndex(k))
			{
				Point pt = _calcIJ(k);
				_panelLoad(pt.Y,pt.X);
			}
		}
		/// <summary>
		/// CiListのオブジェクトをアタッチする
		/// </summary>
		/// <param name="cilist"></param>
		/// <param name="selLeft"></param>
		/// <param name="selRight"></param>
		public void AttachCItemList(CiList cilist,int selLeft,int selRight)
		{
			//旧CiListのクリア
			if(m_cilist!=null)
			{
				// Clear is called on the previously attached list object itself before the
				// reference is dropped.
				m_cilist.Clear();
				m_cilist = null;
			}
			//CiListのアタッチ
			m_cilist = cilist;
			// The selections are taken as given; they are not clamped against the new list.
			m_selindexLeft = selLeft;
			m_selindexRight = selRight;
			//総ページ数の再計算
			m_curPage = 1;
			// Always restarts on page 1; ToPage is not used here because the page count has to be
			// set first.
			m_maxPage = _calcMaxPage();
			//マンパーをクリアして、先頭ページをロード
			_panelBoardClear();
			_panelBoardLoad(1);
			this.Invalidate(true);
			//ページ変更を通知
			CPanelBoardPageChangedEvent(this);
		}
		/// <summary>
		/// 選択されているインデックスを削除して
		/// ページを再表示します。
		/// </summary>
		public void SelectedCItemRemove()
		{
			// Removes the left-selected item only when it is on the current page, then clamps the
			// page and selection to the shorter list.
			if(!this.isVisibleIndex(this.m_selindexLeft))
				return;
			m_cilist.RemoveAt(this.m_selindexLeft);
			m_maxPage = _calcMaxPage();
			if(m_curPage>m_maxPage)
				m_curPage = m_maxPage;
			// Example: 7 items, 6 per page, removing index 6 leaves 6 items, so the page count
			// drops to 1, the current page drops to 1 and the left selection drops to 5. An
			// emptied list makes it -1.
			if(m_selindexLeft>=m_cilist.Count)
				m_selindexLeft = m_cilist.Count-1;

			ToPage(m_curPage);
		}
		/// <summary>
		/// 選択されているインデックスを削除して
		/// ページを再表示します 版２
		/// </summary>
		public void SelectedCItemRemove2()
		{
			int selleft;

			// Kept before the removal so that SetSelectedIndex can clamp the old position against
			// the new Count.
			selleft = m_selindexLeft;

			// Three cases. With no right selection, one item is removed. When left is less than
			// right, left through right is removed from the top down, e.g. 5, 4, 3, 2. Otherwise
			// the range wraps past the end: with 10 items, left 8 and right 1, it removes 9 and 8
			// and then 1 and 0. Going downward keeps the lower indices still to be removed valid.
			if(m_selindexRight<0)
			{
				//1枚のスライドを削除
				m_cilist.RemoveAt(this.m_selindexLeft);
			}
			else if(this.m_selindexLeft<this.m_selindexRight)
			{
				//範囲削除
				for(int i=this.m_selindexRight;i>=this.m_selindexLeft;i--)
					m_cilist.RemoveAt(i);
			}
			else
			{
				// 末尾側を削除、
				for(int i=this.m_cilist.Count-1;i>=this.m_selindexLeft;i--)
					m_cilist.RemoveAt(i);
				// 先頭側を削除
				for(int i=this.m_selindexRight;i>=0;i--)
					m_cilist.RemoveAt(i);
			}
			//最大ページの再計算
			CalcMaxPage();
			//選択インデックスを調整して、ページ再ロード
			SetSelectedIndex(selleft,-1);
			// ToPage clamps the current page to the recalculated maximum before it reloads.
			ToPage(m_curPage);
		}
		/// <summary>
		/// 左右選択のインデックスを設定する
		/// </summary>
		/// <param name="selleft"></param>
		/// <param name="selright"></param>
		public void SetSelectedIndex(int selleft,int selright)
		{
			// Left is clamped to 0 through Count-1 (an empty list gives -1); right is only capped
			// from above. Example: with 4 items, (7,-1) becomes left 3 and right -1.
			if(selleft<0)selleft = 0;
			if(selleft > m_cilist.Count-1)
				selleft = m_cilist.Count-1;
			if(selright>m_cilist.Count-1)
				selright = m_cilist.Count-1;
			// A right selection equal to the left one is dropped, so no panel ever needs both
			// states.
			if(selleft==selright)
				selright = -1;
			m_selindexLeft = selleft;
			m_selindexRight = selright;
		}
		/// <summary>
		/// 指定ページに移行
		/// </summary>
		/// <param name="ipage"></param>
		public void ToPage(int ipage)
		{
			// Out-of-range pages are clamped rather than rejected. The page is always cleared and
			// reloaded, even when it does not change, so this is also the general refresh.
			if(ipage<1)
				ipage = 1;
			else if(ipage>m_maxPage)
				ipage = m_maxPage;
			m_curPage = ipage;
			//マンパーをクリアして、指定ページをロード
			_panelBoardClear();
			_panelBoardLoad(m_curPage);
			this.Invalidate(true);
			//ページ変更を通知
			CPanelBoardPageChangedEvent(this);
		}
		/// <summary>
		/// 次ページに進む
		/// </summary>
		public void NextPage()
		{
			// At the last page nothing happens and no PageChanged event is raised; PrevPage does
			// the same at page 1.
			if(m_curPage<m_maxPage)
			{
				m_curPage++;
				_panelBoardClear();
				_panelBoardLoad(m_curPage);
				this.Invalidate(true);
				CPanelBoardPageChangedEvent(this);
			}
		}
		/// <summary>
		/// 前ページに戻る
		/// </summary>
		public void PrevPage()
		{
			if(m_curPage>1)
			{
				m_curPage--;
				_panelBoardClear();
				_panelBoardLoad(m_curPage);
				this.Invalidate(true);
				CPanelBoardPageChangedEvent(this);
			}
		}
		/// <summary>
		/// マンパーを絶対的に選択する
		/// </summary>
		/// <param name="i"></param>
		/// <param name="j"></param>
		public void SelectPanelAbsolute(int i,int j)
		{
			// i is the row and j is the column on the current page; coordinates outside the grid
			// are ignored.
			if(i<0||i>=m_Y||j<0||j>=m_X)
				return;
			bool f;
			if(apanels[i,j].Index>=0)
			{
				//選択移動
				this.m_selindexLeft = (m_curPage-1)*m_XY+(m_X*i)+j;
				f = false;
				// Only the first panel in the left-selected state is cleared; the flag breaks out
				// of both loops once it is found.
				for(int k=0;k<m_Y;k++)
				{
					for(int l=0;l<m_X;l++)
					{
						if(apanels[k,l].Selected==1)
						{
							apanels[k,l].Selected = 0;
							apanels[k,l].Invalidate();
							f = true;
							break;
						}
					}
					if(f)
						break;
				}
				apanels[i,j].Selected = 1;
				apanels[i,j].Invalidate();

				//カタログアイテムの選択変更通知
				CPanelBoardLeftSelectChangedEvent(this,m_selindexLeft);
			}
			else
			{
				//末尾のマンパー押下の場合、選択可能マンパーの最後に選択移動する
				//マンパーの最初では、なにも処理しない
				if(i==(m_Y-1)&&j==(m_X-1))
				{
					// Reached from an empty bottom-right cell, e.g. End on a partly filled last
					// page. The scan runs backward, and n starts at the bottom-right index and
					// drops by one for each empty panel passed. Since filled panels come first, n
					// ends on the last item. Example: page 2, 6 per page, 10 items: n goes 11,
					// then 10, then 9 at row 1, column 0.
					int k2=-1,i2=-1;
					int n = (m_curPage-1)*m_XY+(m_X*i)+j;  //右下角のインデックス
					f = false;
					// k2 holds the column and i2 the row of the first filled panel met from the
					// end. The scan stops once the old left-selected panel has been cleared.
					for(int k=m_Y-1;k>=0;k--)
					{
						for(int l=m_X-1;l>=0;l--)
						{
							if(apanels[k,l].Index>=0)
							{
								if(k2<0&&i2<0)
								{
									//選択可能マンパーの先頭を記憶
									k2 = l;
									i2 = k;
								}
								if(apanels[k,l].Selected==1)
								{
									apanels[k,l].Selected = 0;
									apanels[k,l].Invalidate();
									f = true;
									break;
								}
							}
							else
							{
								//末尾の注目インデックスを加減算する
								n--;
							}
						}
						if(f)
							break;
					}
					m_selindexLeft = n;
					apanels[i2,k2].Selected = 1;
					apanels[i2,k2].Invalidate();

					//カタログアイテムの選択変更通知
					CPanelBoardLeftSelectChangedEvent(this,m_selindexLeft);
				}
			}
		}
		/// <summary>
		/// マンパー選択を相対的に移動する
		/// </summary>
		/// <param name="delty"></param>
		/// <param name="deltx"></param>
		public void SelectPanelRelative(int delty,int deltx)
		{
			// Only unit steps are accepted. A step becomes a change of the global index, deltx +
			// delty*m_X, so with m_X=3 Down is +3 and Left is -1. Moves that would leave the list
			// are ignored.
			if(delty<-1||delty>1||deltx<-1||deltx>1)
				return;
			//カタログ項目が表示されているか?
			if(!this.isVisibleIndex(this.m_selindexLeft))
				return;

			//横方向１以上移動なし。
			int ti = 0;

			//横方向の値
            ti = deltx + (delty*m_X);
			
			//移動の前後でどうか
			if(m_selindexLeft+ti < 0 ||
				m_selindexLeft+ti >=m_cilist.Count)
				return;

			//求めたTiスライド分移動する
			m_selindexLeft += ti;

			//新たな注目インデックスが現在のページを超える場合の処理
			int ktop,kend;
			GetIndexCurPageTopEnd(out ktop,out kend);
			// Example: m_X=3, 6 per page, left 4 and Down gives 7, which is past kend 5, so the
			// next page is loaded. _panelBoardLoad marks 7 as selected there because it matches
			// m_selindexLeft.
			if(m_selindexLeft<ktop)
			{
				PrevPage();
				return;
			}
			else if(m_selindexLeft>kend)
			{
				NextPage();
				return;
			}

			//新たな選択マンパーインデックスを求め選択処理
			Point pti = _calcIJ(m_selindexLeft);
			// The new index is on the current page, so only the highlight moves.
			SelectPanelAbsolute(pti.Y,pti.X);
		}
		/// <summary>
		/// マーク操作、マークフラグがtrueならサムネイルイメージをグレー化する
		/// </summary>
		public void MarkPanel()
		{
			// Works only on an on-screen left selection. Changed is read before the mark, so the
			// Changed event fires once, on the change from unchanged to changed.
			if(!this.isVisibleIndex(this.m_selindexLeft))
				return;

			//ファイル単位のマーク情報が変更する以前なのでそれを記録
			bool flagChanged = m_cilist.Changed;

			//マーク操作
			m_cilist.FlipMark(m_markPlane,m_selindexLeft);

			APanelReload(m_selindexLeft);

			//以前ファイル単位のマークが変更していない場合のみ
			//ファイル単位のマークの変更が行われた通知
			//変更によってファイル名には、"*"が付与/削除されます
			if(!flagChanged)
				CPanelBoardCItemChangedEvent(this);
		}
		/// <summary>
		/// マーク操作、指定したマークフラグを付与する
		/// </summary>
		/// <param name="flag"></param>
		public void MarkPanel(short flag)
		{
			// Same flow as MarkPanel(), but it sets the given flag instead of flipping the current
			// one.
			if(!this.isVisibleIndex(this.m_selindexLeft))
				return;

			//ファイル単位のマーク情報が変更する以前なのでそれを記録
			bool flagChanged = m_cilist.Changed;

			//マーク操作
			m_cilist.SetMark(m_markPlane,m_selindexLeft,flag);

			APanelReload(m_selindexLeft);

			//以前ファイル単位のマークが変更していない場合のみ
			//ファイル単位のマークの変更が行われた通知
			//変更によってファイル名には、"*"が付与/削除されます
			if(!flagChanged)
				CPanelBoardCItemChangedEvent(this);
		}
		/// <summary>
		/// 全スライドに対してマーク操作
		/// </summary>
		/// <param name="flag"></param>
		public void MarkAll(short flag)
		{
			// Every visible panel may change, so the whole page is reloaded. No Changed event is
			// raised here.
			m_cilist.SetMarkAll(m_markPlane,flag);
			this.ToPage(m_curPage);
		}
		//CiList がデリゲートで操作を通知される以外に
		//CPanelBoard から指示される削除。
		//マークされたカタログ項目を削除する
		//マークされた項目がないと呼び出されない事
		public void MarkedCItemRemove()
		{
			// Walks from the end so that removals do not shift indices still to be checked.
			// Example: 5 items with 4 and 2 marked and left at 4: removing 4 moves left to 3, and
			// removing 2 moves it to 2.
			for(int i=m_cilist.Count-1;i>=0;i--)
			{
				if(m_cilist.Item(i).slideMark[m_markPlane]>0)
				{
					this.m_cilist.RemoveAt(i);
					// The right selection is dropped rather than clamped; the left selection is
					// clamped to the new last item.
					if(m_selindexRight>=m_cilist.Count)
						m_selindexRight = -1;
					if(m_selindexLeft>=m_cilist.Count)
						m_selindexLeft = m_cilist.Count-1;
				}
			}
			this.m_maxPage = _calcMaxPage();
			this.ToPage(this.m_curPage);
		}
		public void MarkedCItemRemove(ref ArrayList al)
		{
			for(int i=m_cilist.Count-1;i>=0;i--)
			{
				// Indices listed in al are kept even when marked. Contains compares boxed values
				// with Equals, so al must hold int values to match i.
				if(al.Contains(i)==false && m_cilist.Item(i).slideMark[m_markPlane]>0)
				{
					this.m_cilist.RemoveAt(i);
					if(m_selindexRight>=m_cilist.Count)
						m_selindexRight = -1;
					if(m_selindexLeft>=m_cilist.Count)
						m_selindexLeft = m_cilist.Count-1;
				}
			}
			this.m_maxPage = _calcMaxPage();
			this.ToPage(this.m_curPage);
		}
		/// <summary>
		/// 総ページ数を再計算
		/// </summary>
		public void CalcMaxPage()
		{
			m_maxPage = _calcMaxPage();
		}
		/// <summary>
		/// 画面座標からドロップ先のインデックスを計算する
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <returns></returns>
		public int CalcDropIndex(int x,int y)
		{
			// x and y are screen coordinates. Returns -1 inside the top or left margin, -2 beyond
			// the grid, -3 on a cell past the end of the list, otherwise the global index. Example
			// on page 1 with m_X=3: client point (130,150) gives column 1, row 1, index 4.
			Point ti = PointToClient(new Point(x,y));
			if(ti.X<4||ti.Y<4)
				 return -1;
			int tico = (ti.X-4)/CPanelWidth;
			int tilin = (ti.Y-4)/CPanelHeight;
			if(tico>=m_X || tilin>=Rows)
				return -2;
			int tt = (m_curPage-1)*m_XY+(m_X*tilin)+tico;
			if(tt>=m_cilist.Count)
				return -3;
			return tt;
		}
		/// <summary>
		/// 指定されたカタログ項目を表示する
		/// </summary>
		/// <param name="index"></param>
		public void CItemShow(int index)
		{
			//指定されたインデックスがあるページに移動
			int atpage = this._calcAtPage(index);
			// The page is changed only when needed, and then the panel is selected through the
			// same path as a click.
			if(atpage!=m_curPage)
				ToPage(atpage);

			//選択移動
			Point pti = _calcIJ(index);
			SelectPanelAbsolute(pti.Y,pti.X);
		}
		/// <summary>
		/// カタログにアイテムを追加する
		/// </summary>
		/// <param name="fname"></param>
		/// <returns></returns>
		public int CItemAdd(string fname)
		{
			// Returns -1 for an unrecognised file type, 0 if the name is already listed, and 1
			// when the item is added. Panels are not reloaded, so the caller refreshes the page to
			// show the new item.
			CiTypes cits = CiList.isCiType(fname);
			if(cits==CiTypes.FF_UNKNOWN)
				return -1;
			//ファイル名が存在するか
			if(m_cilist.isExist(fname))
				return 0;
			//新しいカタログ項目
			CiItem newitem = new CiItem(fname);

			//Thumb生成
			m_cilist.CreateThumb(newitem);
			//カタログ項目へ追加
			m_cilist.Add(newitem);
			//最大ページ数の再計算
			m_maxPage = _calcMaxPage();
			return 1;
		}

		//クリップボード操作
		public void ClipboardSet(CiItem[] cis, string typestr)
		{
			if(cis==null)return;
			// The array is written with BinaryFormatter into a MemoryStream stored under the
			// format name typestr. Drag uses "Zalmevio.CiItemDrag", while copy and paste use the
			// CiItem[] type name, so a drag does not enable paste.
			MemoryStream mem = new MemoryStream();
			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Serialize(mem,cis);
			DataObject data = new DataObject();
			data.SetData(typestr,mem);
			Clipboard.SetDataObject(data);
		}
		public bool ClipboardCheck(string typestr)
		{
			// Checks only that the format is present; the data is not read.
			IDataObject iData = Clipboard.GetDataObject();
			if(iData==null)return false;
			if(iData.GetDataPresent(typestr))
				return true;
			return false;
		}
		public CiItem[] ClipboardGet(string typestr)
		{
			IDataObject iData = Clipboard.GetDataObject();
			if(iData.GetDataPresent(typestr))
			{
				MemoryStream mem = (MemoryStream)iData.GetData(typestr);
				// The stream is rewound before deserializing, since its position is not guaranteed
				// to be at the start.
				mem.Position = 0;
				BinaryFormatter formatter = new BinaryFormatter();
				// The binder below restricts which types deserialization may create.
				formatter.Binder = new CiItemBinder();
				CiItem[] cis = (CiItem[])formatter.Deserialize(mem);
				// An empty array is returned as null, the same as a missing format, so callers
				// only test for null.
				if(cis.Length>0)
					return cis;
			}
			return null;
		}
		/// <summary>
		/// クリップボードから読み込む型をCiItem配列の構成型に限る
		/// </summary>
		private class CiItemBinder : SerializationBinder
		{
			/// <summary>
			/// Matches by full type name only and ignores the assembly name. Any type other than
			/// the four listed throws SerializationException, which ends the Deserialize call.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				foreach(Type type in new Type[]{typeof(CiItem[]),typeof(CiItem),typeof(CiTypes),typeof(Bitmap)})
					if(type.FullName==typeName)return type;
				throw new SerializationException(typeName);
			}
		}
		#endregion
	
		#region "カスタムイベントハンドラ"
		/// <summary>
		/// マンパーが選択された/右選択がされた
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CPanelBoard_CPanelSelected(object sender,MouseEventArgs e)
		{
			// j holds the selection state to apply: 1 for a left click, 2 for a right click.
			CPanel tpan = (CPanel)sender;
			int j = 0;	//即値:1か2かが入る
			//左クリック
			if(e.Button==MouseButtons.Left)
			{
				// A left click on the right-selected item drops the right selection, keeping the
				// two selections distinct.
				j = 1;	//左クリック選択
				this.m_selindexLeft = tpan.Index;
				if(this.m_selindexRight==this.m_selindexLeft)
					this.m_selindexRight = -1;
			}
			//右クリックで、マンパーは現在非選択なので、右クリック選択する
			else if(e.Button==MouseButtons.Right && tpan.Selected!=1)
			{
				j = 2;	//右クリック選択
				m_selindexRight = tpan.Index;
			}
			//右クリックで、マンパーは現在左クリック選択中
			else if(e.Button==MouseButtons.Right && tpan.Selected==1)
			{
				//左クリック選択中の場合は、コンテクストメニューを起動
				Point ti = _calcIJ(tpan.Index);
				// Converts the click to board coordinates from the panel's column and row, e.g.
				// column 1, row 0 with e at (10,20) gives (132,20).
				Point pt = new Point(ti.X*CPanelWidth+e.X,ti.Y*CPanelHeight+e.Y);
				CPanelBoardCItemContextEvent(this,tpan.Index,pt);
				return;
			}
			else
			{
				return;
			}

			// 
			// マンパー選択更新
			// 
			for(int i=0;i<m_Y;i++)
			{
				// break leaves only this inner loop, so every row is still scanned for the panel
				// currently in state j.
				for(int ti=0;ti<m_X;ti++)
				{
					if(apanels[i,ti].Selected==j)
					{
						//選択解除
						apanels[i,ti].Selected = 0;
						apanels[i,ti].Invalidate();
						break;
					}
				}
			}
			//選択処理
			tpan.Selected = j;
			tpan.Invalidate();

			// 
			//アプリケーションへ選択変更通知
			// 
			if(j==1)
				CPanelBoardLeftSelectChangedEvent(this,this.m_selindexLeft);
		}
		/// <summary>
		/// CPanelBoardのダブルクリックイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CPanelBoard_CPanelDoubleClick(object sender,System.EventArgs e)
		{
			// 
			//マンパーダブルクリックは内部要因
			//キーボードからは、	[Enter]
			//					   [V]
			//					   と同じ操作
			// 
			if(CsWin32.CsGetAsyncKeyState(System.Windows.Forms.Keys.Menu))
			{
				// Alt (Keys.Menu) edits, Shift views in mode 1, and otherwise the item is viewed
				// in mode 0, matching the E, Shift+Enter and Enter keys.
				CPanelBoardCItemEditEvent(this,this.m_selindexLeft);
			}
			else if(CsWin32.CsGetAsyncKeyState(System.Windows.Forms.Keys.ShiftKey))
			{
				CPanelBoardCItemViewEvent(this,this.m_selindexLeft,1);
			}
			else
			{
				CPanelBoardCItemViewEvent(this,this.m_selindexLeft,0);
			}
		}
		//ドラッグ操作
		private void CPanelBoard_CPanelDragStart(object sender)
		{
			//クリップボードへ登録->掴まれたスライドを記録
			CiItem[] cis = m_cilist.GetCiItems(m_selindexLeft,m_selindexRight);
			// The left to right range of items is placed on the clipboard under the drag format
			// before the drag begins.
			if(cis==null)return;
			this.ClipboardSet(cis,"Zalmevio.CiItemDrag");

			//Dragイベントへ引数設定
			ushort slideL = (ushort)m_selindexLeft;
			ushort slideR = (ushort)m_selindexRight;
			// Packs left into the high 16 bits and right into the low 16 bits. Example: left 3,
			// right 7 gives 0x00030007. A right of -1 becomes 0xFFFF in the low half.
			uint slideLR = (uint)slideL << 16;
			slideLR = slideLR + slideR;

			DataObject data = new DataObject();
			//選択されているスライドの情報を整える
			data.SetData(typeof(CiItem[]),slideLR);
			// DoDragDrop blocks until the drop ends, so isDragOwner is true only while this
			// board's own drag is in progress, which lets drop handling tell whether this board
			// started it.
			m_ddowner = true;

			//ドロップ受付側
			DragDropEffects retd = this.DoDragDrop(
				data, 
				DragDropEffects.Copy | DragDropEffects.Move);
			//ドロップ受付側の処理が終了

			m_ddowner = false;

			// After a Move drop, the user confirms before SelectedCItemRemove2 removes the dragged
			// range, including a wrapped range.
			if(retd==DragDropEffects.Move)
			{
				string message = "移動された項目を元のカタログから削除してよろしいですか？";
				string title = "カタログ項目の削除";
				DialogResult res = MessageBox.Show(this,message,title,MessageBoxButtons.YesNo,MessageBoxIcon.Question);
				if(res==DialogResult.Yes)
				{
					//カタログ項目を削除
					this.SelectedCItemRemove2();
				}
			}
		}
		/// <summary>
		/// 基本クラスのイベント、ドロップエフェクトに対応したドラッグカーソルにしている
		/// </summary>
		/// <param name="gfbevent"></param>
		protected override void OnGiveFeedback(System.Windows.Forms.GiveFeedbackEventArgs gfbevent)
		{
			//基本クラスの基本のイベント
			base.OnGiveFeedback(gfbevent);
			//カスタムのドラッグカーソルを使用するために
			//OSのドラッグカーソルを使用しないようにする
			gfbevent.UseDefaultCursors = false;

			//マウスが、ムーブされるエフェクトのときは
			if((gfbevent.Effect & DragDropEffects.Move)==DragDropEffects.Move)
			{
				// Move is tested before Copy, so an effect with both bits set shows the move
				// cursor. A right selection means a range, which selects cursor 3 or 2 instead of
				// 1 or 0.
				if(this.m_selindexRight>=0)
					Cursor.Current = m_ddcursor[3];
				else
					Cursor.Current = m_ddcursor[1];
				return;
			}
			//マウスが、コピーされるエフェクトのときは
			if((gfbevent.Effect & DragDropEffects.Copy)==DragDropEffects.Copy)
			{
				if(this.m_selindexRight>=0)
					Cursor.Current = m_ddcursor[2];
				else
					Cursor.Current = m_ddcursor[0];
				return;
			}
			Cursor.Current = Cursors.No;
		}
		/// <summary>
		/// クエリースルードラッグイベント
		/// </summary>
		/// <param name="qcdevent"></param>
		protected override void OnQueryContinueDrag(System.Windows.Forms.QueryContinueDragEventArgs qcdevent)
		{
			base.OnQueryContinueDrag(qcdevent);

			//右ボタン押下なら、ドラッグを強制終了
			if((qcdevent.KeyState & 0x2)!=0)
			{
				// Bit 0x2 of KeyState is the right mouse button, so pressing it during a drag
				// cancels the drag.
				qcdevent.Action = DragAction.Cancel;
			}
		}
		/// <summary>
		/// マウスホイール動作で、ページアップダウン
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel (e);
			if(m_cilist==null)
				return;
			if(m_cilist.Count==0)
				return;
			// Ctrl turns a wheel step into a jump to the last or first page.
			bool ctrl = CsWin32.CsGetAsyncKeyState(System.Windows.Forms.Keys.ControlKey);
			// A negative Delta (wheel turned toward the user) moves forward a page; a positive
			// Delta moves back.
			if(e.Delta<0)
			{
				if(ctrl)
					ToPage(m_maxPage);
				else
					NextPage();
			}
			else if(e.Delta>0)
			{
				if(ctrl)
					ToPage(1);
				else
					PrevPage();
			}
		}
		//キーバインド処理
		protected override bool ProcessCmdKey (ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
		{
			// Each handled key returns true, so it is consumed here and does not go on to base
			// processing.
			if(msg.Msg==0x0100)	//WM_KEYDOWN=0x0100
			{
				// 
				// カタログへの項目登録
				// インサータ有効化
				// 
				if(keyData==(Keys.Insert))
				{
					// Insert and Ctrl+V are handled before the empty-list check, so they work on
					// an empty or unattached catalog.
					CPanelBoardCItemAddEvent(this);
					return true;
				}
				// 
				// 貼り付け操作
				// コントロール＋V
				// 
				if(keyData==(Keys.Control|Keys.V))
				{
					// Paste is requested only when the copy format is present; the key is consumed
					// either way.
					if(ClipboardCheck(typeof(CiItem[]).ToString()))
						CPanelBoardCItemPasteEvent(this);
					return true;
				}
				// 
				// カタログが空なら以降の操作なし
				// 
				if(this.m_cilist==null)
					return base.ProcessCmdKey(ref msg,keyData);
				// Every key below needs at least one item, so an empty catalog falls through to
				// base handling.
				if(m_cilist.Count==0)
					return base.ProcessCmdKey(ref msg,keyData);

				// 
				// 表示処理
				// 
				if(keyData==(Keys.Enter)||keyData==(Keys.V)||keyData==(Keys.Control|Keys.Enter))
				{
					//項目を見る
					CPanelBoardCItemViewEvent(this,this.m_selindexLeft,0);
					return true;
				}
				if(keyData==(Keys.Shift|Keys.Enter))
				{
					//項目を見る全画面対応
					CPanelBoardCItemViewEvent(this,this.m_selindexLeft,1);
					return true;
				}
				// 
				// 編集操作
				// 
				if(keyData==(Keys.E))
				{
					CPanelBoardCItemEditEvent(this,this.m_selindexLeft);
					return true;
				}
				// 
				// サムネイルイメージのコンテクストメニュー
				// 
				if(keyData==(Keys.Apps))
				{
					if(this.isVisibleIndex(this.m_selindexLeft))
					{
						Point ti = _calcIJ(m_selindexLeft);
						// 61 and 68 are half of the panel width and height, so the menu point is
						// placed at the panel centre.
						Point pt = new Point(ti.X*CPanelWidth+61,ti.Y*CPanelHeight+68);
						CPanelBoardCItemContextEvent(this,this.m_selindexLeft,pt);
					}
					return true;
				}
				//前のページ
				if(keyData==(Keys.PageUp))
				{
					PrevPage();
					return true;
				}
				//最初のページ
				if(keyData==(Keys.Control|Keys.PageUp))
				{
					ToPage(1);
					return true;
				}
				//次のページ
				if(keyData==(Keys.PageDown))
				{
					NextPage();
					return true;
				}
				//最後のページ
				if(keyData==(Keys.Control|Keys.PageDown))
				{
					ToPage(m_maxPage);
					return true;
				}
				//カレントページの先頭マンパーに移動
				if(keyData==(Keys.Home))
				{
					SelectPanelAbsolute(0,0);
					return true;
				}
				//カレントページの末尾マンパーに移動
				if(keyData==(Keys.End))
				{
					SelectPanelAbsolute(m_Y-1,m_X-1);
					return true;
				}
				//カタログの項目を削除
				if(keyData==(Keys.Delete))
				{
					// Plain Delete asks for deltype 0 on the left-selected item, and only when
					// that item is on screen.
					if(this.isVisibleIndex(m_selindexLeft))
						CPanelBoardCItemDeleteEvent(this,0,this.m_selindexLeft);
					return true;
				}
				//コントロールキー押下でドラッグ項目を削除
				if(keyData==(Keys.Control|Keys.Delete))
				{
					// Ctrl+Delete uses deltype 16 with the same on-screen condition.
					if(this.isVisibleIndex(m_selindexLeft))
						CPanelBoardCItemDeleteEvent(this,16,this.m_selindexLeft);
					return true;
				}
				//シフトキー押下でマークされたスライドを削除
				if(keyData==(Keys.Shift|Keys.Delete))
				{
					// Marked deletes are requested only when a marked item exists, which
					// MarkedCItemRemove expects of its callers.
					if(isExistMarkedItem())
						CPanelBoardCItemDeleteEvent(this,1,-1);
					return true;
				}
				//シフト＋コントロールキー押下でマークされたスライドを削除
				if(keyData==(Keys.Shift|Keys.Control|Keys.Delete))
				{
					if(this.isExistMarkedItem())
						CPanelBoardCItemDeleteEvent(this,17,-1);
					return true;
				}
				// マンパー選択の移動
				if(keyData==(Keys.Left))
				{
					SelectPanelRelative(0,-1);
					return true;
				}
				if(keyData==(Keys.Right))
				{
					SelectPanelRelative(0,1);
					return true;
				}
				if(keyData==(Keys.Up))
				{
					SelectPanelRelative(-1,0);
					return true;
				}
				if(keyData==(Keys.Down))
				{
					SelectPanelRelative(1,0);
					return true;
				}
				// マンパー選択、マークしながら移動
				if(keyData==(Keys.Shift|Keys.Left))
				{
					// The current panel is marked before the move, so holding Shift marks each
					// item passed. Because MarkPanel flips the mark, going back over items unmarks
					// them.
					MarkPanel();
					SelectPanelRelative(0,-1);
					return true;
				}
				if(keyData==(Keys.Shift|Keys.Right))
				{
					MarkPanel();
					SelectPanelRelative(0,1);
					return true;
				}
				if(keyData==(Keys.Shift|Keys.Up))
				{
					MarkPanel();
					SelectPanelRelative(-1,0);
					return true;
				}
				if(keyData==(Keys.Shift|Keys.Down))
				{
					MarkPanel();
					SelectPanelRelative(1,0);
					return true;
				}
				// マンパーのマーク操作
				if(keyData==(Keys.Space))
				{
					MarkPanel();
					return true;
				}
				// マーク操作、全マンパー
				if(keyData==(Keys.Shift|Keys.N))
				{
					MarkAll(1);//CiList.SetMarkAll
					return true;
				}
				// マーク操作、全マンパーのアンマーク
				if(keyData==(Keys.Shift|Keys.F))
				{
					MarkAll(0);//CiList.SetMarkAll
					return true;
				}
				// マーク面の切り替え
				if(keyData==(Keys.Control|Keys.M))
				{
					// Cycles the plane 0, 1, 2 and back to 0, then reloads the page to show that
					// plane's marks.
					this.m_markPlane++;
					if(m_markPlane>2)//スライドマークフラグ数
						m_markPlane=0;
					ToPage(m_curPage);
					return true;
				}
				// マンパーのコピー
				if(keyData==(Keys.Control|Keys.C))
				{
					//クリップボードへ登録
					CiItem[] cis = m_cilist.GetCiItems(m_selindexLeft,m_selindexRight);
					// Copies the left to right selection under the paste format, not the drag
					// format; a null or empty result leaves the clipboard unchanged.
					if(cis!=null&&cis.Length>0)
						ClipboardSet(cis,typeof(CiItem[]).ToString());
					return true;
				}
			}
			return base.ProcessCmdKey (ref msg, keyData);
		}
		#endregion
	}
}
