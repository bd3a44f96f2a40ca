using System.Drawing;
using System.Windows.Forms;
namespace GalraVia
{
	partial class Form1
	{
		internal FolderBrowserDialog folder;
		internal TextBox txtRecordPath, txtID, txtTitle, txtSingerList, txtWord, txtFilename, txtPath;
		internal ComboBox cmbSex, cmbType, cmbChannel, cmbDefaultChannel, cmbB1, cmbB2, cmbB3, cmbB4;
		internal Label labCheckFile, labStatus, labNewID, labShow, dragArea;
		internal Button btnRecordFolder, btnSave, btnDelete, btnAddtoDB, btnNew;
		internal ListView dbView;

		private void InitializeComponent()
		{
			string[] channels = {"左聲道", "右聲道", "MV"};
			string[] fields = {"語系", "歌手", "性別", "曲名"};
			folder = new FolderBrowserDialog();
			txtID = new TextBox();
			txtTitle = new TextBox();
			txtSingerList = new TextBox();
			txtWord = new TextBox();
			cmbSex = new ComboBox();
			cmbType = new ComboBox();
			cmbChannel = new ComboBox();
			txtFilename = new TextBox();
			txtPath = new TextBox();
			txtRecordPath = new TextBox();
			cmbDefaultChannel = new ComboBox();
			cmbB1 = new ComboBox();
			cmbB2 = new ComboBox();
			cmbB3 = new ComboBox();
			cmbB4 = new ComboBox();
			labCheckFile = new Label();
			labStatus = new Label();
			labNewID = new Label();
			labShow = new Label();
			dragArea = new Label();
			btnRecordFolder = new Button();
			btnSave = new Button();
			btnDelete = new Button();
			btnAddtoDB = new Button();
			btnNew = new Button();
			dbView = new ListView();

			// 歌曲清單
			dbView.View = View.Details;
			dbView.FullRowSelect = true;
			dbView.MultiSelect = false;
			dbView.HideSelection = false;
			dbView.Location = new Point(10, 40);
			dbView.Size = new Size(600, 520);
			dbView.Columns.Add("ID", 70);
			dbView.Columns.Add("語系", 60);
			dbView.Columns.Add("字數", 45);
			dbView.Columns.Add("性別", 45);
			dbView.Columns.Add("歌手", 150);
			dbView.Columns.Add("曲名", 210);
			dbView.SelectedIndexChanged += dbView_SelectedIndexChanged;
			labShow.Location = new Point(10, 12);
			labShow.AutoSize = true;

			// 編輯區
			cmbSex.Items.AddRange(new object[] {"女", "男", "團"});
			cmbType.Items.AddRange(new object[] {"國語", "台語", "粵語", "日語", "英語", "客語", "原住民語", "韓語", "兒歌", "其它"});
			cmbChannel.Items.AddRange(channels);
			string[] captions = {"編號", "曲名", "歌手", "字數", "性別", "語系", "聲道", "檔名", "路徑"};
			// 編號只供顯示：儲存與刪除都以它找歌曲
			txtID.ReadOnly = true;
			Control[] editors = {txtID, txtTitle, txtSingerList, txtWord, cmbSex, cmbType, cmbChannel, txtFilename, txtPath};
			for (int i = 0; i < editors.Length; i++)
			{
				Controls.Add(new Label { Text = captions[i], Location = new Point(630, 43 + i * 30), AutoSize = true });
				editors[i].Location = new Point(680, 40 + i * 30);
				editors[i].Size = new Size(260, 24);
				if (editors[i] is ComboBox)
				{
					((ComboBox)editors[i]).DropDownStyle = ComboBoxStyle.DropDownList;
					((ComboBox)editors[i]).SelectedIndexChanged += editField_Changed;
				}
				else if (editors[i] != txtID)
				{
					editors[i].TextChanged += editField_Changed;
				}
				Controls.Add(editors[i]);
			}
			labNewID.Location = new Point(630, 12);
			labNewID.AutoSize = true;
			labCheckFile.Location = new Point(630, 315);
			labCheckFile.AutoSize = true;
			btnNew.Text = "新增";
			btnNew.Location = new Point(630, 340);
			btnNew.Size = new Size(80, 28);
			btnNew.Click += btnNew_Click;
			btnSave.Text = "儲存";
			btnSave.Location = new Point(720, 340);
			btnSave.Size = new Size(80, 28);
			btnSave.Click += btnSave_Click;
			btnDelete.Text = "刪除";
			btnDelete.Location = new Point(810, 340);
			btnDelete.Size = new Size(80, 28);
			btnDelete.Click += btnDelete_Click;

			// 拖放加歌區：檔名各段對應的欄位與預設聲道
			ComboBox[] parts = {cmbB1, cmbB2, cmbB3, cmbB4};
			for (int i = 0; i < parts.Length; i++)
			{
				parts[i].DropDownStyle = ComboBoxStyle.DropDownList;
				parts[i].Items.AddRange(fields);
				parts[i].SelectedIndex = i;
				parts[i].Location = new Point(630 + i * 80, 395);
				parts[i].Size = new Size(75, 24);
				Controls.Add(parts[i]);
			}
			Controls.Add(new Label { Text = "檔名欄位（以 _ - . 分隔）", Location = new Point(630, 378), AutoSize = true });
			Controls.Add(new Label { Text = "預設聲道", Location = new Point(630, 428), AutoSize = true });
			cmbDefaultChannel.DropDownStyle = ComboBoxStyle.DropDownList;
			cmbDefaultChannel.Items.AddRange(channels);
			cmbDefaultChannel.SelectedIndex = 0;
			cmbDefaultChannel.Location = new Point(710, 425);
			dragArea.Text = "將影音檔案或資料夾拖放到這裡";
			dragArea.TextAlign = ContentAlignment.MiddleCenter;
			dragArea.BorderStyle = BorderStyle.FixedSingle;
			dragArea.AllowDrop = true;
			dragArea.Location = new Point(630, 455);
			dragArea.Size = new Size(310, 65);
			dragArea.DragEnter += dragArea_DragEnter;
			dragArea.DragDrop += dragArea_DragDrop;
			btnAddtoDB.Text = "加入資料庫";
			btnAddtoDB.Location = new Point(630, 530);
			btnAddtoDB.Size = new Size(120, 28);
			btnAddtoDB.Click += btnAddtoDB_Click;

			// 錄音資料夾與狀態列
			txtRecordPath.Location = new Point(10, 575);
			txtRecordPath.Size = new Size(480, 24);
			btnRecordFolder.Text = "錄音資料夾";
			btnRecordFolder.Location = new Point(500, 573);
			btnRecordFolder.Size = new Size(110, 28);
			btnRecordFolder.Click += btnRecordFolder_Click;
			labStatus.Location = new Point(630, 578);
			labStatus.AutoSize = true;

			Controls.AddRange(new Control[] {dbView, labShow, labNewID, labCheckFile, btnNew, btnSave, btnDelete, cmbDefaultChannel, dragArea, btnAddtoDB, txtRecordPath, btnRecordFolder, labStatus});
			ClientSize = new Size(960, 610);
			Text = "歌曲資料庫編輯";
		}
	}
}
