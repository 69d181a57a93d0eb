using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class TweakTests
{
	// Every key that src/ reads from a Tweak group is in Resources/Data/Tweaks, and converts to the type the code uses.
	[Fact]
	public void ShippedTweaksHoldEveryKeyTheCodeReads()
	{
		List<string> failures = new List<string>();
		int reads = 0;
		StringWriter log = new StringWriter();
		TextWriter stderr = Console.Error;
		// Conversion problems are detected by text written to stderr, so it is captured here and
		// restored in the finally block.
		Console.SetError(log);
		try
		{
			string src = Path.Combine(Path.GetDirectoryName(Here()), "../../src");
			foreach (string file in Directory.GetFiles(src, "*.cs", SearchOption.AllDirectories))
			{
				string code = File.ReadAllText(file);
				MatchCollection gets = Regex.Matches(code, @"(\w+)\s*=\s*Tweak\.GetGroup\(\s*""([^""]+)""");
				HashSet<string> vars = new HashSet<string>();
				foreach (Match m in gets) vars.Add(m.Groups[1].Value);
				foreach (Match m in Regex.Matches(code, @"TweakGroup\s+(\w+)\s*[,)]")) vars.Add(m.Groups[1].Value);

				foreach (Match read in Regex.Matches(code, @"(\(\s*(\w+)\s*\)\s*\(?\s*)?\b(\w+)\s*\[\s*([^\]]+?)\s*\]"))
				{
					string name = read.Groups[3].Value;
					if (!vars.Contains(name)) continue;
					// The group: the last GetGroup into this variable before the read; for a TweakGroup parameter, the last GetGroup before it.
					Match into = null, any = null;
					foreach (Match m in gets)
					{
						// Matches come in source order, so everything after this one follows the
						// read.
						if (m.Index > read.Index) break;
						any = m;
						if (m.Groups[1].Value == name) into = m;
					}
					string group = (into ?? any).Groups[2].Value;
					string key = Eval(code, read.Groups[4].Value);
					string type = read.Groups[2].Value;
					if (type == "")
					{
						string statement = code.Substring(0, read.Index);
						statement = statement.Substring(statement.LastIndexOfAny(new[] { ';', '{', '}' }) + 1);
						// An untyped read counts as Color if its statement assigns a Color
						// variable or a .color member, and as float otherwise.
						type = Regex.IsMatch(statement, @"\bColor\s+\w+\s*=|\.color\s*=") ? "Color" : "float";
					}

					++reads;
					int logged = log.GetStringBuilder().Length;
					TweakGroup.Value v = Tweak.GetGroup(group)[key];
					object converted = type == "int" ? (object)(int)v : type == "Vector3" ? (object)(Vector3)v : type == "Color" ? (object)(Color)v : type == "string" ? (object)(string)v : (float)v;
					// A read fails if the conversion wrote anything to stderr, or if the key is
					// absent from the group's own values.
					if (log.GetStringBuilder().Length != logged || !Tweak.GetGroup(group).m_Values.ContainsKey(key))
					{
						int line = code.Substring(0, read.Index).Split('\n').Length;
						failures.Add(Path.GetFileName(file) + ":" + line + " [" + group + "] " + key + " as " + type);
					}
				}
			}
		}
		finally
		{
			Console.SetError(stderr);
		}
		// Zero reads means the patterns or the src path found nothing.
		Assert.NotEqual(0, reads);
		Assert.True(failures.Count == 0, string.Join("\n", failures));
	}

	// A key given by an expression: its literals and the string variables it names, from their assignment in the file.
	static string Eval(string code, string expr)
	{
		string s = "";
		foreach (string part in expr.Split('+'))
		{
			string p = part.Trim();
			// For example, "speed" + suffix, with suffix = "Max" assigned in the file, gives
			// "speedMax".
			s += p.StartsWith("\"") ? p.Trim('"') : Eval(code, Regex.Match(code, @"\b" + p + @"\s*=\s*([^;]+);").Groups[1].Value);
		}
		return s;
	}

	static string Here([CallerFilePath] string path = "")
	{
		return path;
	}
}
