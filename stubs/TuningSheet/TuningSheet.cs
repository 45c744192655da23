// Stand-in for the tuning sheet: the web service (a sheet behind a "set" and a "get" script per tool) that the
// developer tools RemoteTuningForNew and RemoteTuningForOld send the local unit's values to and read them back from.
// It answers their WWW requests in-process at the sheet's addresses: a set request keeps the values it names, and
// every request is answered with the kept values, comma-separated, in the column order that its tool reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class TuningSheet
{
	public const string Address = "https://script.google.com/macros/s/";

	public static TuningSheet New, Old;

	readonly string[] columns;
	readonly Dictionary<string, float> cells = new Dictionary<string, float>();

	TuningSheet(string[] columns) { this.columns = columns; }

	// Fresh sheets for both tools, answering at their set and get addresses.
	public static void Install() {
		// The new tool's sheet has a column p4 that the tool never sends; p9 and p13 are not on it.
		New = new TuningSheet(Columns("p1 p2 p3 p4 p5 p6 p7 p8 p10 p11 p12 p14 p15 p16 p17 p18 p19", 20, 22, "p23 p24"));
		Old = new TuningSheet(Columns("p1 p2 p3 p4 p5 p6 p7 p8 p9 p10 p11 p12 p13 p14 p15 p16", 17, 19, "p20 p21"));
		WWW.services[Address + "NEW_SET_SCRIPT_ID/exec"] = New.Answer;
		WWW.services[Address + "NEW_GET_SCRIPT_ID/exec"] = New.Answer;
		WWW.services[Address + "OLD_SET_SCRIPT_ID/exec"] = Old.Answer;
		WWW.services[Address + "OLD_GET_SCRIPT_ID/exec"] = Old.Answer;
	}

	// The plain columns, then the groups of four (pN, pNx, pNy, pNz) from first to last, then the closing columns.
	static string[] Columns(string plain, int first, int last, string closing) {
		List<string> list = new List<string>(plain.Split(' '));
		for (int n = first; n <= last; n++)
			foreach (string suffix in new[] { "", "x", "y", "z" }) list.Add("p" + n + suffix);
		list.AddRange(closing.Split(' '));
		return list.ToArray();
	}

	// A cell of the sheet, as a developer reads or edits it.
	public float this[string column] {
		get { return cells.TryGetValue(column, out float v) ? v : 0f; }
		set { cells[column] = value; }
	}

	// Keeps the values of the sheet's columns that the query sets (a decimal comma or point), then answers the row.
	string Answer(string url) {
		int query = url.IndexOf('?');
		if (query >= 0)
			foreach (string pair in url.Substring(query + 1).Split('&')) {
				string[] kv = pair.Split('=');
				if (kv.Length == 2 && Array.IndexOf(columns, kv[0]) >= 0
					&& float.TryParse(Uri.UnescapeDataString(kv[1]).Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float v))
					cells[kv[0]] = v;
			}
		string[] row = new string[columns.Length];
		for (int i = 0; i < columns.Length; i++) row[i] = this[columns[i]].ToString(CultureInfo.InvariantCulture);
		return string.Join(",", row);
	}
}
