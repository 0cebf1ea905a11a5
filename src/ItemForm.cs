/*
 * Edits one Item in place through a modal dialog. The constructor copies the item's name, start
 * and end program paths, and option arrays into text boxes, joining each array with tabs, and the
 * OK handler writes the boxes back by splitting on tabs. Four browse buttons use two shared
 * file-dialog helpers to fill the program or option boxes, and each pick records its folder in
 * lastDirectory so the next dialog opens there. OK and Cancel carry DialogResult values, so the
 * caller reads the form's result to learn whether the item was written.
 */
namespace FelicaTest {
	using System;
	using System.Text.RegularExpressions;
	using System.Drawing;
	using System.Windows.Forms;


	//========================================
	//						Itemフォームのクラス
	//========================================
	public class ItemForm : System.Windows.Forms.Form {
		/// <summary>
		/// Holds the reference passed to the constructor, so the OK handler changes the caller's
		/// own object rather than a copy.
		/// </summary>
		public Item item;
		/// <summary>
		/// An option value that itself contains a tab would be split into two options when OK is
		/// pressed.
		/// </summary>
		private const char Separator = '\t';     // 複数の値の区切り文字

		private System.Windows.Forms.TextBox textBoxId;
		private System.Windows.Forms.Label labelId;
		private System.Windows.Forms.Label labelTitle;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.TextBox textBoxName;
		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Label labelProgram;
		private System.Windows.Forms.Button buttonFileDialog1;
		private System.Windows.Forms.Button buttonFileDialog2;
		private System.Windows.Forms.Label labelOption;
		private System.Windows.Forms.Label labelProgram2;
		private System.Windows.Forms.Button buttonFileDialog3;
		private System.Windows.Forms.Label labelOption2;
		private System.Windows.Forms.Button buttonFileDialog4;
		private System.Windows.Forms.GroupBox groupBoxRecognize;
		private System.Windows.Forms.GroupBox groupBoxRemove;
		private System.Windows.Forms.TextBox textBoxProgramStart;
		private System.Windows.Forms.TextBox textBoxOptionStart;
		private System.Windows.Forms.TextBox textBoxOptionEnd;
		private System.Windows.Forms.TextBox textBoxProgramEnd;

		/// <summary>
		/// 必要なデザイナ変数
		/// </summary>
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Shared by all four browse buttons; while it is empty, the dialogs start in the
		/// application's startup folder.
		/// </summary>
		private string lastDirectory = ""; // 最後に開いたフォルダ


		//========================================
		//						コンストラクタ
		//========================================
		public ItemForm(Item item) {
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
			this.item = item;

			textBoxId.Text = item.id.ToString();
			textBoxName.Text = item.name;
			textBoxProgramStart.Text = item.programStart;
			textBoxProgramEnd.Text = item.programEnd;
			// Each value gets a tab in front and the leading tab is then stripped, so {"a","b"}
			// becomes "\ta\tb" and then "a\tb". An empty array leaves the box empty.
			foreach (string s in item.optionsStart) {
				textBoxOptionStart.Text += Separator + s;
			}
			textBoxOptionStart.Text = Regex.Replace(textBoxOptionStart.Text, "^" + Separator, "");
			foreach (string s in item.optionsEnd) {
				textBoxOptionEnd.Text += Separator + s;
			}
			textBoxOptionEnd.Text = Regex.Replace(textBoxOptionEnd.Text, "^" + Separator, "");
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}


		//========================================
		//						「登録」ボタン
		//========================================
		private void buttonOK_Click(object sender, System.EventArgs e) {
			item.name = textBoxName.Text;
			item.programStart = textBoxProgramStart.Text;
			// Split never returns an empty array: an empty box yields {""}, a single empty option.
			item.optionsStart = textBoxOptionStart.Text.Split(new char[]{Separator});
			item.programEnd = textBoxProgramEnd.Text;
			item.optionsEnd = textBoxOptionEnd.Text.Split(new char[]{Separator});
		}

		//========================================
		//				プログラム(exe)選択ダイアログ
		//========================================
		private bool LoadFileDialogProgram(ref string fileName) {
			OpenFileDialog open = new OpenFileDialog();
      // Overridden below whenever a folder has already been remembered.
      open.InitialDirectory = Application.StartupPath;
			open.Filter = "exe files (*.exe)|*.exe|all files (*.*)|*.*";
			open.FilterIndex = 1;
			open.RestoreDirectory = true;
			open.Multiselect = false;
			if (lastDirectory != "") {
				open.InitialDirectory = lastDirectory;
			}
			if (open.ShowDialog() == DialogResult.OK) {
				// Resets this form's own DialogResult to None so the modal ItemForm stays open
				// after the file dialog returns.
				DialogResult = DialogResult.None;
				fileName = open.FileName;
				return true;
			} else {
				DialogResult = DialogResult.None;
				return false;
			}
		}

