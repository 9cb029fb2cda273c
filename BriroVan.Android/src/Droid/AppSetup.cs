/*
 * Gives the app a writable path to its SQLite database. GetLocalFilePath builds SPB.sqlite under
 * the documents folder and, if the file is not there yet, first copies the bundled asset of that
 * name. SetupDB only writes a log line.
 */
using System;
using System.IO;
using Xamarin.Forms;
using BriroVan.Interfaces;
using Android.Content.PM;
using Xamarin.Essentials;
using Android.Content;
using Android.Graphics;

namespace BriroVan.Droid
{
	public class AppSetup : IAppSetup
	{
		string dbname;
		string dbtype;

		public AppSetup()
		{
			dbname = "SPB";
			dbtype = ".sqlite";
		}

		public void SetupDB()
		{
			Console.WriteLine("--SETUPDB-- DROID --");
		}

		public string GetLocalFilePath()
		{
			// The database has to be copied to this folder within
			// the app sand box, before it will work
			string docFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
			string path = Path.Combine(docFolder, dbname + dbtype);

			CopyDatabaseIfNotExists(path);

			return path;
		}

		void CopyDatabaseIfNotExists(string dbPath)
		{
			// An existing file is kept as it is, so later calls never overwrite data the app has
			// written.
			if (!File.Exists(dbPath))
			{
				using (BinaryReader br = new BinaryReader(Android.App.Application.Context.Assets.Open(dbname + dbtype)))
				{
					using (BinaryWriter bw = new BinaryWriter(new FileStream(dbPath, FileMode.Create)))
					{
						byte[] buffer = new byte[2048];
						int length = 0;
						// Read returns 0 only at the end of the asset, and each pass writes just
						// the bytes read.
						while ((length = br.Read(buffer, 0, buffer.Length)) > 0)
						{
							bw.Write(buffer, 0, length);
						}
						return;
					}
				}
			}
		}
	}
}
