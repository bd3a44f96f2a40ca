/*
 * xUnit tests that drive Form1 through its real controls. Each test opens fresh song and spelling
 * databases in its own temp folder through Main.openDatabases, seeds rows and shows the form. It
 * then clicks buttons, selects rows or simulates drops, and checks the list, the edit fields, the
 * status text and the stored rows. Main holds the connections in static fields, so the constructor
 * opens them and Dispose closes them for every test.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Data.Sqlite;
using Xunit;
namespace GalraVia.Tests
{
	// 每個測試用暫存資料夾裡新的歌曲與注音資料庫，經由程式本身的開啟流程
	public class Form1Tests : IDisposable
	{
		/// <summary>
		/// A new GUID-named folder per test instance keeps tests from sharing database files.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		private Form1 form;

		public Form1Tests()
		{
			Directory.CreateDirectory(dir);
			Main.openDatabases(Path.Combine(dir, "Song.db"), Path.Combine(dir, "Juyin.db"));
			// Seeds spellings for 新 and 歌 and a stroke count of 13 for 新. The saving tests expect
			// Song_Juyin ㄒㄍ and Song_Stroke 13 for the title 新歌.
			query(Main.juyinConn, "INSERT INTO Tbl_Spell VALUES (@p0, @p1), (@p2, @p3); INSERT INTO Tbl_Stroke VALUES (@p0, @p4)", "新", "ㄒㄧㄣ", "歌", "ㄍㄜ", 13);
		}

		public void Dispose()
		{
			form?.Close();
			// The connections are closed before deleting the folder because the database files are
			// inside it.
			Main.conn.Close();
			Main.juyinConn.Close();
			Directory.Delete(dir, true);
		}

		private static object query(SqliteConnection db, string text, params object[] values)
		{
			using (var cmd = new SqliteCommand(text, db))
			{
				for (int i = 0; i < values.Length; i++)
				{
					cmd.Parameters.AddWithValue("@p" + i, values[i]);
				}
				return cmd.ExecuteScalar();
			}
		}

		// 三首歌：本機檔案存在、本機檔案不存在、雲端
		private void seedSongs()
		{
			// Singer 1 has sex code 0 and singer 2 has code 2, shown as 女 and 團, the first and
			// third cmbSex entries. Song 10002 has Song_Type 5 and Song_Channel 3, shown as 英語 and
			// MV, the fifth and third entries, so those two codes are one-based.
			query(Main.conn, "INSERT INTO Tbl_Singer VALUES (1, @p0, 0, '', 0), (2, @p1, 2, '', 0)", "歌手甲", "樂團乙");
			query(Main.conn, "INSERT INTO Tbl_Song (Song_ID, Song_Title, Song_Singer, Song_SingerList, Song_Word, Song_Type, Song_Channel, Song_Filename, Song_Path) VALUES ('10001', @p0, 1, @p1, 4, 1, 1, 'a.mp4', @p2), ('10002', 'Love Song', 2, @p3, 2, 5, 3, 'b.mp4', @p2), ('10003', @p4, 1, @p1, 2, 1, 1, 'x', @p5)",
				"第一首歌", "歌手甲", dir, "樂團乙、歌手甲", "雲端", "https://www.youtube.com/watch?v=x");
			// Only a.mp4 is written, so 10001's file exists and 10002's b.mp4 does not, while
			// 10003's path is a web address. The selection test expects green, red and blue for
			// them.
			File.WriteAllText(Path.Combine(dir, "a.mp4"), "");
		}

		private void start()
		{
			form = new Form1();
			form.Show();
		}

		private string[] row(int index)
		{
			var item = form.dbView.Items[index];
			var texts = new string[item.SubItems.Count];
			for (int i = 0; i < texts.Length; i++)
			{
				texts[i] = item.SubItems[i].Text;
			}
			return texts;
		}

		private void select(int index)
		{
			form.dbView.Items[index].Selected = true;
		}

		// 下一個 Yes/No 問題回答 Yes
		private static void answerYes()
		{
			// Must be started before the click that asks, because that click does not return until
			// the modal form closes. The timer still ticks inside the modal message loop, and
			// setting DialogResult on the first modal form found closes it with Yes.
			var timer = new Timer { Interval = 50 };
			timer.Tick += (s, e) =>
			{
				foreach (Form f in Application.OpenForms)
				{
					if (f.Modal)
					{
						timer.Stop();
						f.DialogResult = DialogResult.Yes;
						break;
					}
				}
			};
			timer.Start();
		}

		// 拖放：兩個可辨識的檔名、一個只有一段的檔名，以及放著兩個非影音檔的資料夾
		private DragEventArgs drop()
		{
			seedSongs();
			start();
			// Setting Text on these drop-down lists picks the matching entry, so filename segments
			// read as singer, title, language and sex.
			form.cmbB1.Text = "歌手";
			form.cmbB2.Text = "曲名";
			form.cmbB3.Text = "語系";
			form.cmbB4.Text = "性別";
			string sub = Directory.CreateDirectory(Path.Combine(dir, "sub")).FullName;
			string[] names = {"歌手甲&歌手乙_Love Song 情歌_國語_男.mp4", "單名.mp4", "歌手丙_舞曲(MV)_華語.MKV", Path.Combine("sub", "歌手丁_說明"), Path.Combine("sub", "歌手丁_片段.mp")};
			foreach (string name in names)
			{
				File.WriteAllText(Path.Combine(dir, name), "");
			}
			return drop(Path.Combine(dir, names[0]), Path.Combine(dir, names[1]), Path.Combine(dir, names[2]), sub);
		}

		private DragEventArgs drop(params string[] paths)
		{
			var e = new DragEventArgs(new DataObject(DataFormats.FileDrop, paths), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
			// Both handlers are protected, so reflection raises them with one args object, and the
			// Effect set on enter is what the caller sees.
			typeof(Control).GetMethod("OnDragEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form.dragArea, new object[] {e});
			typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form.dragArea, new object[] {e});
			return e;
		}

		[Fact]
		public void StartListsEverySong()
		{
			seedSongs();
			start();
			Assert.Equal(3, form.dbView.Items.Count);
			Assert.Equal(new[] {"10002", "英語", "2", "團", "樂團乙、歌手甲", "Love Song"}, row(1));
		}

		[Fact]
		public void PickingASongFillsTheEditAreaAndChecksItsFile()
		{
			seedSongs();
			start();
			select(0);
			Assert.Equal(Color.Green, form.labCheckFile.ForeColor);
			Assert.Equal("第一首歌", form.txtTitle.Text);
			Assert.False(form.btnSave.Enabled);
			select(1);
			Assert.Equal(Color.Red, form.labCheckFile.ForeColor);
			Assert.Equal("樂團乙&歌手甲", form.txtSingerList.Text);
			Assert.Equal("MV", form.cmbChannel.Text);
			select(2);
			Assert.Equal(Color.Blue, form.labCheckFile.ForeColor);
		}

		[Fact]
		public void SavingASongUpdatesItAndCreatesOrResexesTheSinger()
		{
			seedSongs();
			start();
			select(0);
			// 在編號欄打字不會換掉要更新的歌曲
			var key = Message.Create(form.txtID.Handle, 0x102, (IntPtr)'2', IntPtr.Zero);
			typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form.txtID, new object[] {key});
			Assert.Equal("10001", form.txtID.Text);
			form.txtTitle.Text = "新歌";
			form.txtSingerList.Text = "新人&歌手甲";
			form.cmbSex.SelectedIndex = 1;
			Assert.True(form.btnSave.Enabled);
			form.btnSave.PerformClick();
			Assert.Equal("新人、歌手甲", query(Main.conn, "SELECT Song_SingerList FROM Tbl_Song WHERE Song_Title = @p0 AND Song_Juyin = @p1 AND Song_Stroke = 13 AND Song_ID = '10001'", "新歌", "ㄒㄍ"));
			Assert.Equal(1L, query(Main.conn, "SELECT Singer_Sex FROM Tbl_Singer JOIN Tbl_Song ON Song_Singer = Singer_ID WHERE Singer_Name = @p0", "新人"));
			select(1);
			form.cmbSex.SelectedIndex = 1;
			form.btnSave.PerformClick();
			// Saving 10002 with cmbSex index 1 changes existing singer 2 from code 2 to 1 instead
			// of adding a singer.
			Assert.Equal(1L, query(Main.conn, "SELECT Singer_Sex FROM Tbl_Singer JOIN Tbl_Song ON Song_Singer = Singer_ID WHERE Singer_ID = 2 AND Song_ID = '10002'"));
		}

		[Fact]
		public void DeletingASongAfterYesRemovesIt()
		{
			seedSongs();
			start();
			select(0);
			answerYes();
			form.btnDelete.PerformClick();
			Assert.Equal(0L, query(Main.conn, "SELECT COUNT(*) FROM Tbl_Song WHERE Song_ID = '10001'"));
			Assert.Equal(2, form.dbView.Items.Count);
		}

		[Fact]
		public void NewSongTakesTheNextIdAndIsInserted()
		{
			seedSongs();
			start();
			form.btnNew.PerformClick();
			// The next ID is the highest stored ID plus one, so 10003 + 1 = 10004.
			Assert.Equal("10004", form.txtID.Text);
			form.txtTitle.Text = "新歌";
			form.txtSingerList.Text = "歌手甲&樂團乙";
			form.txtWord.Text = "2";
			// Sex, language and channel are still unset, so this save must not insert, and the
			// count stays 3.
			form.btnSave.PerformClick();
			Assert.Equal(3L, query(Main.conn, "SELECT COUNT(*) FROM Tbl_Song"));
			form.cmbSex.SelectedIndex = 0;
			form.cmbType.SelectedIndex = 1;
			form.cmbChannel.SelectedIndex = 0;
			form.btnSave.PerformClick();
			// cmbType index 1 is stored as type 2, and Song_Singer 1 is the existing row for the
			// first listed singer.
			Assert.Equal("歌手甲、樂團乙", query(Main.conn, "SELECT Song_SingerList FROM Tbl_Song WHERE Song_ID = '10004' AND Song_Title = @p0 AND Song_Singer = 1 AND Song_Type = 2 AND Song_Juyin = @p1", "新歌", "ㄒㄍ"));
			Assert.Equal(4, form.dbView.Items.Count);
		}

		[Fact]
		public void NewSongInAnEmptyDatabaseStartsAtSongIDDigits()
		{
			start();
			form.btnNew.PerformClick();
			// With no songs the first ID is 10001, five digits as songIDDigits sets.
			Assert.Equal("10001", form.txtID.Text);
		}

		[Fact]
		public void DropRecognizesVideoNamesIntoTheChosenFields()
		{
			Assert.Equal(DragDropEffects.Copy, drop().Effect);
			Assert.Equal("辨識結果：成功 2 首歌曲，失敗 3 首歌曲。", form.labStatus.Text);
			// CountTextWords gives the word count 4 from "Love Song 情歌". The ID column shows 待編,
			// while selecting rows 0 and 1 shows 10004 and 10005.
			Assert.Equal(new[] {"待編", "國語", "4", "男", "歌手甲、歌手乙", "Love Song 情歌"}, row(0));
			Assert.NotEqual(Color.Red, form.dbView.Items[0].ForeColor);
			Assert.Equal(Color.Red, form.dbView.Items[1].ForeColor);
			Assert.True(form.btnAddtoDB.Enabled);
			select(0);
			Assert.Equal("10004", form.txtID.Text);
			Assert.Equal("歌手甲、歌手乙", form.txtSingerList.Text);
			select(1);
			Assert.Equal("10005", form.txtID.Text);
			Assert.Equal("MV", form.cmbChannel.Text);
			Assert.Equal("2", form.labNewID.Text);
		}

		[Fact]
		public void DropOfMoreThan2000VideosListsThemAll()
		{
			start();
			string many = Directory.CreateDirectory(Path.Combine(dir, "many")).FullName;
			for (int i = 1; i <= 2001; i++)
			{
				// These names match the default segment order 語系, 歌手, 性別, 曲名, so all 2001 files
				// are expected to be recognized.
				File.WriteAllText(Path.Combine(many, "國語_歌手_女_歌" + i + ".mp4"), "");
			}
			drop(many);
			Assert.Equal("辨識結果：成功 2001 首歌曲，失敗 0 首歌曲。", form.labStatus.Text);
			Assert.Equal(2001, form.dbView.Items.Count);
		}

		[Fact]
		public void CorrectedSongIsStoredBackWithItsFirstSinger()
		{
			drop();
			select(1);
			form.txtSingerList.Text = "歌手丙、歌手丁";
			form.btnSave.PerformClick();
			// The row stays red after this save and turns normal only after a language is chosen
			// and saved.
			Assert.Equal(Color.Red, form.dbView.Items[1].ForeColor);
			form.cmbType.SelectedIndex = 1;
			form.btnSave.PerformClick();
			// The word count 3 for 舞曲(MV) is 舞 1, 曲 1 and the run MV 1.
			Assert.Equal(new[] {"10005", "台語", "3", "女", "歌手丙&歌手丁", "舞曲(MV)"}, row(1));
			Assert.NotEqual(Color.Red, form.dbView.Items[1].ForeColor);
			select(0);
			form.txtSingerList.Text = "歌手戊&歌手己";
			form.btnSave.PerformClick();
			form.btnAddtoDB.PerformClick();
			Assert.Equal("歌手戊、歌手己", query(Main.conn, "SELECT Song_SingerList FROM Tbl_Song JOIN Tbl_Singer ON Song_Singer = Singer_ID WHERE Song_ID = '10004' AND Singer_Name = @p0", "歌手戊"));
			Assert.Equal("歌手丙、歌手丁", query(Main.conn, "SELECT Song_SingerList FROM Tbl_Song JOIN Tbl_Singer ON Song_Singer = Singer_ID WHERE Song_ID = '10005' AND Song_Type = 2 AND Song_Channel = 3 AND Singer_Name = @p0", "歌手丙"));
		}

		[Fact]
		public void RemovingARecognizedSongKeepsTheRestAligned()
		{
			drop();
			select(0);
			answerYes();
			form.btnDelete.PerformClick();
			Assert.Single(form.dbView.Items);
			select(0);
			Assert.Equal("舞曲(MV)", form.txtTitle.Text);
			Assert.Equal("10005", form.txtID.Text);
		}

		[Fact]
		public void AddToDatabaseWritesOnlyTheGoodSongs()
		{
			drop();
			form.btnNew.PerformClick();
			form.txtTitle.Text = "新歌";
			form.txtSingerList.Text = "歌手甲";
			form.cmbSex.SelectedIndex = 0;
			form.cmbType.SelectedIndex = 0;
			form.cmbChannel.SelectedIndex = 0;
			form.btnSave.PerformClick();
			Assert.Equal(2, form.dbView.Items.Count);
			form.btnAddtoDB.PerformClick();
			Assert.Equal("歌手甲、歌手乙", query(Main.conn, "SELECT Song_SingerList FROM Tbl_Song WHERE Song_ID = '10004' AND Song_Singer = 1 AND Song_Type = 1 AND Song_Channel = 1 AND Song_Word = 4 AND Song_Path = @p0", dir));
			Assert.Equal(1L, query(Main.conn, "SELECT Singer_Sex FROM Tbl_Singer WHERE Singer_ID = 1"));
			Assert.Equal(0L, query(Main.conn, "SELECT COUNT(*) FROM Tbl_Song WHERE Song_ID = '10005'"));
			Assert.Equal("已加入 1 首歌曲到資料庫。", form.labStatus.Text);
			Assert.Equal(5, form.dbView.Items.Count);
		}
	}
}
