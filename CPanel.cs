/*
 * Draws one catalog cell as a user control and turns raw mouse input into three events for its
 * owner: a selection on a left or right press, a double-click, and a drag start. The owner sets
 * Index, Title, Marked, ThumbImage and Selected and then repaints. The control only reads these
 * while painting and never changes them itself. The one state it keeps of its own is the drag box,
 * which a press arms and a move or release clears. A cell whose Index is below zero is empty: it
 * paints no content and raises no events.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace Zalmevio
{
	/// <summary>
	/// CPanelBoard のマンパー(カタログ項目1件のセル)
	/// </summary>
	public class CPanel : System.Windows.Forms.UserControl
	{
		//カタログ項目のインデックス、空なら-1
		private int m_index = -1;
		//題名
		private string m_title = "";
		//マーク(現在のマーク面)
		private short m_marked = 0;
		//サムネイルイメージ
		private Image m_thumb = null;
		//ファイル種別
		private CiTypes m_citype = CiTypes.FF_UNKNOWN;
		//選択状態 0:なし 1:左クリック選択 2:右クリック選択
		private int m_selected = 0;
		//ドラッグ開始判定用の矩形
		private Rectangle m_dragRect = Rectangle.Empty;
		//サムネイル領域の大きさ
		private const int ThumbSize = 96;

		#region "追加イベント"
		/// <summary>
		/// マンパーが左右クリックで選択された
		/// </summary>
		public delegate void CPanelSelectedEventHandler(object sender, MouseEventArgs e);
		public event CPanelSelectedEventHandler CPanelSelected;
		/// <summary>
		/// マンパーがダブルクリックされた
		/// </summary>
		public delegate void CPanelDoubleClickEventHandler(object sender, EventArgs e);
		public event CPanelDoubleClickEventHandler CPanelDoubleClick;
		/// <summary>
		/// 選択中のマンパーからドラッグが開始された
		/// </summary>
		public delegate void CPanelDragStartEventHandler(object sender);
		public event CPanelDragStartEventHandler CPanelDragStart;
		#endregion

		public CPanel(int row,int col)
		{
			this.Name = "CPanel";
			//CPanelBoardのピッチ(122x136)から余白4を除いた大きさ
			this.Size = new Size(118,132);
			// Double buffering, with all painting done in WM_PAINT, keeps the repaint after each
			// selection change from flickering.
			this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint, true);
		}

		#region "Public プロパティ"
		/// <summary>
		/// カタログ項目のインデックス、空のマンパーは-1
		/// </summary>
		public int Index{get{return m_index;}set{m_index = value;}}
		/// <summary>
		/// 題名
		/// </summary>
		public string Title{get{return m_title;}set{m_title = value;}}
		/// <summary>
		/// マークフラグ、0以外ならサムネイルをグレー化
		/// </summary>
		public short Marked{get{return m_marked;}set{m_marked = value;}}
		/// <summary>
		/// サムネイルイメージ
		/// </summary>
		public Image ThumbImage{get{return m_thumb;}set{m_thumb = value;}}
		/// <summary>
		/// ファイル種別
		/// </summary>
		public CiTypes CiType{get{return m_citype;}set{m_citype = value;}}
		/// <summary>
		/// 選択状態 0:なし 1:左クリック選択 2:右クリック選択
		/// </summary>
		public int Selected{get{return m_selected;}set{m_selected = value;}}
		#endregion

		#region "イベントハンドラ"
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			// Cleared first so that a box armed by an earlier press that never reached OnMouseUp
			// cannot start a drag; empty cells and middle-button presses leave it cleared.
			m_dragRect = Rectangle.Empty;
			if(m_index<0)
				return;
			if(e.Button!=MouseButtons.Left && e.Button!=MouseButtons.Right)
				return;
			// The selection event goes out for both buttons before the drag box is armed.
			CPanelSelected(this,e);
			if(e.Button==MouseButtons.Left)
			{
				Size ds = SystemInformation.DragSize;
				// A DragSize-sized box is centred on the press point; with a 4x4 drag size, a
				// press at (10,10) gives a box from (8,8) to (12,12), and the drag starts once the
				// pointer leaves it.
				m_dragRect = new Rectangle(new Point(e.X-ds.Width/2,e.Y-ds.Height/2),ds);
			}
		}
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			// Only a left-button move can start a drag, and only on a cell whose Selected is 1 and
			// whose box is armed.
			if(e.Button!=MouseButtons.Left || m_selected!=1 || m_dragRect.IsEmpty)
				return;
			if(m_dragRect.Contains(e.X,e.Y))
				return;
			//押下1回につき1度だけ
			m_dragRect = Rectangle.Empty;
			CPanelDragStart(this);
		}
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			// Releasing disarms the box, so a later move without a press starts nothing.
			m_dragRect = Rectangle.Empty;
		}
		protected override void OnDoubleClick(EventArgs e)
		{
			base.OnDoubleClick(e);
			if(m_index>=0)
				CPanelDoubleClick(this,e);
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if(m_index<0)
				return;
			Graphics g = e.Graphics;
			// With the 118-pixel width set in the constructor, the 96-pixel thumbnail square
			// starts at x=(118-96)/2=11, y=4.
			Rectangle area = new Rectangle((Width-ThumbSize)/2,4,ThumbSize,ThumbSize);
			if(m_thumb!=null)
			{
				// Images larger than the square are drawn into at most 96 pixels per side; smaller
				// ones keep their size and are centred, so a 40x30 thumbnail lands at (11+28,
				// 4+33) = (39, 37).
				int w = Math.Min(m_thumb.Width,ThumbSize);
				int h = Math.Min(m_thumb.Height,ThumbSize);
				Rectangle dst = new Rectangle(area.X+(ThumbSize-w)/2,area.Y+(ThumbSize-h)/2,w,h);
				if(m_marked!=0)
				{
					//マークされているならグレー化
					ImageAttributes ia = new ImageAttributes();
					// Each output channel becomes 0.299R+0.587G+0.114B of the source, and alpha is
					// kept, so pure red 255 paints as a gray of about 76.
					ia.SetColorMatrix(new ColorMatrix(new float[][]{
						new float[]{0.299f,0.299f,0.299f,0,0},
						new float[]{0.587f,0.587f,0.587f,0,0},
						new float[]{0.114f,0.114f,0.114f,0,0},
						new float[]{0,0,0,1,0},
						new float[]{0,0,0,0,1}}));
					g.DrawImage(m_thumb,dst,0,0,m_thumb.Width,m_thumb.Height,GraphicsUnit.Pixel,ia);
					ia.Dispose();
				}
				else
					g.DrawImage(m_thumb,dst,0,0,m_thumb.Width,m_thumb.Height,GraphicsUnit.Pixel);
			}
			// The title box runs from 4 pixels below the thumbnail square to 2 pixels above the
			// bottom edge, which at height 132 is y=104 with height 26; long titles end in an
			// ellipsis.
			Rectangle rt = new Rectangle(2,area.Bottom+4,Width-4,Height-area.Bottom-6);
			TextRenderer.DrawText(g,m_title,Font,rt,ForeColor,TextFormatFlags.HorizontalCenter|TextFormatFlags.EndEllipsis);
			//選択枠 1:実線 2:破線
			if(m_selected==1)
			{
				// The width-3 and width-2 frames are drawn one pixel in from the edges so that
				// they stay inside the control.
				using(Pen p = new Pen(SystemColors.Highlight,3))
					g.DrawRectangle(p,1,1,Width-3,Height-3);
			}
			else if(m_selected==2)
			{
				using(Pen p = new Pen(SystemColors.HotTrack,2))
				{
					p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
					g.DrawRectangle(p,1,1,Width-3,Height-3);
				}
			}
		}
		#endregion
	}
}
