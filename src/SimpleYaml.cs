using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Flattens indented "key: value" lines into dotted keys. A key with an empty value opens a nested
/// section.
/// </summary>
public class SimpleYaml {

	public Dictionary<string, string> values;

	public SimpleYaml (string yaml) {
		values = new Dictionary<string, string> ();
		string[] lines = yaml.Split ('\n');
		Stack<string> objStack = new Stack<string>();
		foreach (string line in lines) {
			if(line.Trim().Length == 0) continue;
			if(line.Trim().StartsWith("#")) continue;
			if(! line.Contains(":")) continue;
			// Text after a second colon on a line is dropped.
			string[] parts = line.Split(':');
			string key = parts[0];
			string value = parts[1].Trim();
			if(key.Trim().Length == 0) continue;
			while(objStack.Count > 0) {
				// Each nesting level needs four more leading spaces. A line with less
				// indentation closes sections until it fits.
				string check = string.Empty.PadRight(objStack.Count*4, ' ');
				if(key.StartsWith(check)) {
					break;
				} else {
					objStack.Pop();
				}
			}
			if(value.Length == 0) {
				//We are a header
				objStack.Push(key.Trim());
			} else {
				//We are a value

				if(objStack.Count > 0) {
					// A repeated full key throws from Dictionary.Add. The stack lists the innermost
					// section first, so it is reversed to join from the outermost.
					string[] sections = objStack.ToArray();
					System.Array.Reverse(sections);
					values.Add(string.Join (".", sections) + "." + key.Trim(), value.Trim());
				} else {
					values.Add(key.Trim(), value.Trim());
				}

			}
		}
	}
}
