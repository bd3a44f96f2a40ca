/*
 * Opens the two databases named by the SongDB and JuyinDB app settings, then runs Form1.
 */
using System;
using System.Configuration;
using System.Windows.Forms;
namespace GalraVia
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			// 開啟 App.config 指定的歌曲資料庫與注音資料庫
			GalraVia.Main.openDatabases(ConfigurationManager.AppSettings["SongDB"], ConfigurationManager.AppSettings["JuyinDB"]);
			Application.EnableVisualStyles();
			Application.Run(new Form1());
		}
	}
}
