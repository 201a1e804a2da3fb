// Part of the stand-in for the Unity engine: PlayerPrefs, kept in a file under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    // The file PlayerPrefs.txt is written by Save and when the application quits.
    public class PlayerPrefs
    {
        private static Dictionary<string, object> values;

        /// <summary>
        /// Unity keeps PlayerPrefs in a store that depends on the platform, such as the registry on
        /// Windows. This stub keeps them in a text file under Application.persistentDataPath
        /// instead.
        /// </summary>
        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
        }

        // one line a key: type letter (i, f, s), key and value, the strings escaped
        private static Dictionary<string, object> Values
        {
            get
            {
                if (values != null)
                {
                    return values;
                }
                values = new Dictionary<string, object>();
                string path = FilePath;
                if (File.Exists(path))
                {
                    foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                    {
                        string[] parts = line.Split('\t');
                        if (parts.Length != 3)
                        {
                            continue;
                        }
                        string key = Uri.UnescapeDataString(parts[1]);
                        switch (parts[0])
                        {
                            case "i":
                                values[key] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                                break;
                            case "f":
                                values[key] = float.Parse(parts[2], CultureInfo.InvariantCulture);
                                break;
                            case "s":
                                values[key] = Uri.UnescapeDataString(parts[2]);
                                break;
                        }
                    }
                }
                return values;
            }
        }

        private static T Get<T>(string key, T defaultValue)
        {
            object value;
            return Values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }

        public static int GetInt(string key)
        {
            return Get(key, 0);
        }

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
        }

        public static void Save()
        {
            if (values == null)
            {
                return;
            }
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, object> entry in values)
            {
                string key = Uri.EscapeDataString(entry.Key);
                if (entry.Value is int)
                {
                    text.Append("i\t").Append(key).Append('\t').Append(((int)entry.Value).ToString(CultureInfo.InvariantCulture));
                }
                else if (entry.Value is float)
                {
                    text.Append("f\t").Append(key).Append('\t').Append(((float)entry.Value).ToString("R", CultureInfo.InvariantCulture));
                }
                else
                {
                    text.Append("s\t").Append(key).Append('\t').Append(Uri.EscapeDataString((string)entry.Value));
                }
                text.Append('\n');
            }
            File.WriteAllText(FilePath, text.ToString(), Encoding.UTF8);
        }

        // the host's reset: the values are read again from the file at the next use
        internal static void Unload()
        {
            values = null;
        }
    }
}
