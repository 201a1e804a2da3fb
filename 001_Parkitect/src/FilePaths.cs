using System;
using System.IO;

public static class FilePaths {
	public static string getFolderPath(string relativePath) {
		return Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Parkitect/", relativePath));
	}
}
