using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Data.Sqlite;
using Xunit;
namespace GalraVia.Tests
{
	// 每個測試用暫存資料夾裡新的歌曲與注音資料庫，經由程式本身的開啟流程
	public class Form1Tests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
		private Form1 form;

		public Form1Tests()
		{
			Directory.CreateDirectory(dir);
			Main.openDatabases(Path.Combine(dir, "Song.db"), Path.Combine(dir, "Juyin.db"));
			query(Main.juyinConn, "INSERT INTO Tbl_Spell VALUES (@p0, @p1), (@p2, @p3); INSERT INTO Tbl_Stroke VALUES (@p0, @p4)", "新", "ㄒㄧㄣ", "歌", "ㄍㄜ", 13);
		}

		public void Dispose()
		{
			form?.Close();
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
			query(Main.conn, "INSERT INTO Tbl_Singer VALUES (1, @p0, 0, '', 0), (2, @p1, 2, '', 0)", "歌手甲", "樂團乙");
			query(Main.conn, "INSERT INTO Tbl_Song (Song_ID, Song_Title, Song_Singer, Song_SingerList, Song_Word, Song_Type, Song_Channel, Song_Filename, Song_Path) VALUES ('10001', @p0, 1, @p1, 4, 1, 1, 'a.mp4', @p2), ('10002', 'Love Song', 2, @p3, 2, 5, 3, 'b.mp4', @p2), ('10003', @p4, 1, @p1, 2, 1, 1, 'x', @p5)",
				"第一首歌", "歌手甲", dir, "樂團乙、歌手甲", "雲端", "https://www.youtube.com/watch?v=x");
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

		[Fact]
		public void J1_StartListsEverySong()
		{
			seedSongs();
			start();
			Assert.Equal(3, form.dbView.Items.Count);
			Assert.Equal(new[] {"10002", "英語", "2", "團", "樂團乙、歌手甲", "Love Song"}, row(1));
		}
	}
}
