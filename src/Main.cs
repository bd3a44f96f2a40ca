/*
 * Opens the song database and the spelling-and-stroke database as SQLite files, creating their
 * tables and the qty_SongNew view when missing, and keeps both open connections in static fields.
 * openDatabases must run before any code uses conn or juyinConn, which stay null until then.
 * CountTextWords is a standalone helper for a title's word count.
 */
using System;
using System.IO;
using Microsoft.Data.Sqlite;
namespace GalraVia
{
	public static class Main
	{
		public static SqliteConnection conn;
		public static SqliteConnection juyinConn;
		// 歌曲編號的位數
		public static int songIDDigits = 5;

		// 歌曲資料庫：歌曲、歌手，以及清單用的 qty_SongNew
		private const string songSchema = @"
CREATE TABLE IF NOT EXISTS Tbl_Song (Song_ID TEXT PRIMARY KEY, Song_Title TEXT, Song_Singer INTEGER, Song_SingerList TEXT, Song_Word INTEGER, Song_Type INTEGER, Song_Channel INTEGER, Song_Filename TEXT, Song_Path TEXT, Song_Juyin TEXT, Song_Stroke INTEGER);
CREATE TABLE IF NOT EXISTS Tbl_Singer (Singer_ID INTEGER PRIMARY KEY, Singer_Name TEXT, Singer_Sex INTEGER, Singer_Juyin TEXT, Singer_Stroke INTEGER);
CREATE VIEW IF NOT EXISTS qty_SongNew AS SELECT Song_ID AS ID, Song_Title AS Title, Song_SingerList AS SingerList, Song_Word AS Word, Singer_Sex AS Sex, Song_Type AS TypeID, Song_Channel AS Channel, Song_Filename AS Filename, Song_Path AS Path FROM Tbl_Song JOIN Tbl_Singer ON Singer_ID = Song_Singer;";
		// 注音與筆劃資料庫
		private const string juyinSchema = @"
CREATE TABLE IF NOT EXISTS Tbl_Spell (Spe_CWord TEXT, Spe_Juyin TEXT);
CREATE TABLE IF NOT EXISTS Tbl_Stroke (Str_CWord TEXT, Str_Stroke INTEGER);";

		public static void openDatabases(string songFile, string juyinFile)
		{
			conn = openDatabase(songFile, songSchema);
			juyinConn = openDatabase(juyinFile, juyinSchema);
		}

		private static SqliteConnection openDatabase(string file, string schema)
		{
			// A relative name resolves against the program folder, while an absolute path, as the
			// tests pass, comes back unchanged from Path.Combine.
			var db = new SqliteConnection("Data Source=" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file));
			db.Open();
			using (var cmd = new SqliteCommand(schema, db))
			{
				cmd.ExecuteNonQuery();
			}
			return db;
		}

		/// <summary>
		/// 計算歌名字數：每個中日韓文字算一字，連續的英文字母或數字算一字
		/// </summary>
		public static int CountTextWords(string text)
		{
			int count = 0;
			bool inWord = false;
			foreach (char c in text)
			{
				// Letters or digits below 0x2E80 join a run that is counted once. Any other
				// letter, such as a CJK character, counts alone and ends the run, as punctuation
				// and spaces do. For "Love Song 情歌" that gives Love 1, Song 1, 情 1 and 歌 1, so 4.
				if (c < 0x2E80 && char.IsLetterOrDigit(c))
				{
					if (!inWord)
					{
						count++;
					}
					inWord = true;
				}
				else
				{
					inWord = false;
					if (char.IsLetter(c))
					{
						count++;
					}
				}
			}
			return count;
		}
	}
}
