/*
 * Runs a Windows Forms window that polls a FeliCa card reader, matches each card ID against a list
 * of registered items, and starts external programs: a start program when a registered card
 * appears and an end program after the card is gone. A background polling thread hands each ID to
 * the UI thread through Invoke into CheckMatchId. CheckMatchId calls the Raise/Kill event methods,
 * which set currentProgram and currentOptions and then call DealEvent. DealEvent runs at most one
 * launcher thread at a time, and that thread owns the external process until it is aborted. Items
 * are kept in a tab-separated items.txt and settings in setting.txt; both are loaded in the
 * constructor and saved in Dispose. Buttons are enabled by mode, and the library must be
 * initialised before the reader is opened.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO;


namespace FelicaTest
{
	/// <summary>
	/// MainForm : Sample FeliCa Program
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabPageId;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.GroupBox groupBoxCommand;
		private System.Windows.Forms.ListView listViewId;
		private System.Windows.Forms.ColumnHeader columnHeaderId;
		private System.Windows.Forms.ColumnHeader columnHeaderName;
		private System.Windows.Forms.TextBox textBoxMessage;
		private System.Windows.Forms.CheckBox checkBoxMessage;
		private System.Windows.Forms.TabPage tabPageDebug;
		private System.Windows.Forms.NumericUpDown numericUpDownInterval;
		private System.Windows.Forms.Label labelInterval;

		private System.Windows.Forms.Button buttonInit;
		private System.Windows.Forms.Button buttonOpen;
		private System.Windows.Forms.Button buttonClose;
		private System.Windows.Forms.Button buttonRead;
		private System.Windows.Forms.Button buttonReadStart;
		private System.Windows.Forms.TextBox textBoxId;
		private System.Windows.Forms.Label labelId;
		private System.Windows.Forms.Label labelRegistedId;
		private System.Windows.Forms.Button buttonRegister;
		private System.Windows.Forms.Button buttonReadStop;


		//----------------------------------------------------------
		//	Values
		//----------------------------------------------------------
		// ------ Modes ------
		private enum Modes {
			None,
			Init,
			Open,
			Read,
		};
		/// <summary>
		/// Read by buttonOpen_Click to decide whether to initialise first; ChangeComponentState
		/// sets it and enables the buttons to match.
		/// </summary>
		private Modes mode = Modes.None;

		/// <summary>
		/// Default polling delay in milliseconds; it also seeds the NumericUpDown in
		/// InitializeComponent and is replaced by any value LoadSettings finds.
		/// </summary>
		private const int RxIntervalTime = 250;			// 受信間隔
		/// <summary>
		/// Null means no polling is running; StartThread and StopThread use this to start and stop
		/// at most one poller.
		/// </summary>
		private Thread rxThread = null;					// 受信スレッド
		private int rxIntervalTime = RxIntervalTime;	// 受信間隔（コマンド間間隔）

		// ------ ID ------
		private const char Separator = '&';
		/// <summary>
		/// Keys are boxed long card IDs mapped to Item, so lookups must pass a long; listViewId
		/// shows the same IDs as text.
		/// </summary>
		private Hashtable  itemHolder = new Hashtable();
		/// <summary>
		/// ID of the last registered card that has a start or end program; RaiseEventEnd and the
		/// Kill methods look up this ID after the card has left, when currentId is already 0.
		/// </summary>
		private long removedEventId;
		/// <summary>
		/// One line per item, tab separated: id, name, start program, start options, end program,
		/// end options.
		/// </summary>
		private string itemFileName = System.Windows.Forms.Application.StartupPath + "\\items.txt";
		private string settingFileName = System.Windows.Forms.Application.StartupPath + "\\setting.txt";

		// ------ Event ------
		private Process extProcess = null;
		/// <summary>
		/// Non-null while a launcher thread exists; DealEvent will not start a second one until
		/// this is cleared.
		/// </summary>
		private Thread extThread = null;
		private Item eventItem = null;
		/// <summary>
		/// These flags note that the start or end program has been launched, so repeated polls of
		/// the same state do not launch it again; only the Kill methods clear them.
		/// </summary>
		private bool eventWorkingStart = false;
		private bool eventWorkingEnd = false;
		/// <summary>
		/// Set by the Raise methods just before DealEvent; the worker reads them when it builds the
		/// process.
		/// </summary>
		private string currentProgram = "";
		private string[] currentOptions = null;

		// ------ Felica ------
		private Felica felica;
		/// <summary>
		/// 0 means no card; TextBoxIdUpdate shows it as "No Card".
		/// </summary>
		private long currentId = 0;

		// ------ Message ------
		private string message = "";
		private string statusMessage = "";

		// ------ Option ------
		private bool messageEnabled = true;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;



		//----------------------------------------------------------
		//	Constractor
		//----------------------------------------------------------
		#region Constractor
		public MainForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			//
			// Initialize
			//
			LoadSettings();
			// Settings load before the controls are filled; LoadItems fills listViewId, so it
			// needs InitializeComponent to have run first.
			LoadItems();
			// Setting Value raises ValueChanged, which writes the same value back into
			// rxIntervalTime.
			numericUpDownInterval.Value = rxIntervalTime;
			checkBoxMessage.Checked = messageEnabled;

			//
			// Init Felica
			//
			ChangeComponentState(Modes.None);
			// The Felica object and Util keep a reference to this form and report through it.
			felica = new Felica(this);

			//
			// Util
			//
			Util.form = this;
			Util.felica = felica;
		}

		#endregion Constractor

		//----------------------------------------------------------
		//
		//    Main Code (Start)
		//
		//----------------------------------------------------------
		#region 

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			//
			// Save Settings
			//
			SaveItems();
			// Files are saved before the threads and reader are shut down.
			SaveSettings();

			//
			// Kill threads
			//
			if (extThread != null) {
				// Aborting the launcher runs its finally block, which kills the external program
				// if it is still running.
				extThread.Abort();
			}
			// Polling is stopped before the reader is closed, so the poller does not call into a
			// closed reader.
			StopThread();

			//
			// Close felica
			//
			felica.CloseReaderWriter();
			felica.DisposeLibrary();

			//
			// others
			//
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		/// <summary>
		/// イベントに対する処理（開始／終了）
		// 
		/// OK: DealEvent(item)
 		// NG: DealEvent(null)
		/// </summary>
		/// <param name="item"></param>
		private void DealEvent(Item item)
		{
			// 実行中 ─> 強制終了
			if (item == null && extThread != null) {
				extThread.Abort();
				// Join waits until the worker's finally block has dealt with the external process.
				extThread.Join();
				extThread = null;
			// 強制終了 ─> 連続実行
			} else if (item != null && extThread == null) {
				eventItem = item;
				// The worker uses whatever currentProgram and currentOptions hold at this point.
				extThread = new Thread(new ThreadStart(DealEventWorker));
				extThread.Start();
			}
		}
		private void DealEventWorker()
		{
			try {
				// 連続実行
				if (eventItem != null) {
					// 外部プログラム構築
					extProcess = new Process();
					extProcess.EnableRaisingEvents = false;
					extProcess.StartInfo.FileName = currentProgram;
					extProcess.StartInfo.UseShellExecute = false;
					// Each option is added with a leading space; for example, options {"a","b"}
					// give the arguments " a b".
					foreach (string option in currentOptions) {
						extProcess.StartInfo.Arguments += " " + option;
					}
					// 外部プログラム開始
					extProcess.Start();
				}
				// 終了を待ち続ける
				while (true) {
					Thread.Sleep(100);
				}
			} catch (ThreadAbortException) {
			} catch (Exception ex) {
				Util.PrintMessage(ex.ToString());
			} finally {
				// 連続実行止める
				try {
					// Only a process that is still running is killed; any
					// InvalidOperationException from HasExited or Kill is ignored.
					if (extProcess != null && !extProcess.HasExited) {
						extProcess.Kill();
					}
				} catch (InvalidOperationException) {
				}
				extThread.Abort();
				extThread = null;
			}
		}

		
		/// <summary>
		/// Check the match of ID
		/// </summary>
		/// <param name="id"></param>
		/// <returns></returns>
		private bool CheckMatchId(long id)
		{
			// Polling => Error
			if (id < 0) {
				if (currentId != 0) {
					// The start program is stopped before the end program is raised, because
					// DealEvent would skip the end launch while the start launcher still held
					// extThread.
					KillEventStart();
					RaiseEventEnd();
					SetCurrentId(0);
					SetListViewColor(0);
					Util.PrintMessage(true, "No Card");
					buttonRegister.Enabled = false;
				}
				return false;

			// Polling => No Card
			} else if (id == 0) {
				// A zero result leaves the current ID, colours and events unchanged.
				return false;

			// Polling => Card
			} else {

				// 登録済み
				if (itemHolder.ContainsKey(id)) {
					// Any end program is stopped first so the launcher slot is free for the start
					// program.
					KillEventEnd();
					RaiseEventStart(id);
					// The ID is remembered when either program is set, so RaiseEventEnd can still
					// find the end program after the card leaves.
					if (((Item)itemHolder[id]).programStart != "" || ((Item)itemHolder[id]).programEnd != "") {
						removedEventId = id;
					}
					SetCurrentId(id);
					SetListViewColor(id);
					buttonRegister.Enabled = false;
					// Only a registered card returns true; PollingWorker discards the result.
					return true;

				// 未登録
				} else {
					// For an unknown card, any end program is stopped and the card can be
					// registered, but no program starts.
					KillEventEnd();
					SetCurrentId(id);
					SetListViewColor(id);
					buttonRegister.Enabled = true;
					return false;
				}
			}
		}

		/// <summary>
		/// EventStart を起動する
		/// </summary>
		/// <param name="id"></param>
		private void RaiseEventStart(long id)
		{
			// eventWorkingStart stays true while the card remains, so each later poll of the same
			// card skips the launch.
			if (!eventWorkingStart && ((Item)itemHolder[id]).programStart != "") {
				currentProgram = ((Item)itemHolder[id]).programStart;
				currentOptions = ((Item)itemHolder[id]).optionsStart;
				DealEvent((Item)itemHolder[id]);
				eventWorkingStart = true;
				removedEventId = id;
			}
		}
		/// <summary>
		/// EventEnd を起動する
		/// </summary>
		private void RaiseEventEnd()
		{
			// Contains guards against the item having been deleted from the list after its card
			// was seen.
			if (!eventWorkingEnd && itemHolder.Contains(removedEventId) && ((Item)itemHolder[removedEventId]).programEnd != "") {
				currentProgram = ((Item)itemHolder[removedEventId]).programEnd;
				currentOptions = ((Item)itemHolder[removedEventId]).optionsEnd;
				DealEvent((Item)itemHolder[removedEventId]);
				eventWorkingEnd = true;
			}
		}
		/// <summary>
		/// EventStart を落とす
		/// </summary>
		private void KillEventStart()
		{
			// The flag is cleared only when the item still exists and has a start program.
			if (eventWorkingStart && itemHolder.Contains(removedEventId) && ((Item)itemHolder[removedEventId]).programStart != "") {
				DealEvent(null);
				eventWorkingStart = false;
			}
		}

		/// <summary>
		/// EventEnd を落とす
		/// </summary>
		private void KillEventEnd()
		{
			// Unlike KillEventStart, this flag is cleared even when the item is gone or has no end
			// program.
			if (eventWorkingEnd) {
				if (itemHolder.Contains(removedEventId) && ((Item)itemHolder[removedEventId]).programEnd != "") {
					DealEvent(null);
				}
				eventWorkingEnd = false;
			}
		}
		#endregion Main Code (End)




		//----------------------------------------------------------
		//
		//    Thread
		//
		//----------------------------------------------------------
		#region Thread

		/// <summary>
		/// 受信スレッドの準備
		/// </summary>
		private void StartThread()
		{
			if (rxThread == null) {
				rxThread = new Thread(new ThreadStart(PollingWorker));
				rxThread.Start();
			}
		}

		/// <summary>
		/// 受信スレッドの終了
		/// </summary>
		private void StopThread()
		{
			if (rxThread != null) {
				// Abort raises ThreadAbortException inside PollingWorker, which catches it and
				// ends quietly.
				rxThread.Abort();
				rxThread.Join();	// ポーリング中なら抜けるまで待つ
				rxThread = null;
			}
		}

		/// <summary>
		/// 受信スレッド
		/// </summary>
		private void PollingWorker()
		{
			long id = 0;
			try {
				while (true) {
					// IDを求める
					id = felica.Polling();

					// IDのチェック（コントロールを触るので UI スレッドで）
					Invoke(new Func<long, bool>(CheckMatchId), id);

					// rxIntervalTime is read on every loop, so a new interval takes effect on the
					// next wait.
					Thread.Sleep(rxIntervalTime);
				}
			} catch (ThreadAbortException) {
			} catch (Exception ex) {
				// Any other exception ends the loop; rxThread still holds the finished thread, so
				// StartThread does nothing until StopThread clears it.
				Util.PrintMessage(ex.ToString());
			}
		}
		#endregion Thread




		//----------------------------------------------------------
		//
		//    MessageBox, TraceBox and StatusBar
		//
		//----------------------------------------------------------
		#region Other

		/// <summary>
		/// Is Message Enabled
		/// </summary>
		public bool MessageEnabled {
			get { return messageEnabled; }
		}

		/// <summary>
		/// StatusBar にメッセージを書く
		/// </summary>
		public void SetStatusBar(string message)
		{
			// The text goes through a field because EventHandler carries no data; Invoke runs the
			// update on the control's thread and waits for it.
			this.statusMessage = message;
			statusBar.Invoke(new EventHandler(StatusBarMessageUpdate));
		}

		/// <summary>
		/// TextBox にメッセージを書く
		/// </summary>
		/// <param name="message">message to print</param>
		public void SetMessage(string message)
		{
			this.message = message;
			textBoxMessage.Invoke(new EventHandler(TextBoxMessageUpdate));
		}

		public void SetCurrentId(long id)
		{
			currentId = id;
			textBoxId.Invoke(new EventHandler(TextBoxIdUpdate));
		}
		public long GetCurrentId()
		{
			return currentId;
		}


		private void StatusBarMessageUpdate(object sender, EventArgs e)
		{
			lock(this) {
				statusBar.Text = statusMessage;
			}
			statusBar.Update();
		}


		private void TextBoxMessageUpdate(object sender, EventArgs e)
		{
			lock(this) {
				// Each new message is put above the older ones, separated by CRLF.
				textBoxMessage.Text = message + "\r\n" + textBoxMessage.Text;
			}
			textBoxMessage.Update();
		}

		private void TextBoxIdUpdate(object sender, EventArgs e)
		{
			lock(this) {
				if (currentId == 0)
					textBoxId.Text = "No Card";
				else
					textBoxId.Text = currentId.ToString();
			}
			textBoxId.Update();
		}



		/// <summary>
		/// ChangeComponentState for buttons
		/// </summary>
		/// <param name="m"></param>
		private void ChangeComponentState(Modes m)
		{
			// current mode
			mode = m;
			// new mode
			switch (mode) {
				// None and Init give the same buttons; Open allows reading and closing; Read
				// allows only a single read, stop, and reset, so continuous reading must be
				// stopped before closing.
				case Modes.None:
					buttonClose.Enabled = false;
					buttonOpen.Enabled = true;
					buttonRead.Enabled = false;
					buttonReadStart.Enabled = false;
					buttonReadStop.Enabled = false;
					buttonInit.Enabled = true;
					break;
				case Modes.Init:
					buttonClose.Enabled = false;
					buttonOpen.Enabled = true;
					buttonRead.Enabled = false;
					buttonReadStart.Enabled = false;
					buttonReadStop.Enabled = false;
					buttonInit.Enabled = true;
					break;
				case Modes.Open:
					buttonClose.Enabled = true;
					buttonOpen.Enabled = false;
					buttonRead.Enabled = true;
					buttonReadStart.Enabled = true;
					buttonReadStop.Enabled = false;
					buttonInit.Enabled = true;
					break;
				case Modes.Read:
					buttonClose.Enabled = false;
					buttonOpen.Enabled = false;
					buttonRead.Enabled = true;
					buttonReadStart.Enabled = false;
					buttonReadStop.Enabled = true;
					buttonInit.Enabled = true;
					break;
			}
		}
		#endregion Other





		//----------------------------------------------------------
		//
		//    Event Handlers (Program Setting)
		//
		//----------------------------------------------------------
		#region Program Setting
		private void InitFelica()
		{
			// Change component state
			ChangeComponentState(Modes.None);

			// Stop Thread
			StopThread();

			// Close felica
			felica.CloseReaderWriter();
			// Closing and disposing first lets reset run from any state.
			felica.DisposeLibrary();

			// Init Felica
			if (!felica.InitLibrary()) return;
			// On any failure the mode stays None, so the next Open calls InitFelica again.
			if (!felica.GetLibraryVersion()) return;
			if (!felica.GetCopyrightInfo()) return;

			// Change component state
			ChangeComponentState(Modes.Init);
		}
		#endregion Program Setting




		//----------------------------------------------------------
		//
		//    Event Handlers (Controls)
		//
		//----------------------------------------------------------
		#region Controls

		// Event Handlers
		private void buttonInit_Click(object sender, System.EventArgs e)
		{
			InitFelica();
		}


		private void buttonOpen_Click(object sender, System.EventArgs e)
		{
			// MODE: None
			if (mode == Modes.None)
				InitFelica();

			// Open Card R/W
			if (!felica.OpenReaderWriterAuto()) return;

			// Check Firmware Version
			if (!felica.CheckFirmwareVersion()) return;

			// Change component state
			ChangeComponentState(Modes.Open);
			return;
		}


		private void buttonClose_Click(object sender, System.EventArgs e)
		{
			// Stop Thread
			StopThread();

			// Close Card R/W
			felica.CloseReaderWriter();

			// Change component state
			ChangeComponentState(Modes.Init);
			return;
		}


		/// <summary>
		/// This one-off read runs on the UI thread, so it calls CheckMatchId directly without
		/// Invoke.
		/// </summary>
		private void buttonRead_Click(object sender, System.EventArgs e)
		{
			long id = 0;

			// Polling
			id = felica.Polling();

			// IDのチェック
			CheckMatchId(id);
		}


		private void buttonReadStart_Click(object sender, System.EventArgs e)
		{
			StartThread();

			// Change component state
			ChangeComponentState(Modes.Read);
		}

		private void buttonReadStop_Click(object sender, System.EventArgs e)
		{
			StopThread();

			// Change component state
			ChangeComponentState(Modes.Open);
		}








		private void buttonRegister_Click(object sender, System.EventArgs e)
		{
			//
			// Check if the id already exists
			//
			long idInsert = GetCurrentId();
			// Duplicates are checked against the ID column text of the list view, not against
			// itemHolder.
			string strInsertItemId = idInsert.ToString();
			bool exist = false;		// exist in the list
			foreach (ListViewItem item in listViewId.Items) {
				if (item.SubItems[0].Text == strInsertItemId) {
					exist = true;
					break;
				}
			}

			// 登録済みのときはエラー
			if (exist) {
				Util.PrintMessage(true, "Error: IDは既に登録済みです．");
				return;

			//
			// 登録できるとき
			//
			} else {

				// add it to the list
				Util.PrintMessage(true, "IDを登録しました．");
				{

					// add it to the hashmap
					if (!itemHolder.ContainsKey(idInsert)) {
						// A blank item is stored so that the same ID can be edited later with a
						// double-click.
						Item item = new Item(idInsert, "", "", "", "", "", Separator);
						itemHolder.Add(idInsert, item);
					}

					// add it to the listview
					{
						{
							// 1改行目
							if (listViewId.Items.Count == 1 && listViewId.Items[0].SubItems[0].Text == "") {
								// An existing first row with an empty ID is overwritten instead of
								// adding a second row.
								string[] twoNewItems = {strInsertItemId, ""};
								listViewId.Items[0] = new ListViewItem(twoNewItems);
							} else {
								string[] twoNewItems = {strInsertItemId, ""};
								listViewId.Items.Add(new ListViewItem(twoNewItems));
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// アイテムの編集
		/// </summary>
		private void listViewId_DoubleClick(object sender, System.EventArgs e)
		{
			if (listViewId.SelectedItems.Count == 0) {
				return;
			}

			// get ListViewItem
			long id = long.Parse(listViewId.SelectedItems[0].SubItems[0].Text);
			Item item = null;
			if (itemHolder.ContainsKey(id)) {
				item = (Item)itemHolder[id];
			} else {
				item = new Item(id, "", "", "", "", "", Separator);
			}
			ItemForm form = new ItemForm(item);

			// Change Item information
			DialogResult retDialogResult = form.ShowDialog();
			if(retDialogResult == DialogResult.OK) {
				if (itemHolder.ContainsKey(id)) {
					// The Item object that was passed to ItemForm is stored, and the Name column
					// is refreshed from it.
					itemHolder[id] = item;
				} else {
					itemHolder.Add(id, item);
				}
				listViewId.SelectedItems[0].SubItems[1].Text = item.name;
			}
			form.Dispose();

		}

		private void listViewId_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete && listViewId.SelectedIndices.Count > 0) {
				// MultiSelect is off, so the first selected index is the only one; the row and its
				// itemHolder entry are removed together.
				int index = listViewId.SelectedIndices[0];
				long id = long.Parse(listViewId.Items[index].SubItems[0].Text);
				if (listViewId.Items[index] != null) {
					if (itemHolder.Contains(id)) {
						itemHolder.Remove(id);
					}
					listViewId.Items.RemoveAt(index);
				}
			}
		}




		//----------------------------------------------------------
		//
		//    Settings
		//
		//----------------------------------------------------------
		#region Settings
		/// <summary>
		/// setting
		/// </summary>
		private void SaveSettings()
		{
			StreamWriter sr = null;
			try {
				// 書き込む
				sr = new System.IO.StreamWriter(settingFileName, false);

				// 各設定項目を出力
				sr.WriteLine("#Setting: IntervalTime, MessageEnabled");
				// Writes one data line, for example "250,True", after the comment header.
				sr.WriteLine(string.Format("{0},{1}", rxIntervalTime, messageEnabled));

			} catch (IOException ex) {
				Util.PrintMessage(ex.ToString());
			} finally {
				if (sr != null) {
					sr.Close();
					sr = null;
				}
			}
		}
		private void LoadSettings()
		{
			StreamReader sr = null;
			try {
				// 無ければリターン
				if (!File.Exists(settingFileName)) {
					return;
				}

				// 読み込む
				sr = new System.IO.StreamReader(settingFileName);
				while (true) {

					// 一行読み込む
					string sLine = sr.ReadLine();
					if (sLine == null)
						break;

					// 空白とコメントを読み飛ばし
					if (sLine.StartsWith("#") == true)
						continue;

					// CSV として読み込む
					string[] items = sLine.Split(",".ToCharArray());
					// The first non-comment line with at least two fields is used, and then
					// reading stops; only an IOException is handled here.
					if (items.Length < 2)
						continue;

					// 各項目ペアストア
					rxIntervalTime = int.Parse(items[0]);
					messageEnabled = bool.Parse(items[1]);
					break;
				}

			} catch (IOException ex) {
				Util.PrintMessage(ex.ToString());
			} finally {
				if (sr != null) {
					sr.Close();
					sr = null;
				}
			}
		}


		// item
		private void SaveItems()
		{
			StreamWriter sr = new System.IO.StreamWriter(itemFileName, false);
			try {
				foreach (Item item in itemHolder.Values) {
					if (item == null) {
						break;
					}
					string extractedOptionStart = null;
					string extractedOptionEnd = null;
					foreach (string option in item.optionsStart) {
						// Options are joined with Separator and the leading one is removed; for
						// example, {"-a","b"} becomes "&-a&b" and then "-a&b".
						extractedOptionStart += Separator + option;
					}
					foreach (string option in item.optionsEnd) {
						extractedOptionEnd += Separator + option;
					}
					extractedOptionStart = Regex.Replace(extractedOptionStart, "^"+Separator, "");
					extractedOptionEnd = Regex.Replace(extractedOptionEnd, "^"+Separator, "");
					// The fields are in the same tab order that LoadItems reads.
					string s = string.Format("{0}\t{1}\t{2}\t{3}\t{4}\t{5}",
						item.id, item.name, item.programStart, extractedOptionStart,
						item.programEnd, extractedOptionEnd);
					sr.WriteLine(s);
				}
			} catch (Exception ex) {
				Util.PrintMessage(ex.ToString());
			}
			sr.Close();
		}
		private void LoadItems()
		{
			// 無ければ return
			if (!File.Exists(itemFileName)) {
				return;
			}

			// read
			StreamReader sr = new System.IO.StreamReader(itemFileName);
			try {
				while (true) {
					// 一行読み込む
					string sLine = sr.ReadLine();
					if (sLine == null) {
						break;
					}
					string[] s = sLine.Split("\t".ToCharArray());
					if (s.Length >= 3) {
						// The columns map by position to the Item constructor, which also receives
						// Separator for the option strings.
						long id = long.Parse(s[0]);
						string name = s[1];
						string programStart = s[2];
						string optionsStart = s[3];
						string programEnd = s[4];
						string optionsEnd = s[5];
						itemHolder.Add(id, new Item(id, name, programStart, optionsStart, programEnd, optionsEnd, Separator));

						// 1改行目
						if (listViewId.Items.Count == 1 && listViewId.Items[0].SubItems[0].Text == "") {
							string[] twoNewItems = {id.ToString(), ""};
							listViewId.Items[0] = new ListViewItem(twoNewItems);
						} else {
							string[] twoNewItems = {id.ToString(), name};
							listViewId.Items.Add(new ListViewItem(twoNewItems));
						}
					}
				}
			} catch (Exception ex) {
				// An exception stops loading at that line; the items already added are kept.
				Util.PrintMessage(ex.ToString());
			}
			sr.Close();
		}
		#endregion Setting



		//----------------------------------------------------------
		//    SampleApp    Windows Form
		//----------------------------------------------------------
		#region Components

		[STAThread]
		private static void Main() 
		{
			Application.Run(new MainForm());
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.buttonInit = new System.Windows.Forms.Button();
			this.buttonOpen = new System.Windows.Forms.Button();
			this.buttonClose = new System.Windows.Forms.Button();
			this.buttonRead = new System.Windows.Forms.Button();
			this.buttonReadStart = new System.Windows.Forms.Button();
			this.buttonReadStop = new System.Windows.Forms.Button();
			this.textBoxId = new System.Windows.Forms.TextBox();
			this.labelId = new System.Windows.Forms.Label();
			this.labelRegistedId = new System.Windows.Forms.Label();
			this.buttonRegister = new System.Windows.Forms.Button();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabPageId = new System.Windows.Forms.TabPage();
			this.listViewId = new System.Windows.Forms.ListView();
			this.columnHeaderId = new System.Windows.Forms.ColumnHeader();
			this.columnHeaderName = new System.Windows.Forms.ColumnHeader();
			this.tabPageDebug = new System.Windows.Forms.TabPage();
			this.checkBoxMessage = new System.Windows.Forms.CheckBox();
			this.textBoxMessage = new System.Windows.Forms.TextBox();
			this.statusBar = new System.Windows.Forms.StatusBar();
			this.groupBoxCommand = new System.Windows.Forms.GroupBox();
			this.numericUpDownInterval = new System.Windows.Forms.NumericUpDown();
			this.labelInterval = new System.Windows.Forms.Label();
			this.tabControl.SuspendLayout();
			this.tabPageId.SuspendLayout();
			this.tabPageDebug.SuspendLayout();
			this.groupBoxCommand.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownInterval)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonInit
			// 
			this.buttonInit.Location = new System.Drawing.Point(192, 24);
			this.buttonInit.Name = "buttonInit";
			this.buttonInit.Size = new System.Drawing.Size(88, 23);
			this.buttonInit.TabIndex = 3;
			this.buttonInit.Text = "リセット";
			this.buttonInit.Click += new System.EventHandler(this.buttonInit_Click);
			// 
			// buttonOpen
			// 
			this.buttonOpen.Location = new System.Drawing.Point(8, 24);
			this.buttonOpen.Name = "buttonOpen";
			this.buttonOpen.TabIndex = 1;
			this.buttonOpen.Text = "接続";
			this.buttonOpen.Click += new System.EventHandler(this.buttonOpen_Click);
			// 
			// buttonClose
			// 
			this.buttonClose.Enabled = false;
			this.buttonClose.Location = new System.Drawing.Point(104, 24);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.TabIndex = 2;
			this.buttonClose.Text = "切断";
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// buttonRead
			// 
			this.buttonRead.Enabled = false;
			this.buttonRead.Location = new System.Drawing.Point(8, 56);
			this.buttonRead.Name = "buttonRead";
			this.buttonRead.TabIndex = 5;
			this.buttonRead.Text = "一回読取";
			this.buttonRead.Click += new System.EventHandler(this.buttonRead_Click);
			// 
			// buttonReadStart
			// 
			this.buttonReadStart.Enabled = false;
			this.buttonReadStart.Location = new System.Drawing.Point(96, 56);
			this.buttonReadStart.Name = "buttonReadStart";
			this.buttonReadStart.Size = new System.Drawing.Size(88, 23);
			this.buttonReadStart.TabIndex = 6;
			this.buttonReadStart.Text = "連続読取開始";
			this.buttonReadStart.Click += new System.EventHandler(this.buttonReadStart_Click);
			// 
			// buttonReadStop
			// 
			this.buttonReadStop.Enabled = false;
			this.buttonReadStop.Location = new System.Drawing.Point(192, 56);
			this.buttonReadStop.Name = "buttonReadStop";
			this.buttonReadStop.Size = new System.Drawing.Size(88, 23);
			this.buttonReadStop.TabIndex = 7;
			this.buttonReadStop.Text = "連続読取停止";
			this.buttonReadStop.Click += new System.EventHandler(this.buttonReadStop_Click);
			// 
			// textBoxId
			// 
			this.textBoxId.Location = new System.Drawing.Point(80, 16);
			this.textBoxId.Name = "textBoxId";
			this.textBoxId.Size = new System.Drawing.Size(120, 19);
			this.textBoxId.TabIndex = 8;
			this.textBoxId.Text = "";
			// 
			// labelId
			// 
			this.labelId.Location = new System.Drawing.Point(8, 16);
			this.labelId.Name = "labelId";
			this.labelId.Size = new System.Drawing.Size(56, 16);
			this.labelId.TabIndex = 9;
			this.labelId.Text = "カードのID";
			// 
			// labelRegistedId
			// 
			this.labelRegistedId.Location = new System.Drawing.Point(8, 64);
			this.labelRegistedId.Name = "labelRegistedId";
			this.labelRegistedId.Size = new System.Drawing.Size(48, 16);
			this.labelRegistedId.TabIndex = 11;
			this.labelRegistedId.Text = "登録ID";
			// 
			// buttonRegister
			// 
			this.buttonRegister.Enabled = false;
			this.buttonRegister.Location = new System.Drawing.Point(216, 16);
			this.buttonRegister.Name = "buttonRegister";
			this.buttonRegister.Size = new System.Drawing.Size(72, 23);
			this.buttonRegister.TabIndex = 9;
			this.buttonRegister.Text = "IDを登録";
			this.buttonRegister.Click += new System.EventHandler(this.buttonRegister_Click);
			// 
			// tabControl
			// 
			this.tabControl.Controls.AddRange(new System.Windows.Forms.Control[] {
																					 this.tabPageId,
																					 this.tabPageDebug});
			this.tabControl.Location = new System.Drawing.Point(0, 112);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(312, 192);
			this.tabControl.TabIndex = 8;
			// 
			// tabPageId
			// 
			this.tabPageId.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.numericUpDownInterval,
																					this.labelInterval,
																					this.listViewId,
																					this.textBoxId,
																					this.labelId,
																					this.buttonRegister,
																					this.labelRegistedId});
			this.tabPageId.Location = new System.Drawing.Point(4, 21);
			this.tabPageId.Name = "tabPageId";
			this.tabPageId.Size = new System.Drawing.Size(304, 167);
			this.tabPageId.TabIndex = 1;
			this.tabPageId.Text = "ID管理";
			// 
			// listViewId
			// 
			this.listViewId.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																						 this.columnHeaderId,
																						 this.columnHeaderName});
			this.listViewId.GridLines = true;
			this.listViewId.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listViewId.Location = new System.Drawing.Point(8, 80);
			this.listViewId.MultiSelect = false;
			this.listViewId.Name = "listViewId";
			this.listViewId.Size = new System.Drawing.Size(288, 80);
			this.listViewId.TabIndex = 16;
			this.listViewId.View = System.Windows.Forms.View.Details;
			this.listViewId.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listViewId_KeyDown);
			this.listViewId.DoubleClick += new System.EventHandler(this.listViewId_DoubleClick);
			// 
			// columnHeaderId
			// 
			this.columnHeaderId.Text = "ID";
			this.columnHeaderId.Width = 120;
			// 
			// columnHeaderName
			// 
			this.columnHeaderName.Text = "Name";
			this.columnHeaderName.Width = 140;
			// 
			// tabPageDebug
			// 
			this.tabPageDebug.Controls.AddRange(new System.Windows.Forms.Control[] {
																					   this.checkBoxMessage,
																					   this.textBoxMessage});
			this.tabPageDebug.Location = new System.Drawing.Point(4, 21);
			this.tabPageDebug.Name = "tabPageDebug";
			this.tabPageDebug.Size = new System.Drawing.Size(304, 167);
			this.tabPageDebug.TabIndex = 2;
			this.tabPageDebug.Text = "デバッグ";
			// 
			// checkBoxMessage
			// 
			this.checkBoxMessage.Checked = true;
			this.checkBoxMessage.CheckState = System.Windows.Forms.CheckState.Checked;
			this.checkBoxMessage.Location = new System.Drawing.Point(16, 8);
			this.checkBoxMessage.Name = "checkBoxMessage";
			this.checkBoxMessage.Size = new System.Drawing.Size(136, 24);
			this.checkBoxMessage.TabIndex = 3;
			this.checkBoxMessage.Text = "メッセージを表示する";
			this.checkBoxMessage.CheckedChanged += new System.EventHandler(this.checkBoxMessage_CheckedChanged);
			// 
			// textBoxMessage
			// 
			this.textBoxMessage.Location = new System.Drawing.Point(8, 32);
			this.textBoxMessage.Multiline = true;
			this.textBoxMessage.Name = "textBoxMessage";
			this.textBoxMessage.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBoxMessage.Size = new System.Drawing.Size(280, 120);
			this.textBoxMessage.TabIndex = 2;
			this.textBoxMessage.Text = "";
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 298);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(306, 22);
			this.statusBar.SizingGrip = false;
			this.statusBar.TabIndex = 14;
			// 
			// groupBoxCommand
			// 
			this.groupBoxCommand.Controls.AddRange(new System.Windows.Forms.Control[] {
																						 this.buttonOpen,
																						 this.buttonClose,
																						 this.buttonRead,
																						 this.buttonReadStart,
																						 this.buttonReadStop,
																						 this.buttonInit});
			this.groupBoxCommand.Location = new System.Drawing.Point(8, 0);
			this.groupBoxCommand.Name = "groupBoxCommand";
			this.groupBoxCommand.Size = new System.Drawing.Size(296, 100);
			this.groupBoxCommand.TabIndex = 1;
			this.groupBoxCommand.TabStop = false;
			this.groupBoxCommand.Text = "コマンド";
			// 
			// numericUpDownInterval
			// 
			this.numericUpDownInterval.Location = new System.Drawing.Point(128, 40);
			this.numericUpDownInterval.Maximum = new System.Decimal(new int[] {
																				  100000,
																				  0,
																				  0,
																				  0});
			this.numericUpDownInterval.Name = "numericUpDownInterval";
			this.numericUpDownInterval.Size = new System.Drawing.Size(72, 19);
			this.numericUpDownInterval.TabIndex = 18;
			this.numericUpDownInterval.Value = new System.Decimal(new int[] {
																				RxIntervalTime,
																				0,
																				0,
																				0});
			this.numericUpDownInterval.ValueChanged += new System.EventHandler(this.numericUpDownInterval_ValueChanged);
			// 
			// labelInterval
			// 
			this.labelInterval.Location = new System.Drawing.Point(8, 40);
			this.labelInterval.Name = "labelInterval";
			this.labelInterval.Size = new System.Drawing.Size(100, 16);
			this.labelInterval.TabIndex = 17;
			this.labelInterval.Text = "読取間隔(msec):";
			// 
			// MainForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(306, 320);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.groupBoxCommand,
																		  this.statusBar,
																		  this.tabControl});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.Name = "MainForm";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
			this.Text = "FelicaLauncher";
			this.tabControl.ResumeLayout(false);
			this.tabPageId.ResumeLayout(false);
			this.tabPageDebug.ResumeLayout(false);
			this.groupBoxCommand.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDownInterval)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void numericUpDownInterval_ValueChanged(object sender, System.EventArgs e)
		{
			// The designer sets the control's maximum to 100000, so the cast to int cannot
			// overflow.
			rxIntervalTime = (int)numericUpDownInterval.Value;
		}

		private void checkBoxMessage_CheckedChanged(object sender, System.EventArgs e)
		{
			messageEnabled = checkBoxMessage.Checked;
		}

		private void numericUpDownInterval_TextChanged(object sender, System.EventArgs e)
		{
			rxIntervalTime = int.Parse(numericUpDownInterval.Text);
		}

		/// <summary>
		/// ID 0 resets every row to black; any other ID turns its matching row red and leaves the
		/// other rows as they were until the next reset.
		/// </summary>
		private void SetListViewColor(long id)
		{
			foreach (ListViewItem item in listViewId.Items) {
				if (id == 0) {
					item.ForeColor = Color.Black;
				} else if (item.SubItems[0].Text == id.ToString()) {
					item.ForeColor = Color.Red;
				}
			}
		}
	}
}
#endregion Components
