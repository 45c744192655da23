// Host commands of the rooms screen and the battle: an input axis held at a value, a label's text.
using System;
using System.Reflection;
using UnityEngine;

public static partial class Commands
{
	// axis Name value: holds the input axis (e.g. Vertical, Right Horizontal) at the value until it is set again.
	static void Axis(string rest) {
		int at = rest.LastIndexOf(' ');
		Input.SetAxis(rest.Substring(0, at).Trim(), Number(rest.Substring(at + 1)));
	}

	// label Type.field text: sets the text of the UILabel held in that field, as the popup or input that fills it would.
	static void Label(string arg, string text) {
		int dot = arg.LastIndexOf('.');
		Component c = Live(arg.Substring(0, dot));
		FieldInfo field = c.GetType().GetField(arg.Substring(dot + 1), Members) ?? throw new Exception("no field " + arg);
		((UILabel)field.GetValue(c)).text = text;
	}
}
