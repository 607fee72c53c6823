/*
 * Runs an interactive loop over one shared OMSIScript instance. Each input line is checked against
 * the console commands in order, and any line that matches none is parsed as script text and
 * executed. Script files, variable name lists and constant files all load into that shared state,
 * and newly parsed macros and triggers are merged by name. SetRealData refreshes the system
 * variables before each command. After each command the next input is read, and more lines are
 * gathered while an {if}, macro or trigger block is still open.
 */
using static ScriptParser;

namespace OMSIScriptConsole;

public static class OMSIScriptConsole
{
	/// <summary>
	/// The state here lasts across all commands until "cla" empties it: stacks, variables,
	/// constants, curves, the init and frame sections, macros and triggers.
	/// </summary>
	private static readonly OMSIScript _console = new();

	/// <summary>
	/// arg is treated as the first command. With the default empty string nothing is echoed, and
	/// the empty line falls through to the script parser.
	/// </summary>
	public static void Run(string arg = "")
	{
		Initialize();

		if (!string.IsNullOrWhiteSpace(arg)) Console.WriteLine($"> {arg}");
		List<string> lines = new() { arg };
		// Only the first buffered line is tested, so a multi-line block is dispatched by its
		// opening line.
		while (lines[0] != "exit")
		{
			SystemScriptVariables.systemVariables.SetRealData();

			// Branch order matters. Each prefix command also needs a second space-separated word,
			// so a bare "run" or "load" falls through to the script parser.
			if (lines[0] == "cls")
				SetHeading(string.Empty);
			else if (lines[0] == "cla")
				ClearAll();
			else if (lines[0] == "help")
				DisplayHelp();
			else if (lines[0].Split(" ").Length > 1 && lines[0].StartsWith("run "))
			{
				// [4..] skips "run " and keeps any quotes and a trailing " \cla" for LoadScript.
				// Only the frame section runs here; init runs through "loop".
				if (LoadScript(lines[0][4..]))
				{
					Console.WriteLine("Running script:");
					_console.Frame();
				}
			}
			else if (lines[0].Split(" ").Length > 1 && lines[0].StartsWith("load "))
			{
				if (LoadScript(lines[0][5..])) Console.WriteLine("Script loaded.");
			}
			else if (lines[0].Split(" ").Length > 1 && lines[0].StartsWith("runMore "))
			{
				// Skips "runMore " (8 chars).
				string filePath = lines[0][8..].Replace("\"", "");
				// Each section header in the configuration file is followed by a count line and
				// then that many file names. The names are resolved against the configuration
				// file's directory.
				if (File.Exists(filePath))
				{
					string[] files = File.ReadAllLines(filePath);
					for (int i = 0; i < files.Length; i++)
					{
						if (files[i] == "[varnamelist]")
						{
							if (!string.IsNullOrEmpty(files[i + 1]))
							{
								// Example: a header at i=10 gives the count at 11 and the names
								// from 12. After i += 2, files[i-1] is the count and files[i+j] is
								// the j-th name. The outer loop then walks over those names as
								// ordinary lines, and they match no header.
								i += 2;
								for (int j = 0; j < int.Parse(files[i - 1]); j++)
								{
									string varListPath = Path.Combine(Path.GetDirectoryName(filePath), files[i + j]);
									if (File.Exists(varListPath))
									{
										foreach (string line in File.ReadAllLines(varListPath))
										{
											// Every name in every listed file becomes a float
											// variable set to 0.
											_console.floatVariables.Set(line, 0f);
										}
									}
								}
							}
						}
						else if (files[i] == "[stringvarnamelist]")
						{
							if (!string.IsNullOrEmpty(files[i + 1]))
							{
								i += 2;
								for (int j = 0; j < int.Parse(files[i - 1]); j++)
								{
									string varListPath = Path.Combine(Path.GetDirectoryName(filePath), files[i + j]);
									if (File.Exists(varListPath))
									{
										foreach (string line in File.ReadAllLines(varListPath))
										{
											_console.stringVariables.Set(line, string.Empty);
										}
									}
								}
							}
						}
						else if (files[i] == "[script]")
						{
							if (!string.IsNullOrEmpty(files[i + 1]))
							{
								// All listed script files are joined in order and parsed once, so
								// their macros and triggers arrive together.
								List<string> scriptLines = new();
								i += 2;
								for (int j = 0; j < int.Parse(files[i - 1]); j++)
								{
									string oscPath = Path.Combine(Path.GetDirectoryName(filePath), files[i + j]);
									if (File.Exists(oscPath))
									{
										foreach (string scriptLine in File.ReadAllLines(oscPath))
										{
											scriptLines.Add(scriptLine);
										}
									}
								}
								OMSIScript parsed = Parse(scriptLines.ToArray());
								// Here macros and triggers are replaced wholesale rather than
								// merged as in the other load paths.
								_console.init = parsed.init;
								_console.frame = parsed.frame;
								_console.macros = parsed.macros;
								_console.triggers = parsed.triggers;
							}
						}
						else if (files[i] == "[constfile]")
						{
							if (!string.IsNullOrEmpty(files[i + 1]))
							{
								i += 2;
								for (int j = 0; j < int.Parse(files[i - 1]); j++)
								{
									string constPath = Path.Combine(Path.GetDirectoryName(filePath), files[i + j]);
									// Each file gives its constants and curves, as loadConstFile
									// loads them.
									if (File.Exists(constPath))
										AddNewConstants(constPath);
								}
							}
						}
					}
					// Init and a single frame run only once the whole configuration file has been
					// read.
					if (_console.init is not null) _console.Init();
					if (_console.frame is not null) _console.Frame();
				}
			}
			else if (lines[0] == "debugVar")
			{
				Console.WriteLine("Float variables:");
				_console.floatVariables.Debug();
				Console.WriteLine("String variables:");
				_console.stringVariables.Debug();
			}
			else if (lines[0] == "debugSystemVar")
			{
				Console.WriteLine("System variables:");
				SystemScriptVariables.systemVariables.Debug();
			}
			else if (lines[0].Split(" ").Length > 2 && lines[0].StartsWith("setSystemVar "))
			{
				// For "setSystemVar name value", word 1 is the name and word 2 is the value. A
				// value that fails to parse leaves 0, because TryParse sets its out argument to 0
				// on failure.
				float.TryParse(lines[0].Split(" ")[2], out float value);
				SystemScriptVariables.systemVariables.Set(lines[0].Split(" ")[1], value);
			}
			else if (lines[0].Split(" ").Length > 1 && lines[0].StartsWith("loadConstFile "))
			{
				// 14 is the length of "loadConstFile ". The message is printed after loading and
				// only reports whether the path exists.
				AddNewConstants(lines[0][14..].Replace("\"", ""));
				Console.WriteLine(File.Exists(lines[0][14..].Replace("\"", "")) ? "Constants file loaded!" : "File does not exist.");
			}
			else if (lines[0].Split(" ").Length > 1 && lines[0].StartsWith("loadVarList "))
			{
				// 12 is the length of "loadVarList ". Each name is set to 0.
				AddNewFloatVariables(lines[0][12..].Replace("\"", ""));
				Console.WriteLine(File.Exists(lines[0][12..].Replace("\"", "")) ? "Float variable name list file loaded!" : "File does not exist.");
			}
			else if (lines[0].Split(" ").Length > 1 && lines[0].StartsWith("loadStringVarList "))
			{
				// 18 is the length of "loadStringVarList ". Each name is set to an empty string.
				AddNewStringVariables(lines[0][18..].Replace("\"", ""));
				Console.WriteLine(File.Exists(lines[0][18..].Replace("\"", "")) ? "String variable name list file loaded!" : "File does not exist.");
			}
			else if (lines[0] == "debugConst")
			{
				Console.WriteLine("Constants:");
				_console.constants.Debug();
			}
			else if (lines[0] == "debugFunc")
			{
				Console.WriteLine("Functions:");
				_console.linearFunctions.Debug();
			}
			else if (lines[0] == "debugMacro")
			{
				Console.WriteLine("Macros:");
				// Only the macro names are printed, not their bodies.
				foreach (var macro in _console.macros)
				{
					Console.WriteLine($"Debug of macros: {macro.Key};");
				}
			}
			else if (lines[0] == "debugTrigger")
			{
				Console.WriteLine("Triggers:");
				foreach (var trigger in _console.triggers)
				{
					Console.WriteLine($"Debug of triggers: {trigger.Key};");
				}
			}
			else if (lines[0].StartsWith("runTrigger "))
			{
				// 11 is the length of "runTrigger ". The rest of the line must equal a trigger
				// name exactly.
				if (_console.triggers.ContainsKey(lines[0][11..]))
				{
					Console.WriteLine("Running trigger:");
					// The shared stacks, variables, constants and curves are passed by ref, so
					// changes made by the trigger remain in the console state.
					new ScriptExecuter().Execute(_console.triggers[lines[0][11..]], _console.macros, _console.triggers, ref _console.floatStack, ref _console.registryStack, ref _console.stringStack,
						ref _console.floatVariables, ref _console.stringVariables, ref _console.constants, ref _console.linearFunctions, true);
				}
			}
			else if (lines[0].StartsWith("loop "))
			{
				// "loop 5" runs init once and then frame five times. A missing or non-numeric
				// count gives 0, and then only init runs.
				int.TryParse(lines[0].Split(" ")[1], out int frameCount);
				if (_console.init is not null) _console.Init();
				if (frameCount > 0 && _console.frame is not null)
					for (int i = 0; i < frameCount; i++) _console.Frame();
			}
			else
			{
				// Unmatched input is parsed as script text. Init and frame are replaced by what it
				// produced, macros and triggers are merged with same-named entries replaced, and
				// then init and one frame run.
				OMSIScript parsed = Parse(lines.ToArray());
				_console.init = parsed.init;
				_console.frame = parsed.frame;
				foreach (KeyValuePair<string, List<string>> item in parsed.macros)
				{
					if (!_console.macros.ContainsKey(item.Key))
					{
						_console.macros.Add(item.Key, item.Value);
					}
					else
					{
						_console.macros[item.Key] = item.Value;
					}
				}
				foreach (KeyValuePair<string, List<string>> item in parsed.triggers)
				{
					if (!_console.triggers.ContainsKey(item.Key))
					{
						_console.triggers.Add(item.Key, item.Value);
					}
					else
					{
						_console.triggers[item.Key] = item.Value;
					}
				}
				if (_console.init is not null) _console.Init();
				if (_console.frame is not null) _console.Frame();
			}

			Console.Write(">  ");
			// The buffer is reset to the single new input line before any block lines are
			// collected.
			lines.Clear();
			lines.Add(Console.ReadLine());

			// ReadLine returns null at end of input, which ends the console as "exit" does.
			lines[0] ??= "exit";

			if (lines[0].Contains("{if}"))
			{
				// Keeps reading until a line with "{endif}", so a multi-line block is parsed as
				// one unit; the end of input closes the block.
				while (!lines[^1].Contains("{endif}"))
				{
					Console.Write(">> ");
					lines.Add(Console.ReadLine() ?? "{endif}");
				}
			}

			// This test also looks only at the first line, so a block is read until a line
			// containing "{end}". End of input closes it.
			if (lines[0].Contains("{macro:") || lines[0].Contains("{trigger:"))
			{
				while (!lines[^1].Contains("{end}"))
				{
					Console.Write(">> ");
					lines.Add(Console.ReadLine() ?? "{end}");
				}
			}
		}
	}

