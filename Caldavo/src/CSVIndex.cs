/*
 * Turns delimited text into a header row and data rows. The constructor strips trailing line
 * breaks and splits the input on '\n'. A line starting with "GUID" becomes Header, and a "sep="
 * directive line is skipped. Every other line goes through ParseLine and is added to Lines.
 * Because each line picks its own separator, semicolon rows and comma rows can sit in the same
 * input.
 */
using System.Collections.Generic;

namespace Caldavo
{
	public class CsvIndex
	{
        public string[] Header = null;

        public List<string[]> Lines = new List<string[]>();

        private string rawData = string.Empty;

		public CsvIndex(string data)
        {
            rawData = data;

            string[] lines = data.TrimEnd('\r', '\n').Split('\n');

            if (lines.Length > 0)
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    if (lines[i].StartsWith("GUID"))
                        Header = ParseLine(lines[i]);
                    else if (!lines[i].StartsWith("sep="))
                        Lines.Add(ParseLine(lines[i]));
                }
            }
        }

        private string[] ParseLine(string line)
        {
            // Any ';' in a line makes ';' the separator, so "a;b,c" gives two fields, "a" and
            // "b,c". Otherwise ',' is used. Trim also removes the '\r' left over from splitting
            // Windows line endings on '\n' alone.
            char seperator = line.Contains(";")? ';' : ',';
            string[] data = line.Split(seperator);

            for (int i = 0; i < data.Length; i++)
            {
                if (!string.IsNullOrEmpty(data[i]))
                    data[i] = data[i].Trim();
            }

            return data;
        }

        private string Concatenate(string[] line)
        {
            string result = string.Empty;
            for (int i = 0; i < line.Length; i++)
            {
                result += line[i];
            }
            return result;
        }
	}
}