		//========================================
		//					オプション選択ダイアログ
		//========================================
		private bool LoadFileDialogOptions(ref string[] fileNames) {
			// オプションの指定はファイルを選択して行う
			OpenFileDialog open = new OpenFileDialog();
      open.InitialDirectory = Application.StartupPath;
			open.Filter = "all files (*.*)|*.*";
			open.FilterIndex = 1;
			open.RestoreDirectory = true;
			// Only this helper allows several files, because options can hold many values while a
			// program is a single path.
			open.Multiselect = true;
			if (lastDirectory != "") {
				open.InitialDirectory = lastDirectory;
			}
			if (open.ShowDialog() == DialogResult.OK) {
				DialogResult = DialogResult.None;
				fileNames = open.FileNames;
				return true;
			} else {
				DialogResult = DialogResult.None;
				return false;
			}
		}

		//========================================
		//				プログラム(exe)選択ボタン(認識時)
		//========================================
		private void buttonFileDialog1_Click(object sender, System.EventArgs e) {
			string fileName = "";
			if (!LoadFileDialogProgram(ref fileName)) return;
			// fileName is only set when the user confirms, so "" here means nothing was chosen.
			if (fileName == "") return;
			textBoxProgramStart.Text = fileName;

			// ディレクトリを保存
			Match m = Regex.Match(fileName, @"(.*)\\(.*)$");
			if (m.Success) lastDirectory = m.Groups[1].Value;
		}