	private static void Initialize()
	{
		Console.Title = "OMSI Script Console";

		SetHeading(string.Empty);
	}

	/// <summary>
	/// The status text goes on the second line. The console is cleared first, which is what makes
	/// "cls" wipe earlier output.
	/// </summary>
	private static void SetHeading(string status)
	{
		string headingText = $"OMSI Script Console | version 1.1.2.0 | by velrino\r\n{status}\r\n" +
			"\t'exit' \tterminates the console\r\n" +
			"\t'help' \tfor list of all commands";

		Console.Clear();
		Console.WriteLine(headingText);
	}

	private static void DisplayHelp()
	{
		Console.WriteLine($"Console:\r\n" +
						  $"\t'help' \t\t\t\t\t\tDisplays this list of commands.\r\n" +
						  $"\t'cls' \t\t\t\t\t\tClears the contents of the console.\r\n" +
						  $"\t'cla' \t\t\t\t\t\tClears all stacks, variables, constants, macros and triggers.\r\n" +
						  $"\t'exit' \t\t\t\t\t\tExits the console.\r\n" +
						  $"Scripts:\r\n" +
						  $"\t'run [filePath] (\\cla)' \t\t\tLoads a script, and if following the naming rules also the associated variable and constant files, and executes it.\r\n" +
						  $"\t\t\t\t'filePath' \tAn absolute path to the script.\r\n" +
						  $"\t\t\t\t'\\cla' \t\tClears all stacks, variables, constants, macros and triggers before it runs the script.\r\n" +
						  $"\t'runMore [filePath]' \t\t\t\tLoads all variables, constants, macros and triggers and runs the scripts.\r\n" +
						  $"\t\t\t\t'filePath' \tAn absolute path to the configuration file (.bus/.ovh/.sco).\r\n" +
						  $"\t'load [filePath]'\t\t\t\tLoads a script (macros/triggers), and if following the naming rules also the associated variable and constant files.\r\n" +
						  $"\t\t\t\t'filePath' \tAn absolute path to the script.\r\n" +
						  $"\t'loop [frameCount]'\t\t\t\tRuns the previously loaded {{init}} section and then the {{frame}} section of the script.\r\n" +
						  $"\t\t\t\t'frameCount'\tSets the count of frames (how many times the {{frame}} section will be executed).\r\n" +
						  $"\t'[command]' \t\t\t\t\tExecutes an OMSI script command.\r\n" +
						  $"\t\t\t\t'command'\tAn OMSI script command.\r\n" +
						  $"Variables:\r\n" +
						  $"\t'debugVar' \t\t\t\t\tDisplays all used variables including values.\r\n" +
						  $"\t'loadVarList [filePath]'\t\t\tLoads a variable list from file.\r\n" +
						  $"\t\t\t\t'filePath' \tAn absolute path to the variable list.\r\n" +
						  $"\t'loadStringVarList [filePath]'\t\t\tLoads a string variable list from file.\r\n" +
						  $"\t\t\t\t'filePath' \tAn absolute path to the string variable list.\r\n" +
						  $"System variables:\r\n" +
						  $"\t'debugSystemVar'\t\t\t\tDisplays all system variables.\r\n" +
						  $"\t'setSystemVar [name] [value]' \t\t\tSets a system variable.\r\n" +
						  $"\t\t\t\t'name'\t\tThe name of the system variable.\r\n" +
						  $"\t\t\t\t'value'\t\tThe new value of the system variable.\r\n" +
						  $"Constants:\r\n" +
						  $"\t'debugConst' \t\t\t\t\tDisplays all constants and their values.\r\n" +
						  $"\t'loadConstFile [filePath]' \t\t\tLoads a constant file including functions and constants.\r\n" +
						  $"\t\t\t\t'filePath'\tAn absolute path to the constant file.\r\n" +
						  $"Macros:\r\n" +
						  $"\t'debugMacro' \t\t\t\t\tDisplays all available macros.\r\n" +
						  $"Triggers:\r\n" +
						  $"\t'debugTrigger'\t\t\t\t\tDisplays all available triggers.\r\n" +
						  $"\t'runTrigger'\t\t\t\t\tRuns a previously created trigger.");
	}

