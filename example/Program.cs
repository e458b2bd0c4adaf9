/*
 * Hosts a CPanelBoard over a CiList and shows the order of calls the board needs. First the list
 * and board are built and the board's events subscribed, then the list is attached. After every
 * change the page count is recalculated and the current page redrawn. Command-line .cmn catalogs
 * are loaded first, with thumbnails rebuilt where the source file exists, and every other argument
 * is added as a single item through the board. The event handlers refresh the window title, ask
 * for files, paste or drop items, or print the request to the console.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Zalmevio
{
	/// <summary>
	/// CPanelBoard を載せるホストの見本
	/// </summary>
	public class ExampleForm : Form
	{
		//カタログリスト
		private CiList m_list;
		//マンパーボード
		private CPanelBoard m_board;

		public ExampleForm(string[] args)
		{
			m_list = new CiList();
			// The board's rows and columns are taken from the list's Y and X values.
			m_board = new CPanelBoard(m_list.Y,m_list.X);
			m_board.CPanelBoardPageChanged += new CPanelBoard.CPanelBoardPageChangedEventHandler(Board_PageChanged);
			m_board.CPanelBoardLeftSelectChanged += new CPanelBoard.CPanelBoardLeftSelectChangedEventHandler(Board_LeftSelectChanged);
			// A change to an item only needs the title redrawn, so it shares the page handler,
			// which shows the "*" for Changed.
			m_board.CPanelBoardCItemChenged += new CPanelBoard.CPanelBoardCItemChangedEventHandler(Board_PageChanged);
			m_board.CPanelBoardCItemDelete += new CPanelBoard.CPanelBoardCItemDeleteEventHandler(Board_CItemDelete);
			m_board.CPanelBoardCItemAdd += new CPanelBoard.CPanelBoardCItemAddEventHandler(Board_CItemAdd);
			m_board.CPanelBoardCItemPaste += new CPanelBoard.CPanelBoardCItemPasteEventHandler(Board_CItemPaste);
			m_board.CPanelBoardCItemView += new CPanelBoard.CPanelBoardCItemViewEventHandler(Board_CItemView);
			m_board.CPanelBoardCItemEdit += new CPanelBoard.CPanelBoardCItemEditEventHandler(Board_CItemEdit);
			m_board.CPanelBoardCItemContext += new CPanelBoard.CPanelBoardCItemContextEventHandler(Board_CItemContext);
			m_board.AllowDrop = true;
			m_board.DragOver += new DragEventHandler(Board_DragOver);
			m_board.DragDrop += new DragEventHandler(Board_DragDrop);
			Controls.Add(m_board);
			ClientSize = m_board.Size;
			ActiveControl = m_board;

			//.cmnファイルを読み込み、サムネイルを生成
			foreach(string arg in args)
			{
				if(CiList.isCiType(arg)!=CiTypes.FF_CAT)
					continue;
				// Only the items loaded from this catalog, from itop onward, get their thumbnails
				// rebuilt.
				int itop = m_list.Count;
				m_list.LoadCmnEz(arg);
				for(int i=itop;i<m_list.Count;i++)
				{
					if(File.Exists(m_list.Item(i).orgFilename))
						m_list.RebuildThumb(i);
				}
			}
			// The list is attached before the loose files are added, because CItemAdd goes through
			// the board into the attached list.
			m_board.AttachCItemList(m_list,0,-1);
			//その他のファイルを追加
			foreach(string arg in args)
			{
				if(CiList.isCiType(arg)!=CiTypes.FF_CAT)
					m_board.CItemAdd(Path.GetFullPath(arg));
			}
			Reshow();
		}

		[STAThread]
		public static void Main(string[] args)
		{
			Application.Run(new ExampleForm(args));
		}

		/// <summary>
		/// リスト変更後の再表示
		/// </summary>
		private void Reshow()
		{
			// CalcMaxPage runs first so that ToPage sees the page count after items were added or
			// removed.
			m_board.CalcMaxPage();
			m_board.ToPage(m_board.CurPage);
		}

		/// <summary>
		/// タイトルにページと選択項目を表示
		/// </summary>
		private void ShowTitle()
		{
			CiItem ci = m_list.Item(m_board.SelectedLeftIndex);
			// For example, a changed list on page 1 of 2 with p0.jpg selected reads "*1/2 p0.jpg";
			// with no selection the name is left empty.
			Text = string.Format("{0}{1}/{2} {3}",m_list.Changed ? "*" : "",m_board.CurPage,m_board.MaxPage,ci==null ? "" : ci.Title);
		}

		private void Board_PageChanged(object sender)
		{
			ShowTitle();
		}
		private void Board_LeftSelectChanged(object sender,int index)
		{
			ShowTitle();
		}
		private void Board_CItemDelete(object sender,int deltype,int indexL)
		{
			// Each delete code the board reports maps to one removal call; any other code removes
			// nothing but still redraws.
			if(deltype==0)
				m_board.SelectedCItemRemove();
			else if(deltype==16)
				m_board.SelectedCItemRemove2();
			else if(deltype==1||deltype==17)
				m_board.MarkedCItemRemove();
			Reshow();
		}
		private void Board_CItemAdd(object sender)
		{
			using(OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Multiselect = true;
				if(dlg.ShowDialog(this)!=DialogResult.OK)
					return;
				foreach(string fname in dlg.FileNames)
					m_board.CItemAdd(fname);
			}
			Reshow();
		}
		private void Board_CItemPaste(object sender)
		{
			CiItem[] cis = m_board.ClipboardGet(typeof(CiItem[]).ToString());
			if(cis==null)
				return;
			foreach(CiItem ci in cis)
				m_list.Add(ci);
			Reshow();
		}
		private void Board_CItemView(object sender,int index,int imode)
		{
			Console.WriteLine("view {0} mode {1} {2}",index,imode,FileOf(index));
		}
		private void Board_CItemEdit(object sender,int index)
		{
			Console.WriteLine("edit {0} {1}",index,FileOf(index));
		}
		private void Board_CItemContext(object sender,int index,Point pt)
		{
			Console.WriteLine("context {0} at {1},{2} {3}",index,pt.X,pt.Y,FileOf(index));
		}
		private string FileOf(int index)
		{
			CiItem ci = m_list.Item(index);
			return ci==null ? "" : ci.orgFilename;
		}
		private void Board_DragOver(object sender,DragEventArgs e)
		{
			// The copy effect is offered only when the dragged data holds a CiItem array.
			e.Effect = e.Data.GetDataPresent(typeof(CiItem[])) ? DragDropEffects.Copy : DragDropEffects.None;
		}
		private void Board_DragDrop(object sender,DragEventArgs e)
		{
			CiItem[] cis = m_board.ClipboardGet("Zalmevio.CiItemDrag");
			if(cis==null)
				return;
			// A negative drop index appends; otherwise the items go to k, k+1 and so on, so the
			// dropped order is kept, e.g. three items dropped at 2 land at 2, 3 and 4.
			int k = m_board.CalcDropIndex(e.X,e.Y);
			for(int i=0;i<cis.Length;i++)
			{
				if(k<0)
					m_list.Add(cis[i]);
				else
					m_list.Insert(k+i,cis[i]);
			}
			Reshow();
		}
	}
}