		//==========================================
		//				オプション選択ボタン(認識時)
		//==========================================
		private void buttonFileDialog2_Click(object sender, System.EventArgs e) {
			string[] fileNames = null;
			if (!LoadFileDialogOptions(ref fileNames)) return;
			// Guards the fileNames[0] access below.
			if (fileNames.Length <= 0) return;
			foreach (string filename in fileNames) {
				// Each file is prepended, so picking a then b over existing "x" gives "b\ta\tx".
				// On an empty box a trailing tab remains ("a\t"), which splits into {"a",""} on
				// OK.
				textBoxOptionStart.Text = filename+Separator+textBoxOptionStart.Text;
			}

			// ディレクトリを保存
			Match m = Regex.Match(fileNames[0], @"(.*)\\(.*)$");
			if (m.Success) lastDirectory = m.Groups[1].Value;
		}

#region Windows フォーム デザイナで生成されたコード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで
		/// 変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			this.textBoxId = new System.Windows.Forms.TextBox();
			this.labelId = new System.Windows.Forms.Label();
			this.labelTitle = new System.Windows.Forms.Label();
			this.labelName = new System.Windows.Forms.Label();
			this.textBoxName = new System.Windows.Forms.TextBox();
			this.labelProgram = new System.Windows.Forms.Label();
			this.textBoxProgramStart = new System.Windows.Forms.TextBox();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.textBoxOptionStart = new System.Windows.Forms.TextBox();
			this.labelOption = new System.Windows.Forms.Label();
			this.buttonFileDialog1 = new System.Windows.Forms.Button();
			this.buttonFileDialog2 = new System.Windows.Forms.Button();
			this.groupBoxRecognize = new System.Windows.Forms.GroupBox();
			this.groupBoxRemove = new System.Windows.Forms.GroupBox();
			this.labelProgram2 = new System.Windows.Forms.Label();
			this.buttonFileDialog3 = new System.Windows.Forms.Button();
			this.textBoxOptionEnd = new System.Windows.Forms.TextBox();
			this.textBoxProgramEnd = new System.Windows.Forms.TextBox();
			this.labelOption2 = new System.Windows.Forms.Label();
			this.buttonFileDialog4 = new System.Windows.Forms.Button();
			this.groupBoxRecognize.SuspendLayout();
			this.groupBoxRemove.SuspendLayout();
			this.SuspendLayout();
			// 
			// textBoxId
			// 
			this.textBoxId.Location = new System.Drawing.Point(72, 32);
			this.textBoxId.Name = "textBoxId";
			this.textBoxId.ReadOnly = true;
			this.textBoxId.Size = new System.Drawing.Size(160, 19);
			this.textBoxId.TabIndex = 0;
			this.textBoxId.Text = "";
			// 
			// labelId
			// 
			this.labelId.Location = new System.Drawing.Point(16, 32);
			this.labelId.Name = "labelId";
			this.labelId.Size = new System.Drawing.Size(24, 23);
			this.labelId.TabIndex = 1;
			this.labelId.Text = "ID:";
			// 
			// labelTitle
			// 
			this.labelTitle.Location = new System.Drawing.Point(8, 8);
			this.labelTitle.Name = "labelTitle";
			this.labelTitle.Size = new System.Drawing.Size(216, 16);
			this.labelTitle.TabIndex = 2;
			this.labelTitle.Text = "IDに対応するキーワードなどを登録します";
			// 
			// labelName
			// 
			this.labelName.Location = new System.Drawing.Point(16, 72);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(48, 16);
			this.labelName.TabIndex = 3;
			this.labelName.Text = "Name:";
			// 
			// textBoxName
			// 
			this.textBoxName.Location = new System.Drawing.Point(72, 72);
			this.textBoxName.Name = "textBoxName";
			this.textBoxName.Size = new System.Drawing.Size(160, 19);
			this.textBoxName.TabIndex = 1;
			this.textBoxName.Text = "";
			// 
			// labelProgram
			// 
			this.labelProgram.Location = new System.Drawing.Point(8, 24);
			this.labelProgram.Name = "labelProgram";
			this.labelProgram.Size = new System.Drawing.Size(56, 16);
			this.labelProgram.TabIndex = 5;
			this.labelProgram.Text = "Program:";
			// 
			// textBoxProgramStart
			// 
			this.textBoxProgramStart.Location = new System.Drawing.Point(72, 24);
			this.textBoxProgramStart.Name = "textBoxProgramStart";
			this.textBoxProgramStart.Size = new System.Drawing.Size(160, 19);
			this.textBoxProgramStart.TabIndex = 2;
			this.textBoxProgramStart.Text = "";
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(72, 312);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(56, 23);
			this.buttonOK.TabIndex = 10;
			this.buttonOK.Text = "登録";
			this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(168, 312);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 11;
			this.buttonCancel.Text = "キャンセル";
			// 
			// textBoxOptionStart
			// 
			this.textBoxOptionStart.Location = new System.Drawing.Point(72, 64);
			this.textBoxOptionStart.Name = "textBoxOptionStart";
			this.textBoxOptionStart.Size = new System.Drawing.Size(160, 19);
			this.textBoxOptionStart.TabIndex = 4;
			this.textBoxOptionStart.Text = "";
			// 
			// labelOption
			// 
			this.labelOption.Location = new System.Drawing.Point(16, 64);
			this.labelOption.Name = "labelOption";
			this.labelOption.Size = new System.Drawing.Size(48, 16);
			this.labelOption.TabIndex = 9;
			this.labelOption.Text = "Option:";
			// 
			// buttonFileDialog1
			// 
			this.buttonFileDialog1.Location = new System.Drawing.Point(248, 24);
			this.buttonFileDialog1.Name = "buttonFileDialog1";
			this.buttonFileDialog1.Size = new System.Drawing.Size(56, 23);
			this.buttonFileDialog1.TabIndex = 3;
			this.buttonFileDialog1.Text = "参照";
			this.buttonFileDialog1.Click += new System.EventHandler(this.buttonFileDialog1_Click);
			// 
			// buttonFileDialog2
			// 
			this.buttonFileDialog2.Location = new System.Drawing.Point(248, 64);
			this.buttonFileDialog2.Name = "buttonFileDialog2";
			this.buttonFileDialog2.Size = new System.Drawing.Size(56, 23);
			this.buttonFileDialog2.TabIndex = 5;
			this.buttonFileDialog2.Text = "参照";
			this.buttonFileDialog2.Click += new System.EventHandler(this.buttonFileDialog2_Click);
			// 
			// groupBoxRecognize
			// 
			this.groupBoxRecognize.Controls.AddRange(new System.Windows.Forms.Control[] {
																										 this.labelProgram,
																										 this.buttonFileDialog1,
																										 this.textBoxOptionStart,
																										 this.textBoxProgramStart,
																										 this.labelOption,
																										 this.buttonFileDialog2});
			this.groupBoxRecognize.Location = new System.Drawing.Point(8, 104);
			this.groupBoxRecognize.Name = "groupBoxRecognize";
			this.groupBoxRecognize.Size = new System.Drawing.Size(312, 96);
			this.groupBoxRecognize.TabIndex = 2;
			this.groupBoxRecognize.TabStop = false;
			this.groupBoxRecognize.Text = "認識時の処理";
			// 
			// groupBoxRemove
			// 
			this.groupBoxRemove.Controls.AddRange(new System.Windows.Forms.Control[] {
																									this.labelProgram2,
																									this.buttonFileDialog3,
																									this.textBoxOptionEnd,
																									this.textBoxProgramEnd,
																									this.labelOption2,
																									this.buttonFileDialog4});
			this.groupBoxRemove.Location = new System.Drawing.Point(5, 208);
			this.groupBoxRemove.Name = "groupBoxRemove";
			this.groupBoxRemove.Size = new System.Drawing.Size(312, 96);
			this.groupBoxRemove.TabIndex = 6;
			this.groupBoxRemove.TabStop = false;
			this.groupBoxRemove.Text = "除去時の処理";
			// 
			// labelProgram2
			// 
			this.labelProgram2.Location = new System.Drawing.Point(8, 24);
			this.labelProgram2.Name = "labelProgram2";
			this.labelProgram2.Size = new System.Drawing.Size(56, 16);
			this.labelProgram2.TabIndex = 5;
			this.labelProgram2.Text = "Program:";
			// 
			// buttonFileDialog3
			// 
			this.buttonFileDialog3.Location = new System.Drawing.Point(248, 24);
			this.buttonFileDialog3.Name = "buttonFileDialog3";
			this.buttonFileDialog3.Size = new System.Drawing.Size(56, 23);
			this.buttonFileDialog3.TabIndex = 7;
			this.buttonFileDialog3.Text = "参照";
			this.buttonFileDialog3.Click += new System.EventHandler(this.buttonFileDialog3_Click);
			// 
			// textBoxOptionEnd
			// 
			this.textBoxOptionEnd.Location = new System.Drawing.Point(72, 64);
			this.textBoxOptionEnd.Name = "textBoxOptionEnd";
			this.textBoxOptionEnd.Size = new System.Drawing.Size(160, 19);
			this.textBoxOptionEnd.TabIndex = 8;
			this.textBoxOptionEnd.Text = "";
			// 
			// textBoxProgramEnd
			// 
			this.textBoxProgramEnd.Location = new System.Drawing.Point(72, 24);
			this.textBoxProgramEnd.Name = "textBoxProgramEnd";
			this.textBoxProgramEnd.Size = new System.Drawing.Size(160, 19);
			this.textBoxProgramEnd.TabIndex = 6;
			this.textBoxProgramEnd.Text = "";
			// 
			// labelOption2
			// 
			this.labelOption2.Location = new System.Drawing.Point(16, 64);
			this.labelOption2.Name = "labelOption2";
			this.labelOption2.Size = new System.Drawing.Size(48, 16);
			this.labelOption2.TabIndex = 9;
			this.labelOption2.Text = "Option:";
			// 
			// buttonFileDialog4
			// 
			this.buttonFileDialog4.Location = new System.Drawing.Point(248, 64);
			this.buttonFileDialog4.Name = "buttonFileDialog4";
			this.buttonFileDialog4.Size = new System.Drawing.Size(56, 23);
			this.buttonFileDialog4.TabIndex = 9;
			this.buttonFileDialog4.Text = "参照";
			this.buttonFileDialog4.Click += new System.EventHandler(this.buttonFileDialog4_Click);
			// 
			// ItemForm
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(322, 344);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
				this.groupBoxRemove,
				this.groupBoxRecognize,
				this.buttonCancel,
				this.buttonOK,
				this.textBoxName,
				this.labelName,
				this.labelTitle,
				this.labelId,
				this.textBoxId});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "ItemForm";
			this.Text = "ItemForm";
			this.groupBoxRecognize.ResumeLayout(false);
			this.groupBoxRemove.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		//========================================
		//						プログラム(exe)選択ボタン(除去時)
		//========================================
		private void buttonFileDialog3_Click(object sender, System.EventArgs e) {
			string fileName = "";
			if (!LoadFileDialogProgram(ref fileName)) return;
			if (fileName == "") return;
			// Same flow as the start program button, but it fills the end program box.
			textBoxProgramEnd.Text = fileName;

			// ディレクトリを保存
			Match m = Regex.Match(fileName, @"(.*)\\(.*)$");
			if (m.Success) lastDirectory = m.Groups[1].Value;
		}

		//==========================================
		//				オプション選択ボタン(除去時)
		//==========================================
		private void buttonFileDialog4_Click(object sender, System.EventArgs e) {
			string[] fileNames = null;
			if (!LoadFileDialogOptions(ref fileNames)) return;
			if (fileNames.Length <= 0) return;
			foreach (string filename in fileNames) {
				// Prepends in the same way as the start options, including the trailing tab on an
				// empty box.
				textBoxOptionEnd.Text = filename+Separator+textBoxOptionEnd.Text;
			}

			// ディレクトリを保存
			Match m = Regex.Match(fileNames[0], @"(.*)\\(.*)$");
			if (m.Success) lastDirectory = m.Groups[1].Value;
		}
	}
}
