using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

/// <summary>
/// The built console host as a process, as a player runs it: its own save file and seed, typed
/// commands, and what it prints. Each command is followed by "frames 0", whose line closes that
/// command's output.
/// </summary>
public sealed class Host : IDisposable
{
	readonly Process process;
	public readonly string PrefsFile;
	public readonly StringBuilder Output = new StringBuilder();

	public Host(string prefsFile = null, params string[] environment)
	{
		PrefsFile = prefsFile ?? NewPrefsFile();
		ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Example.dll") + "\"")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			UseShellExecute = false
		};
		start.Environment["PLAYERPREFS_FILE"] = PrefsFile;
		start.Environment["RANDOM_SEED"] = "84";
		foreach (string setting in environment)
		{
			string[] pair = setting.Split('=', 2);
			start.Environment[pair[0]] = pair[1];
		}
		process = Process.Start(start);
		ReadUntil("[host] ready");
	}

	/// <summary>A save file with these values: key, value, key, value...</summary>
	public static string Prefs(params object[] keysAndValues)
	{
		StringBuilder file = new StringBuilder();
		for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
		{
			object value = keysAndValues[i + 1];
			string type = value is bool ? "bool" : value is long ? "long" : value is float ? "float" : value is string ? "string" : "int";
			file.Append((int)(GameState.SaveKey)keysAndValues[i]).Append('\t').Append(type).Append('\t').Append(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)).Append('\n');
		}
		return NewPrefsFile(file.ToString());
	}

	static readonly List<string> madeFiles = new List<string>();

	static Host()
	{
		AppDomain.CurrentDomain.ProcessExit += (sender, e) => madeFiles.ForEach(File.Delete);
	}

	/// <summary>A save file of its own, removed when the tests end.</summary>
	public static string NewPrefsFile(string contents = "")
	{
		string file = Path.Combine(Path.GetTempPath(), "host-prefs-" + Guid.NewGuid().ToString("N") + ".txt");
		File.WriteAllText(file, contents);
		lock (madeFiles)
			madeFiles.Add(file);
		return file;
	}

	string ReadUntil(string marker)
	{
		StringBuilder read = new StringBuilder();
		string line;
		while ((line = process.StandardOutput.ReadLine()) != null)
		{
			Output.AppendLine(line);
			if (line.StartsWith(marker))
				break;
			read.AppendLine(line);
		}
		return read.ToString();
	}

	/// <summary>Types the commands and returns what they printed.</summary>
	public string Run(params string[] commands)
	{
		StringBuilder printed = new StringBuilder();
		foreach (string command in commands)
		{
			process.StandardInput.WriteLine(command);
			process.StandardInput.WriteLine("frames 0");
			printed.Append(ReadUntil("[host] frames 0,"));
		}
		return printed.ToString();
	}

	/// <summary>Runs frames one at a time until a line matches; the match, or null.</summary>
	public Match FramesUntil(string pattern, int maxFrames = 3000)
	{
		Regex regex = new Regex(pattern);
		for (int i = 0; i < maxFrames; i++)
		{
			Match match = regex.Match(Run("frames 1"));
			if (match.Success)
				return match;
		}
		return null;
	}

	public void Dispose()
	{
		if (!process.HasExited)
		{
			process.StandardInput.WriteLine("quit");
			process.StandardInput.Close();
			Output.Append(process.StandardOutput.ReadToEnd());
			if (!process.WaitForExit(10000))
				process.Kill();
		}
		process.Dispose();
	}
}
