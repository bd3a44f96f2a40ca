/*
 * Manages a song database from one window: the list shows every row of qty_SongNew, and picking a
 * row loads it into the edit area, where it can be updated in or deleted from Tbl_Song. Dropping
 * video files or folders switches the form to an add list. Each file name is split into language,
 * singer, sex and title according to the cmbB1 to cmbB4 choices, and the results are kept in the
 * 1-based addSong array; picking an entry loads it for editing and saving puts it back. btnAddtoDB
 * then inserts every entry marked OK and returns to the database list. nowMode decides what the
 * save button does, nowInAddMode decides how list clicks and deletes are read, and isFilling stops
 * code-driven fills from counting as edits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Data.Sqlite;
using System.Runtime.InteropServices;
namespace GalraVia
{
	public partial class Form1 : Form
	{
		// Structure to store song info for batch import
		private struct SongData
		{
			public string ID;
			public string Lang;
			/// <summary>
			/// Singers joined by "&amp;"; Singer holds only the first of them, the one stored as
			/// the song's singer row.
			/// </summary>
			public string SingerList;
			/// <summary>
			/// Index into cmbSex and the short sex labels: 0, 1 or 2.
			/// </summary>
			public int Sex;
			public string Singer;
			public int Word;
			/// <summary>
			/// Channel number as stored, which is cmbChannel's index plus 1.
			/// </summary>
			public int Channel;
			public string Title;
			public string dir;
			public string filename;
			/// <summary>
			/// Set when title, singer and language were found; only OK entries are inserted by
			/// btnAddtoDB_Click.
			/// </summary>
			public bool isOK;
		}

		/// <summary>
		/// True while code fills the edit fields, so editField_Changed does not treat the fill as a
		/// user edit and enable saving.
		/// </summary>
		private bool isFilling;
		private bool isEdit;
		private bool nowInAddMode;
		/// <summary>
		/// Chooses what btnSave_Click does: 0 updates, 1 stores back into addSong, any other value
		/// inserts.
		/// </summary>
		private int nowMode;
		/// <summary>
		/// Number of live entries in the add list, held in addSong[1] to addSong[newCount].
		/// </summary>
		private int newCount;
		/// <summary>
		/// Slot 0 is unused so that slot n matches list row n - 1; each drop replaces the array
		/// with one sized to the recognized files plus one.
		/// </summary>
		private SongData[] addSong = new SongData[2001];

		public Form1()
		{
			// Starts with the add-to-database button off and an empty edit area, then loads the
			// full song list, so Main.conn must already be open when the form is created.
			InitializeComponent();
			setBtnAddtoDB(false);
			clearEditArea();
			initInterface(0);
		}

		/// <summary>
		/// 0 編輯資料庫歌曲，1 編輯加歌辨識結果，2 新增歌曲
		/// </summary>
		public void setEditMode(int mode)
		{
			nowMode = mode;
		}

		/// <summary>
		/// 0 列出資料庫所有歌曲，1 清空清單以放加歌辨識結果
		/// </summary>
		public void initInterface(int mode)
		{
			// Short labels indexed by the stored sex value 0, 1 or 2.
			string[] shortSex = {"女", "男", "團"};
			dbView.Items.Clear();
			// Mode 1 only clears the list, which the drop handler then fills with recognized
			// files.
			if (mode == 0)
			{
				// Rows are ordered by the numeric value of ID, so "9" comes before "10"; TypeID is
				// 1-based against cmbType's items, so a TypeID of 1 shows cmbType's first item.
				var cmd = new SqliteCommand("SELECT * FROM qty_SongNew ORDER BY CAST(ID AS INTEGER)", Main.conn);
				var reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					var newItem = new ListViewItem(reader["ID"].ToString());
					newItem.SubItems.Add(Conversions.ToString(cmbType.Items[Conversions.ToInteger(reader["TypeID"].ToString()) - 1]));
					newItem.SubItems.Add(reader["Word"].ToString());
					newItem.SubItems.Add(shortSex[Conversions.ToInteger(reader["Sex"].ToString())]);
					newItem.SubItems.Add(reader["SingerList"].ToString());
					newItem.SubItems.Add(reader["Title"].ToString());
					dbView.Items.Add(newItem);
				}
				reader.Close();
				labShow.Text = string.Format("資料庫：{0} 首歌曲", dbView.Items.Count);
			}
		}

		private void btnRecordFolder_Click(object sender, EventArgs e)
		{
			if (folder.ShowDialog() == DialogResult.OK)
			{
				txtRecordPath.Text = folder.SelectedPath;
			}
		}

		/// <summary>
		/// Loads one song by ID into the edit area and marks it as a database song (mode 0); if no
		/// row matches, the fields keep what they held.
		/// </summary>
		public void getData(string id)
		{
			string sql = "Select * FROM qty_SongNew WHERE ID = @id";
			var cmd = new SqliteCommand(sql, Main.conn);
			cmd.Parameters.AddWithValue("@id", id);
			var reader = cmd.ExecuteReader();
			setEditMode(0);
			if (reader.Read())
			{
				isFilling = true;
				txtID.Text = reader["ID"].ToString();
				txtTitle.Text = reader["Title"].ToString();
				// The stored list separates singers with "、"; the edit field shows "&", the
				// separator saveData splits on.
				txtSingerList.Text = reader["SingerList"].ToString().Replace("、", "&");
				txtWord.Text = reader["Word"].ToString();
				// Sex, TypeID and Channel pick combo items directly: Sex is 0-based, TypeID and
				// Channel are stored 1-based, so Channel 2 selects cmbChannel's second item.
				cmbSex.SelectedIndex = Conversions.ToInteger(reader["Sex"].ToString());
				cmbSex.Text = Conversions.ToString(cmbSex.Items[cmbSex.SelectedIndex]);
				cmbType.SelectedIndex = Conversions.ToInteger(reader["TypeID"].ToString()) - 1;
				cmbType.Text = Conversions.ToString(cmbType.Items[cmbType.SelectedIndex]);
				cmbChannel.SelectedIndex = Conversions.ToInteger(reader["Channel"].ToString()) - 1;
				cmbChannel.Text = Conversions.ToString(cmbChannel.Items[cmbChannel.SelectedIndex]);
				txtFilename.Text = reader["Filename"].ToString();
				txtPath.Text = reader["Path"].ToString();
				// A path that holds any of these keywords is a cloud song, not a local file.
				if (Array.Exists("youtube|bilibili|facebook|url".Split('|'), key => Strings.InStr(txtPath.Text.ToLower(), key) > 0) == false)
				{
					// Trailing backslashes are trimmed before joining, so "C:\Songs\" and
					// "C:\Songs" both look up "C:\Songs\a.mp4".
					if (File.Exists(txtPath.Text.TrimEnd('\\') + @"\" + txtFilename.Text) == false)
					{
						labCheckFile.ForeColor = Color.Red;
						labCheckFile.Text = "歌曲檔案不存在，請確認是否正確。";
					}
					else
					{
						labCheckFile.ForeColor = Color.Green;
						labCheckFile.Text = "已確認歌曲檔案存在。";
					}
				}
				else
				{
					labCheckFile.ForeColor = Color.Blue;
					labCheckFile.Text = "雲端歌曲(URL)。";
				}
				// After loading, saving stays off until a field is edited, while deleting is
				// allowed.
				setBtnSave(false);
				setBtnDelete(true);
				isEdit = false;
				isFilling = false;
			}
			reader.Close();
		}

		/// <summary>
		/// Enables the button with its active color, or gray when disabled; setBtnDelete and
		/// setBtnAddtoDB follow the same pattern.
		/// </summary>
		public void setBtnSave(bool enabled)
		{
			btnSave.Enabled = enabled;
			if (enabled)
			{
				btnSave.BackColor = Color.RoyalBlue;
			}
			else
			{
				btnSave.BackColor = Color.Gray;
			}
		}

		public void setBtnDelete(bool enabled)
		{
			btnDelete.Enabled = enabled;
			if (enabled)
			{
				btnDelete.BackColor = Color.Maroon;
			}
			else
			{
				btnDelete.BackColor = Color.Gray;
			}
		}

		public void setBtnAddtoDB(bool enabled)
		{
			btnAddtoDB.Enabled = enabled;
			if (enabled)
			{
				btnAddtoDB.BackColor = Color.Green;
			}
			else
			{
				btnAddtoDB.BackColor = Color.Gray;
			}
		}

		/// <summary>
		/// The row updated is whichever matches txtID's current text, so editing the ID field
		/// changes which row is targeted rather than renaming the song.
		/// </summary>
		public void saveData()
		{
			string saveKey = txtID.Text;
			string singer = txtSingerList.Text;
			if (Strings.InStr(singer, "&") > 0)
			{
				// Example: "A&B" gives singer "A" and the stored list "A、B".
				singer = Strings.Mid(singer, 1, Strings.InStr(singer, "&") - 1);
			}
			string singerList = txtSingerList.Text.Replace("&", "、");
			
			// Get singer ID and get or create singer in database
			int singerId = checked((int)getSingerID(singer, cmbSex.SelectedIndex));
			// 0: the singer could not be added and a message box has been shown; the song is not updated.
			if (singerId == 0)
			{
				return;
			}
			
			// Generate juyin and stroke
			string juyin = getJuyin(txtTitle.Text);
			// Juyin and stroke are derived from the title on every save, so they follow any title
			// change.
			int stroke = getStroke(txtTitle.Text);
			
			string newSql = "UPDATE Tbl_Song SET Song_Title=@title, Song_Singer=@singer, Song_SingerList=@singerList, Song_Word=@word, Song_Type=@type, Song_Channel=@channel, Song_Filename=@filename, Song_Path=@path, Song_Juyin=@juyin, Song_Stroke=@stroke WHERE Song_ID=@id";
			using (var cmd = new SqliteCommand(newSql, Main.conn))
			{
				cmd.Parameters.AddWithValue("@title", txtTitle.Text);
				cmd.Parameters.AddWithValue("@singer", singerId);
				cmd.Parameters.AddWithValue("@singerList", singerList);
				cmd.Parameters.AddWithValue("@word", txtWord.Text);
				// Combo indexes are 0-based while the stored type and channel are 1-based, hence
				// the +1.
				cmd.Parameters.AddWithValue("@type", cmbType.SelectedIndex + 1);
				cmd.Parameters.AddWithValue("@channel", cmbChannel.SelectedIndex + 1);
				cmd.Parameters.AddWithValue("@filename", txtFilename.Text);
				cmd.Parameters.AddWithValue("@path", txtPath.Text);
				cmd.Parameters.AddWithValue("@juyin", juyin);
				cmd.Parameters.AddWithValue("@stroke", stroke);
				cmd.Parameters.AddWithValue("@id", saveKey);
				// If no row has this ID, nothing is updated and the status text is left as it was,
				// yet saving is still turned off below.
				if (cmd.ExecuteNonQuery() > 0)
				{
					labStatus.Text = "更新成功";
				}
			}
			
			setBtnSave(false);
			isEdit = false;
		}
		
		/// <summary>
		/// 儲存加歌辨識結果
		/// </summary>
		public void storeBack()
		{
			// labNewID holds the 1-based slot of the entry being edited, set when the entry was
			// picked in the list.
			int serial = Conversions.ToInteger(labNewID.Text);
			SongData newsong = default;
			string[] shortSex = {"女", "男", "團"};
			
			newsong.ID = txtID.Text;
			newsong.Lang = cmbType.Text;
			newsong.Title = txtTitle.Text;
			// The list is stored with "&" between singers, whether "、" or "&" was typed, and the
			// first singer is cut at "&", as the drop does.
			newsong.SingerList = txtSingerList.Text.Replace("、", "&");
			newsong.Singer = newsong.SingerList;
			if (Strings.InStr(newsong.Singer, "&") > 0)
			{
				newsong.Singer = Strings.Mid(newsong.Singer, 1, Strings.InStr(newsong.Singer, "&") - 1);
			}
			if (Versioned.IsNumeric(txtWord.Text))
			{
				newsong.Word = Conversions.ToInteger(txtWord.Text);
			}
			else
			{
				newsong.Word = 0;
			}
			newsong.filename = txtFilename.Text;
			newsong.dir = txtPath.Text.TrimEnd('\\');
			newsong.Sex = cmbSex.SelectedIndex;
			newsong.Channel = cmbChannel.SelectedIndex + 1;
			
			var newItem = new ListViewItem(newsong.ID);
			newItem.SubItems.Add(newsong.Lang);
			newItem.SubItems.Add(newsong.Word.ToString());
			newItem.SubItems.Add(shortSex[newsong.Sex]);
			newItem.SubItems.Add(newsong.SingerList);
			newItem.SubItems.Add(newsong.Title);
			
			// The list row is replaced by a new item, which starts with the default color, so an
			// entry that turns OK loses its red mark.
			dbView.Items[serial - 1] = newItem;
			
			// A non-numeric or zero word count marks the entry red and not OK, the same as an
			// empty title, singer list or language.
			if (newsong.Title == "" | newsong.SingerList == "" | newsong.Word == 0 | newsong.Lang == "")
			{
				dbView.Items[serial - 1].ForeColor = Color.Red;
				newsong.isOK = false;
			}
			else
			{
				newsong.isOK = true;
			}
			// The ID typed in the edit area is not kept: the entry keeps the ID it was given at
			// the drop.
			newsong.ID = addSong[serial].ID;
			addSong[serial] = newsong;
			
			dbView.Items[serial - 1].Selected = true;
			dbView.EnsureVisible(serial - 1);
		}

		private void btnSave_Click(object sender, EventArgs e)
		{
			// Dispatches on nowMode, which getData sets to 0, a drop or a pick in the add list
			// sets to 1, and btnNew_Click sets to 2.
			if (nowMode == 1)
			{
				// 儲存加歌辨識結果
				storeBack();
			}
			else if (nowMode == 0)
			{
				// 更新歌曲資料
				saveData();
			}
			else
			{
				// 新增歌曲
				addNewSong();
			}
		}

		private void dragArea_DragEnter(object sender, DragEventArgs e)
		{
			// Only file drops are accepted; anything else gets no drop effect.
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				e.Effect = DragDropEffects.Copy;
			}
			else
			{
				e.Effect = DragDropEffects.None;
			}
		}

		private void dragArea_DragDrop(object sender, DragEventArgs e)
		{
			// 處理拖放的檔案或資料夾
			string[] dragFiles = (string[])e.Data.GetData(DataFormats.FileDrop);
			// goodSong first counts files that pass the extension check; later it is reset and
			// counts files whose names parse.
			int goodSong = 0;
			int badSong = 0;
			// Slot 0 is never used; the array holds every dropped file and grows by each folder's
			// files, so a drop of any size fits.
			string[] goodFile = new string[dragFiles.Length + 1];
			string[] shortSex = {"女", "男", "團"};
			
			// Folders are searched with all their subfolders, and files in them that fail the
			// check count as bad, the same as dropped files.
			foreach (string filePath in dragFiles)
			{
				// 檢查是否為資料夾
				if (Directory.Exists(filePath))
				{
					// 資料夾：遞迴搜尋所有影音檔案
					string[] filesInFolder = Directory.GetFiles(filePath, "*.*", SearchOption.AllDirectories);
					Array.Resize(ref goodFile, goodFile.Length + filesInFolder.Length);
					foreach (string file in filesInFolder)
					{
						string ext = Path.GetExtension(file).ToLower();
						// The extension must match one of the listed ones whole, delimiters included.
						if (Strings.InStr("|.mp4|.mpg|.mpeg|.mkv|.avi|.mov|", "|" + ext + "|") > 0)
						{
							if (File.Exists(file))
							{
								goodSong++;
								goodFile[goodSong] = file;
							}
							else
							{
								badSong++;
							}
						}
						else
						{
							badSong++;
						}
					}
				}
				else
				{
					// 檔案：檢查副檔名
					string ext = Path.GetExtension(filePath).ToLower();
					// A file with no extension gives "||", which is not found in the list, so it
					// counts as bad.
					if (Strings.InStr("|.mp4|.mpg|.mpeg|.mkv|.avi|.mov|", "|" + ext + "|") == 0)
					{
						badSong++;
					}
					else if (!File.Exists(filePath))
					{
						badSong++;
					}
					else
					{
						goodSong++;
						goodFile[goodSong] = filePath;
					}
				}
			}
			
			// 有成功辨識的檔案，進入辨識結果模式
			if (goodSong > 0)
			{
				// The list is cleared and refilled with the add list only, so database rows leave
				// the screen until add mode ends.
				initInterface(1);
				
				// 讀取最大歌曲編號
				string newIDsql = "SELECT ID FROM qty_SongNew ORDER BY CAST(ID AS INTEGER) DESC LIMIT 1";
				var cmdNew = new SqliteCommand(newIDsql, Main.conn);
				var reader = cmdNew.ExecuteReader();
				long lastSongId = 0;
				if (reader.Read())
				{
					// Unlike lastSongID, no minimum digit count is applied here, so an empty
					// database gives new IDs starting at 1.
					lastSongId = Conversions.ToInteger(reader["ID"].ToString());
				}
				reader.Close();
				
				int fileCount = goodSong;
				goodSong = 0;
				// Any earlier add list is replaced by this drop's results.
				addSong = new SongData[fileCount + 1];
				
				// 處理每個檔案
				for (int i = 1; i <= fileCount; i++)
				{
					string file = goodFile[i];
					string filename = Path.GetFileName(file);
					string dir = Path.GetDirectoryName(file);
					
					// 以 "_"、"-" 或 "." 切割檔名，取得歌曲資訊
					string[] parseName = Path.GetFileNameWithoutExtension(file).Split(new char[] { '_', '-', '.' }, StringSplitOptions.RemoveEmptyEntries);
					// Only parts 1 to 4 are read, each through its own cmbB box; parts past the
					// fourth are ignored, and a box whose text matches no case leaves its part
					// unused.
					if (parseName.Length < 2)
					{
						// 檔名格式不對，無法辨識
						badSong++;
						continue;
					}
					
					goodSong++;
					string lang = "";
					string singer = "";
					int sex = 0;
					string title = "";
					
					// 根據方格選擇解析欄位
					switch (cmbB1.Text)
					{
						case "語系":
							lang = parseName[0].Trim();
							break;
						case "歌手":
							singer = parseName[0].Trim();
							break;
						case "性別":
							if (Strings.InStr(parseName[0].Trim(), "女") > 0)
								sex = 0;
							else if (Strings.InStr(parseName[0].Trim(), "男") > 0)
								sex = 1;
							else if (Strings.InStr(parseName[0].Trim(), "團") > 0)
								sex = 2;
							break;
						case "曲名":
							title = parseName[0].Trim();
							break;
					}
					
					switch (cmbB2.Text)
					{
						case "語系":
							lang = parseName[1].Trim();
							break;
						case "歌手":
							singer = parseName[1].Trim();
							break;
						case "性別":
							if (Strings.InStr(parseName[1].Trim(), "女") > 0)
								sex = 0;
							else if (Strings.InStr(parseName[1].Trim(), "男") > 0)
								sex = 1;
							else if (Strings.InStr(parseName[1].Trim(), "團") > 0)
								sex = 2;
							break;
						case "曲名":
							title = parseName[1].Trim();
							break;
					}
					
					if (parseName.Length > 2)
					{
						switch (cmbB3.Text)
						{
							case "語系":
								lang = parseName[2].Trim();
								break;
							case "歌手":
								singer = parseName[2].Trim();
								break;
							case "性別":
								if (Strings.InStr(parseName[2].Trim(), "女") > 0)
									sex = 0;
								else if (Strings.InStr(parseName[2].Trim(), "男") > 0)
									sex = 1;
								else if (Strings.InStr(parseName[2].Trim(), "團") > 0)
									sex = 2;
								break;
							case "曲名":
								title = parseName[2].Trim();
								break;
						}
					}
					
					if (parseName.Length > 3)
					{
						switch (cmbB4.Text)
						{
							case "語系":
								lang = parseName[3].Trim();
								break;
							case "歌手":
								singer = parseName[3].Trim();
								break;
							case "性別":
								if (Strings.InStr(parseName[3].Trim(), "女") > 0)
									sex = 0;
								else if (Strings.InStr(parseName[3].Trim(), "男") > 0)
									sex = 1;
								else if (Strings.InStr(parseName[3].Trim(), "團") > 0)
									sex = 2;
								break;
							case "曲名":
								title = parseName[3].Trim();
								break;
						}
					}
					
					// 加入 ListView 與暫存陣列
					var newItem = new ListViewItem("待編");
					newItem.SubItems.Add(lang);
					newItem.SubItems.Add(Main.CountTextWords(title).ToString());
					newItem.SubItems.Add(shortSex[sex]);
					newItem.SubItems.Add(singer.Replace("&", "、"));  // 顯示用所有歌手
					newItem.SubItems.Add(title);
					dbView.Items.Add(newItem);
					
					// The ID counts recognized songs only, so a skipped file leaves no gap.
					// Example: last ID 1000 with the second of three files rejected gives
					// 1001 and 1002.
					addSong[goodSong].ID = (lastSongId + goodSong).ToString();
					addSong[goodSong].Lang = lang;
					addSong[goodSong].SingerList = singer;
					addSong[goodSong].Sex = sex;
					// Singer 只取第一個歌手（用於資料庫）
					if (Strings.InStr(singer, "&") > 0)
					{
						singer = Strings.Mid(singer, 1, Strings.InStr(singer, "&") - 1);
					}
					addSong[goodSong].Singer = singer;
					addSong[goodSong].Word = Main.CountTextWords(title);
					// Every entry starts on the default channel chosen in cmbDefaultChannel.
					addSong[goodSong].Channel = cmbDefaultChannel.SelectedIndex + 1;
					
					// MV 關鍵字自動設為 MV 頻道
					if (Strings.InStr(title.ToUpper(), "(MV)") > 0)
					{
						addSong[goodSong].Channel = 3;
					}
					
					addSong[goodSong].Title = title;
					addSong[goodSong].dir = dir;
					addSong[goodSong].filename = filename;
					
					// A language that is not one of cmbType's items has no Song_Type to be stored as.
					if (title == "" | singer == "" | cmbType.Items.IndexOf(lang) < 0)
					{
						// Index goodSong - 1 is the item just added, since only recognized files
						// get rows.
						dbView.Items[goodSong - 1].ForeColor = Color.Red;
						addSong[goodSong].isOK = false;
					}
					else
					{
						addSong[goodSong].isOK = true;
					}
				}
				
				// Rejected names were added to badSong, so the status reports extension,
				// missing-file and name failures together.
				newCount = goodSong;
				labStatus.Text = string.Format("辨識結果：成功 {0} 首歌曲，失敗 {1} 首歌曲。", newCount, badSong);
				labShow.Text = string.Format("加歌區：{0} 首歌曲", newCount);
				// From here, list clicks and deletes act on addSong, and the save button stores
				// back into it.
				nowInAddMode = true;
				setBtnAddtoDB(true);
				clearEditArea();
				setEditMode(1);
			}
		}

		/// <summary>
		/// Empties every edit field and turns off save and delete; delete stays off until a song is
		/// picked again.
		/// </summary>
		public void clearEditArea()
		{
			txtID.Clear();
			txtTitle.Clear();
			txtSingerList.Clear();
			txtWord.Clear();
			cmbSex.Text = "";
			cmbType.Text = "";
			cmbChannel.Text = "";
			txtFilename.Clear();
			txtPath.Clear();
			labCheckFile.Text = "";
			setBtnDelete(false);
			setBtnSave(false);
		}

		private void btnDelete_Click(object sender, EventArgs e)
		{
			// 刪除加歌辨識結果的歌曲
			if (nowInAddMode)
			{
				if (Interaction.MsgBox("是否要由新增歌曲中移除這首歌?", MsgBoxStyle.YesNo, "確認移除") == MsgBoxResult.Yes)
				{
					// Entries after the removed one move down a slot, the freed last slot is reset
					// and newCount drops by one, so addSong keeps matching the list rows. IDs are
					// not renumbered: removing the second of 1001, 1002 and 1003 leaves 1001 and
					// 1003.
					int i = dbView.SelectedIndices[0] + 1;
					for (int j = i; j < newCount; j++)
						addSong[j] = addSong[j + 1];
					addSong[newCount] = new SongData();
					newCount -= 1;
					dbView.Items.Remove(dbView.SelectedItems[0]);
					labShow.Text = string.Format("加歌區：{0} 首歌曲", newCount);
					clearEditArea();
					labStatus.Text = "已成功移除歌曲。";
				}
			}
			// 刪除資料庫中的歌曲
			else if (Interaction.MsgBox("是否要刪除這首歌?", MsgBoxStyle.YesNo, "確認刪除") == MsgBoxResult.Yes)
			{
				// Deletes by the ID in the edit field and, on success, removes the selected row
				// from the list.
				string delKey = txtID.Text;
				string delSql = "DELETE FROM Tbl_Song WHERE Song_ID = @id";
				var delCmd = new SqliteCommand(delSql, Main.conn);
				delCmd.Parameters.AddWithValue("@id", delKey);
				if (delCmd.ExecuteNonQuery() > 0)
				{
					labStatus.Text = "已成功刪除歌曲。";
					dbView.Items.Remove(dbView.SelectedItems[0]);
					clearEditArea();
				}
				else
				{
					labStatus.Text = "刪除歌曲失敗。";
				}
			}
		}
		
		/// <summary>
		/// 取得歌名的注音（使用 Tbl_Spell）
		/// </summary>
		public string getJuyin(string Title)
		{
			// Runs one Tbl_Spell query per character and appends the first symbol of its reading;
			// characters with no row add nothing, so the result can be shorter than the title.
			string juyin = "";
			for (int i = 0; i < Title.Length; i++)
			{
				string word = Title.Substring(i, 1);
				string sql = "SELECT Spe_Juyin FROM Tbl_Spell WHERE Spe_CWord = @c";
				using (var cmd = new SqliteCommand(sql, Main.juyinConn))
				{
					cmd.Parameters.AddWithValue("@c", word);
					using (var reader = cmd.ExecuteReader())
					{
						if (reader.Read())
						{
							string juyinCode = reader["Spe_Juyin"].ToString();
							// Take first character only
							if (juyinCode.Length > 0)
							{
								juyin += juyinCode.Substring(0, 1);
							}
						}
					}
				}
			}
			return juyin;
		}
		
		/// <summary>
		/// 取得歌名第一个字的笔画数
		/// </summary>
		public int getStroke(string Title)
		{
			// Returns 0 for an empty title or for a first character missing from Tbl_Stroke.
			int stroke = 0;
			if (string.IsNullOrEmpty(Title))
			{
				return 0;
			}
			
			string firstChar = Title.Substring(0, 1);
			string sql = "SELECT Str_Stroke FROM Tbl_Stroke WHERE Str_CWord = @c";
			using (var cmd = new SqliteCommand(sql, Main.juyinConn))
			{
				cmd.Parameters.AddWithValue("@c", firstChar);
				using (var reader = cmd.ExecuteReader())
				{
					if (reader.Read())
					{
						stroke = Conversions.ToInteger(reader["Str_Stroke"].ToString());
					}
				}
			}
			return stroke;
		}
		
		/// <summary>
		/// 取得或建立歌手 ID
		/// </summary>
		public long getSingerID(string Singer, int Sex)
		{
			// Finds the singer in three steps: by name and sex, then by name alone, then by
			// inserting a new row; the first step that yields an ID ends the search.
			long singerId = 0;
			
			// 先查找是否存在該歌手
			string sql = "SELECT Singer_ID FROM Tbl_Singer WHERE Singer_Name = @name AND Singer_Sex = @sex";
			using (var cmd = new SqliteCommand(sql, Main.conn))
			{
				cmd.Parameters.AddWithValue("@name", Singer);
				cmd.Parameters.AddWithValue("@sex", Sex);
				using (var reader = cmd.ExecuteReader())
				{
					if (reader.Read())
					{
						singerId = Conversions.ToLong(reader["Singer_ID"].ToString());
					}
				}
			}
			
			// 如果沒找到，檢查是否存在相同名字但不同性別
			if (singerId == 0)
			{
				// When the name exists under another sex, the first such row's ID is reused and
				// its sex is rewritten, which changes that singer row for every song that points
				// to it.
				sql = "SELECT Singer_ID, Singer_Sex FROM Tbl_Singer WHERE Singer_Name = @name";
				using (var cmd = new SqliteCommand(sql, Main.conn))
				{
					cmd.Parameters.AddWithValue("@name", Singer);
					using (var reader = cmd.ExecuteReader())
					{
						if (reader.Read())
						{
							singerId = Conversions.ToLong(reader["Singer_ID"].ToString());
							// 如果性別不符，更新歌手
							if (reader["Singer_Sex"].ToString() != Sex.ToString())
							{
								string updateSql = "UPDATE Tbl_Singer SET Singer_Sex = @sex WHERE Singer_ID = @id";
								using (var updateCmd = new SqliteCommand(updateSql, Main.conn))
								{
									updateCmd.Parameters.AddWithValue("@sex", Sex);
									updateCmd.Parameters.AddWithValue("@id", singerId);
									updateCmd.ExecuteNonQuery();
								}
							}
						}
					}
				}
			}
			
			// 如果還是沒找到，創建新歌手（使用注音程式生成語音和筆劃）
			if (singerId == 0)
			{
				try
				{
					// A new singer's juyin and stroke come from the name, the same way they come
					// from song titles.
					string juyin = getJuyin(Singer);
					int stroke = getStroke(Singer);
					
					sql = "INSERT INTO Tbl_Singer (Singer_Name, Singer_Sex, Singer_Juyin, Singer_Stroke) VALUES (@name, @sex, @juyin, @stroke)";
					using (var cmd = new SqliteCommand(sql, Main.conn))
					{
						cmd.Parameters.AddWithValue("@name", Singer);
						cmd.Parameters.AddWithValue("@sex", Sex);
						cmd.Parameters.AddWithValue("@juyin", juyin);
						cmd.Parameters.AddWithValue("@stroke", stroke);
						if (cmd.ExecuteNonQuery() > 0)
						{
							// 取得剛插入的 ID
							using (var idCmd = new SqliteCommand("SELECT last_insert_rowid()", Main.conn))
							{
								// last_insert_rowid gives the rowid of the row just inserted on
								// this connection.
								singerId = Conversions.ToLong(idCmd.ExecuteScalar());
							}
						}
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show("新增歌手失敗：" + ex.Message, "錯誤", MessageBoxButtons.OK, MessageBoxIcon.Error);
					// Returning 0 tells callers the singer could not be stored; an insert that
					// changes no row also leaves 0, but shows no message.
					return 0;
				}
			}
			
			return singerId;
		}
		
		/// <summary>
		/// 取得最後一首歌曲的 ID
		/// </summary>
		public long lastSongID()
		{
			// Returns the largest numeric ID raised to at least 10^(songIDDigits - 1); with
			// songIDDigits 5 and a last ID of 523, or no songs, it returns 10000.
			string sql = "SELECT ID FROM qty_SongNew ORDER BY CAST(ID AS INTEGER) DESC LIMIT 1";
			long lastID = 0;
			
			using (var cmd = new SqliteCommand(sql, Main.conn))
			{
				using (var reader = cmd.ExecuteReader())
				{
					if (reader.Read())
					{
						string idStr = reader["ID"].ToString();
						// A last ID that is not numeric counts as 0 and so yields the minimum.
						if (Versioned.IsNumeric(idStr))
						{
							lastID = Conversions.ToLong(idStr);
						}
					}
				}
			}
			
			// 確保 ID 至少有 songIDDigits 位數
			long minID = (long)Math.Pow(10, Main.songIDDigits - 1);
			if (lastID < minID)
			{
				return (long)Math.Round(Math.Pow(10, Main.songIDDigits - 1));
			}
			
			return lastID;
		}

		/// <summary>
		/// 點選清單：資料庫歌曲讀入編輯區，加歌模式則讀入辨識結果
		/// </summary>
		private void dbView_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The event also fires when the selection is cleared; with nothing selected there is
			// nothing to load.
			if (dbView.SelectedItems.Count == 0)
			{
				return;
			}
			if (!nowInAddMode)
			{
				// The first column holds the song ID.
				getData(dbView.SelectedItems[0].Text);
				return;
			}
			// Row n - 1 of the list is slot n of addSong.
			int serial = dbView.SelectedIndices[0] + 1;
			isFilling = true;
			txtID.Text = addSong[serial].ID;
			txtTitle.Text = addSong[serial].Title;
			txtSingerList.Text = addSong[serial].SingerList.Replace("&", "、");
			txtWord.Text = addSong[serial].Word.ToString();
			cmbSex.SelectedIndex = addSong[serial].Sex;
			// A language not among cmbType's items gives index -1, which leaves no type selected.
			cmbType.SelectedIndex = cmbType.Items.IndexOf(addSong[serial].Lang);
			cmbChannel.SelectedIndex = addSong[serial].Channel - 1;
			txtFilename.Text = addSong[serial].filename;
			txtPath.Text = addSong[serial].dir;
			// Remembers the slot so storeBack writes to the same entry.
			labNewID.Text = serial.ToString();
			setEditMode(1);
			setBtnSave(false);
			setBtnDelete(true);
			isEdit = false;
			isFilling = false;
		}

		private void editField_Changed(object sender, EventArgs e)
		{
			// Any change made while isFilling is false counts as a user edit and enables saving.
			if (!isFilling)
			{
				isEdit = true;
				setBtnSave(true);
			}
		}

		private void btnNew_Click(object sender, EventArgs e)
		{
			clearEditArea();
			long lastID = lastSongID();
			// The add list's songs already hold the IDs after the database's last one.
			if (nowInAddMode & newCount > 0)
			{
				lastID = Math.Max(lastID, Conversions.ToLong(addSong[newCount].ID));
			}
			// Example: a database whose last ID is 10020 and an add list ending at 10025 gives
			// 10026.
			txtID.Text = (lastID + 1).ToString();
			// Mode 2 makes the save button insert instead of update.
			setEditMode(2);
		}

		/// <summary>
		/// 新增歌曲：編輯區存成新的一筆
		/// </summary>
		public void addNewSong()
		{
			// A song saved with no sex, language or channel chosen could no longer be listed or shown.
			if (cmbSex.SelectedIndex < 0 | cmbType.SelectedIndex < 0 | cmbChannel.SelectedIndex < 0)
			{
				labStatus.Text = "請選擇性別、語系與聲道。";
				return;
			}
			string singer = txtSingerList.Text;
			if (Strings.InStr(singer, "&") > 0)
			{
				singer = Strings.Mid(singer, 1, Strings.InStr(singer, "&") - 1);
			}
			// insertSong returns the number of rows inserted, or 0 when the singer could not be
			// stored.
			if (insertSong(txtID.Text, txtTitle.Text, singer, txtSingerList.Text.Replace("&", "、"), cmbSex.SelectedIndex, txtWord.Text, cmbType.SelectedIndex + 1, cmbChannel.SelectedIndex + 1, txtFilename.Text, txtPath.Text) > 0)
			{
				labStatus.Text = "新增成功";
			}
			setBtnSave(false);
			isEdit = false;
			// Mode 0 follows the insert, so a later save updates by the ID in txtID rather than
			// inserting again.
			setEditMode(0);
			// The add list stays on screen until it is added to the database.
			if (!nowInAddMode)
			{
				initInterface(0);
			}
		}

		/// <summary>
		/// 寫入一首新歌到 Tbl_Song（歌手、注音、筆劃同 saveData）
		/// </summary>
		public int insertSong(string id, string title, string singer, string singerList, int sex, string word, int type, int channel, string filename, string path)
		{
			// The singer is resolved or created first, and a result of 0 means nothing is
			// inserted; the checked cast throws OverflowException for a singer ID above
			// int.MaxValue.
			int singerId = checked((int)getSingerID(singer, sex));
			if (singerId == 0)
			{
				return 0;
			}
			string newSql = "INSERT INTO Tbl_Song (Song_ID, Song_Title, Song_Singer, Song_SingerList, Song_Word, Song_Type, Song_Channel, Song_Filename, Song_Path, Song_Juyin, Song_Stroke) VALUES (@id, @title, @singer, @singerList, @word, @type, @channel, @filename, @path, @juyin, @stroke)";
			using (var cmd = new SqliteCommand(newSql, Main.conn))
			{
				cmd.Parameters.AddWithValue("@id", id);
				cmd.Parameters.AddWithValue("@title", title);
				cmd.Parameters.AddWithValue("@singer", singerId);
				cmd.Parameters.AddWithValue("@singerList", singerList);
				cmd.Parameters.AddWithValue("@word", word);
				cmd.Parameters.AddWithValue("@type", type);
				cmd.Parameters.AddWithValue("@channel", channel);
				cmd.Parameters.AddWithValue("@filename", filename);
				cmd.Parameters.AddWithValue("@path", path);
				// Juyin and stroke come from the title, as in saveData.
				cmd.Parameters.AddWithValue("@juyin", getJuyin(title));
				cmd.Parameters.AddWithValue("@stroke", getStroke(title));
				return cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// 辨識正確的加歌結果寫入資料庫
		/// </summary>
		private void btnAddtoDB_Click(object sender, EventArgs e)
		{
			// Only entries marked OK are inserted, with the IDs given at the drop; entries not OK
			// are dropped when add mode ends, since newCount is reset.
			int added = 0;
			for (int i = 1; i <= newCount; i++)
			{
				if (addSong[i].isOK)
				{
					// The type is the language's 1-based position among cmbType's items.
					added += insertSong(addSong[i].ID, addSong[i].Title, addSong[i].Singer, addSong[i].SingerList.Replace("&", "、"), addSong[i].Sex, addSong[i].Word.ToString(), cmbType.Items.IndexOf(addSong[i].Lang) + 1, addSong[i].Channel, addSong[i].filename, addSong[i].dir);
				}
			}
			nowInAddMode = false;
			newCount = 0;
			setBtnAddtoDB(false);
			clearEditArea();
			setEditMode(0);
			// Reloading the database list ends add mode on screen as well.
			initInterface(0);
			labStatus.Text = string.Format("已加入 {0} 首歌曲到資料庫。", added);
		}
	}
}
