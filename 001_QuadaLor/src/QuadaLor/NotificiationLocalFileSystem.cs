using System.IO;
using UnityEngine;

namespace QuadaLor
{
	/// <summary>
	/// Plain text files for the notification manager: one folder per pack under
	/// persistentDataPath, one file per name, key and user. LoadFile gives "" when nothing is saved.
	/// </summary>
	public static class NotificiationLocalFileSystem
	{
		public static void FileSetup(string pack)
		{
			Directory.CreateDirectory(PackPath(pack));
		}

		public static void SaveFile(string pack, string name, string key, string text, string userId)
		{
			FileSetup(pack);
			File.WriteAllText(FilePath(pack, name, key, userId), text);
		}

		public static string LoadFile(string pack, string name, string key, string userId)
		{
			string path = FilePath(pack, name, key, userId);
			return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
		}

		static string PackPath(string pack)
		{
			return Path.Combine(Application.persistentDataPath, pack);
		}

		static string FilePath(string pack, string name, string key, string userId)
		{
			return Path.Combine(PackPath(pack), name + "_" + key + "_" + userId + ".txt");
		}
	}
}