	/// <summary>
	/// Everything is emptied, the global system variables included, and the heading is then redrawn
	/// with a status message.
	/// </summary>
	private static void ClearAll()
	{
		_console.floatStack.Clear();
		_console.registryStack.Clear();
		_console.stringStack.Clear();
		_console.floatVariables.Clear();
		_console.stringVariables.Clear();
		_console.constants.Clear();
		_console.linearFunctions.linearFunctions.Clear();
		SystemScriptVariables.systemVariables.Clear();
		_console.init.Clear();
		_console.frame.Clear();
		_console.macros.Clear();
		_console.triggers.Clear();

		SetHeading("All stacks, variables, constants, macros and triggers cleared.");
	}

	/// <summary>
	/// Companion files are found by replacing ".osc" in the path. For example, "C:\s\door.osc"
	/// yields "C:\s\door_constfile.txt", "C:\s\door_varlist.txt" and "C:\s\door_stringvarlist.txt",
	/// and missing list files are skipped. Returns true only when Parse produced a script.
	/// </summary>
	private static bool LoadScript(string line)
	{
		// " \cla" is stripped so the files beside the script are found from its path alone.
		bool clearAll = line.EndsWith("\\cla");
		line = line.Replace(" \\cla", "");
		// With "\cla", ClearAll runs before the new state is loaded.
		if (clearAll) ClearAll();
		// Constants and variable names load before parsing, so they are already in place when the
		// script later runs.
		AddNewConstants(line.Replace("\"", "").Replace(".osc", "_constfile.txt"));
		AddNewFloatVariables(line.Replace("\"", "").Replace(".osc", "_varlist.txt"));
		AddNewStringVariables(line.Replace("\"", "").Replace(".osc", "_stringvarlist.txt"));
		OMSIScript? newlyParsedOmsiScript = Parse(line.Replace("\"", ""));

		if (newlyParsedOmsiScript is not null)
		{
			_console.init = newlyParsedOmsiScript.init;
			_console.frame = newlyParsedOmsiScript.frame;
			// With "\cla" the parsed macros and triggers replace the emptied collections. Without
			// it they are merged, and a same-named entry is overwritten.
			if (clearAll)
			{
				_console.macros = newlyParsedOmsiScript.macros;
				_console.triggers = newlyParsedOmsiScript.triggers;
			}
			else
			{
				foreach (KeyValuePair<string, List<string>> item in newlyParsedOmsiScript.macros)
				{
					if (!_console.macros.ContainsKey(item.Key))
					{
						_console.macros.Add(item.Key, item.Value);
					}
					else
					{
						_console.macros[item.Key] = item.Value;
					}
				}
				foreach (KeyValuePair<string, List<string>> item in newlyParsedOmsiScript.triggers)
				{
					if (!_console.triggers.ContainsKey(item.Key))
					{
						_console.triggers.Add(item.Key, item.Value);
					}
					else
					{
						_console.triggers[item.Key] = item.Value;
					}
				}
			}
		}
		else Console.WriteLine("File does not exist.");
		return newlyParsedOmsiScript is not null;
	}

