/*
 * Static file helpers that check whether a file exists (with a log line), read a whole file as
 * text, and write text after creating its directory. ImportStringData and ExportStringData chain
 * these for string data.
 */
using UnityEngine;
using System.IO;

namespace Caldavo {
	public class MFileIO {
		public MFileIO() {
		}

		public static bool DoesFileExist(string filePath) {
			FileInfo fileInfo = new FileInfo(filePath);
			if (fileInfo.Exists) {
				Debug.Log("Reading the file \"" + filePath + "\"");
				return true;
			}
			else {
				Debug.LogWarning("The file \"" + filePath + "\" does not exist!");
				return false;
			}

		}

		public static void ExportStringData(string filename, string data, string defaultPath) {
			// defaultPath is joined with no separator added, so for example "Out/" and "log" give
			// "Out/log_" plus MTimer.DateStamp plus ".csv".
			filename = filename + "_" + MTimer.DateStamp;
			string path = defaultPath;
			path += filename + ".csv";
			WriteStream(path, data);
		}

		public static void SaveFilePanel(ref string filename, ref string path, string extension = "", string defaultPath = "Assets/Audio/Caldavo", string customTitle = "Save File") {
		}


		public static string ImportStringData(string filePath) {
			// An empty path or a missing file yields null instead of being read.
			if (string.Empty != filePath) {
				if (DoesFileExist(filePath)) {
					return ReadStream(filePath);
				}

			}
			return null;
		}
		public static string ReadStream(string path) {

			using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
				using (StreamReader reader = new StreamReader(stream)) {
					return reader.ReadToEnd();
				}
			}

		}

		public static void WriteStream(string path, string output) {
			if (path == string.Empty) {
				return;
			}
			EnsurePath(path);
			// FileMode.Create replaces the contents of any existing file.
			using (FileStream fileStream = new FileStream(path, FileMode.Create)) {
				using (StreamWriter writer = new StreamWriter(fileStream)) {
					writer.Write(output);
				}
			}
		}

		public static string EnsurePath(string path, string folder = "") {
			// With the default empty folder, Path.Combine returns the file's own directory;
			// CreateDirectory does nothing if that directory already exists.
			string directory = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), folder);
			Directory.CreateDirectory(directory);
			return directory;
		}

	}
}
