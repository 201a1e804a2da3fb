using System;
using System.IO;

public static class FilePaths {
	public static string getFolderPath(string relativePath) {
		// Path.Combine drops the Documents part when relativePath is absolute; GetFullPath
		// resolves any "..".
		return System.IO.Path.GetFullPath(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "/Parkitect/", relativePath));
	}
}