	/// <summary>
	/// Each line of an existing file becomes a float variable set to 0. A missing file adds
	/// nothing.
	/// </summary>
	private static void AddNewFloatVariables(string filePath)
	{
		if (File.Exists(filePath))
		{
			string[] lines = File.ReadAllLines(filePath);
			foreach (string line in lines)
			{
				_console.floatVariables.Set(line, 0f);
			}
		}
	}

	/// <summary>
	/// Each line of an existing file becomes a string variable set to an empty string. A missing
	/// file adds nothing.
	/// </summary>
	private static void AddNewStringVariables(string filePath)
	{
		if (File.Exists(filePath))
		{
			string[] lines = File.ReadAllLines(filePath);
			foreach (string line in lines)
			{
				_console.stringVariables.Set(line, string.Empty);
			}
		}
	}

	/// <summary>
	/// Constants are set by key. Curves replace an entry with the same key or are added as new.
	/// Either argument may be null, in which case that part is skipped.
	/// </summary>
	private static void AddNewConstants(Constants? newConstants, LinearFunction? linearFunctions)
	{
		if (newConstants is not null)
			foreach (var constant in newConstants.constants) _console.constants.Set(constant.Key, constant.Value);

		if (linearFunctions is not null)
			foreach (var curve in linearFunctions.linearFunctions)
				if (_console.linearFunctions.linearFunctions.ContainsKey(curve.Key)) _console.linearFunctions.linearFunctions[curve.Key] = curve.Value;
				else _console.linearFunctions.linearFunctions.Add(curve.Key, curve.Value);
	}

	/// <summary>
	/// The same file is parsed twice, once for its constants and once for its curves.
	/// </summary>
	private static void AddNewConstants(string filePath) => AddNewConstants(ConstantsParser.ParseConstants(filePath), ConstantsParser.ParseFunctions(filePath));
}
