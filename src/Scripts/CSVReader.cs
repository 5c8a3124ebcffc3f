using System.Collections.Generic;
using UnityEngine;

// Reads a CSV text asset (by its Resources path) into rows of column name -> value; null if there is none.
public class CSVReader {
	public static List<Dictionary<string, string>> Read(string file) {
		TextAsset data = Resources.Load<TextAsset>(file);
		if (data == null) {
			return null;
		}
		var rows = new List<Dictionary<string, string>>();
		string[] lines = data.text.Replace("\r", "").Split('\n');
		if (lines.Length == 0) {
			return rows;
		}
		string[] header = split(lines[0]);
		for (int i = 1; i < lines.Length; i++) {
			if (lines[i].Trim().Length == 0) continue;
			string[] values = split(lines[i]);
			var row = new Dictionary<string, string>();
			for (int j = 0; j < header.Length && j < values.Length; j++) {
				row[header[j]] = values[j];
			}
			rows.Add(row);
		}
		return rows;
	}

	// a line's fields; a field in double quotes may hold commas
	static string[] split(string line) {
		var fields = new List<string>();
		var cur = new System.Text.StringBuilder();
		bool quoted = false;
		foreach (char c in line) {
			if (c == '"') quoted = !quoted;
			else if (c == ',' && !quoted) { fields.Add(cur.ToString().Trim()); cur.Clear(); }
			else cur.Append(c);
		}
		fields.Add(cur.ToString().Trim());
		return fields.ToArray();
	}
}
