/*
 * Runs one console session per job by feeding prompt lines through ConsoleSession and checking the
 * printed text. Several tests load the generated bus files, whose frame adds 1 to speed and feeds
 * min(maxspeed, speed) through the curve into cy, which the macro doubles. The expected numbers
 * are traced from those files, so editing WriteBus changes them here too.
 */
using static OMSIScriptConsole.Tests.ConsoleSession;

namespace OMSIScriptConsole.Tests;

/// <summary>
/// One test for each job of the console, typed at its prompt as a user types it.
/// </summary>
public class ConsoleJobTests
{
	[Fact]
	public void StartShowsHeadingAndPromptAndExitEnds()
	{
		string output = Type();

		Assert.StartsWith("OMSI Script Console | version", output);
		// Each prompt is ">  " with two spaces, and the output ends right after the last one.
		Assert.EndsWith(">  ", output);
	}

	[Fact]
	public void SingleOscArgumentIsRun()
	{
		string script = WriteBus();

		// A single .osc argument is echoed as a run command, and speed is 1 because init has not
		// run.
		string output = StartProgram([script], "debugVar");

		Assert.Contains($"> run {script}", output);
		Assert.Contains("Running script:", output);
		Assert.Contains("speed = 1;", output);
	}

	[Fact]
	public void HelpListsCommandsAndClsShowsHeadingAgain()
	{
		string output = Type("help", "cls");

		Assert.Contains("'runMore [filePath]'", output);
		Assert.Contains("'setSystemVar [name] [value]'", output);
		// Splitting into three parts means the heading was printed twice, once at start and once
		// by cls.
		Assert.Equal(3, output.Split("OMSI Script Console | version").Length);
	}

	[Fact]
	public void ScriptCommandsRunAtOnce()
	{
		// The {if} opened on one prompt line stays open on the later lines, so only the "yes"
		// branch runs.
		string output = Type("1 2 + %stackdump%", "\"a\" \"b\" $+ $msg", "bogus", "1 {if}", "\"yes\" $msg", "{else}", "\"no\" $msg", "{endif}");

		Assert.Contains("3; 0; 0; 0; 0; 0; 0; 0; ", output);
		Assert.Contains("ab; ; ; ; ; ; ; ; ", output);
		Assert.Contains("Invalid command 'bogus'.", output);
		// The $msg output lists the string stack top first, so "ab" from the earlier line sits
		// below "yes".
		Assert.Contains("yes; ab; ", output);
		Assert.DoesNotContain("no;", output);
	}

	[Fact]
	public void MacrosAndTriggersTypedAtPrompt()
	{
		string output = Type("{macro:twice}", "2 *", "{end}", "{trigger:horn}", "7 (S.L.horn) (T.L.ev_horn)", "{end}",
			"3 (M.L.twice) %stackdump%", "debugMacro", "debugTrigger", "runTrigger horn", "debugVar");

		// The macro doubles the 3 below it to 6.
		Assert.Contains("6; 0; ", output);
		Assert.Contains("Debug of macros: twice;", output);
		Assert.Contains("Debug of triggers: horn;", output);
		Assert.Contains("Triggered 'ev_horn'", output);
		Assert.Contains("horn = 7;", output);
	}

	[Fact]
	public void LoadReadsFilesBesideScriptAndLoopRunsInitThenFrames()
	{
		string output = Type("load missing.osc", $"load {WriteBus()}", "loop 2", "debugVar");

		// The failed load prints its message, and the next prompt still follows.
		Assert.Contains("File does not exist.\n>  Script loaded.", output.ReplaceLineEndings("\n"));
		Assert.Contains("speed = 7;", output);
		// Init sets speed to 5 and two frames take it to 7. The curve's first segment has slope 2,
		// so cy is 14, and the macro doubles that to 28.
		Assert.Contains("cy = 14;", output);
		Assert.Contains("doubled = 28;", output);
		Assert.Contains("greet = \"hello\";", output);
	}

	[Fact]
	public void RunLoadsScriptAndRunsFrame()
	{
		string output = Type($"run {WriteBus()}", "debugVar");

		Assert.Contains("Running script:", output);
		Assert.Contains("speed = 1;", output);
		// Without init, speed goes from 0 to 1, cy becomes 2 and doubled becomes 4, while greet
		// stays empty.
		Assert.Contains("doubled = 4;", output);
		Assert.Contains("greet = \"\";", output);
	}

	[Fact]
	public void RunMoreLoadsConfigSectionsAndRunsInitAndFrame()
	{
		string config = Path.ChangeExtension(WriteBus(), ".bus");

		string output = Type($"runMore {config}", "debugVar", "debugConst");

		// runMore runs init and then one frame, so speed is 6 and greet is set.
		Assert.Contains("speed = 6;", output);
		Assert.Contains("door = 0;", output);
		Assert.Contains("greet = \"hello\";", output);
		Assert.Contains("Debug of constants: maxspeed = 60;", output);
	}

	[Fact]
	public void VariableListsAreLoadedAndShown()
	{
		string folder = Path.GetDirectoryName(WriteBus())!;

		string output = Type($"loadVarList {folder}/bus_varlist.txt", $"loadStringVarList {folder}/bus_stringvarlist.txt", "debugVar", "loadVarList missing.txt");

		Assert.Contains("Debug of float variables: door = 0;", output);
		Assert.Contains("Debug of string variables: greet = \"\";", output);
		// A missing list file prints its message, and the console keeps going to the next prompt.
		Assert.EndsWith("File does not exist.\n>  ", output.ReplaceLineEndings("\n"));
	}

	[Fact]
	public void SystemVariablesAreSetShownAndUnknownNamesReported()
	{
		string output = Type("setSystemVar Switch 3", "setSystemVar Nonsense 1", "(L.S.Switch) %stackdump%", "debugSystemVar");

		Assert.Contains("System variable 'Nonsense' does not exist.", output);
		// (L.S.Switch) pushes the value set two lines earlier.
		Assert.Contains("3; 0; ", output);
		Assert.Contains("Debug of system variables: Switch = 3;", output);
	}

	[Fact]
	public void ConstantFileGivesConstantsAndCurves()
	{
		string folder = Path.GetDirectoryName(WriteBus())!;

		string output = Type($"loadConstFile {folder}/bus_constfile.txt", "debugConst", "debugFunc", "(C.L.maxspeed) 15 (F.L.curve) %stackdump%", "loadConstFile missing.txt");

		Assert.Contains("Debug of constants: maxspeed = 60;", output);
		Assert.Contains("\t10 - 20; m: 1; b: 10;", output);
		// 15 lies on the segment from (10,20) to (20,30), where m is 1 and b is 10, so the curve
		// gives 25, with maxspeed 60 below it.
		Assert.Contains("25; 60; 0; ", output);
		Assert.EndsWith("File does not exist.\n>  ", output.ReplaceLineEndings("\n"));
	}

	[Fact]
	public void ClaClearsStacksVariablesAndConstants()
	{
		string output = Type($"load {WriteBus()}", "loop 1", "1 2 \"s\"", "setSystemVar Switch 1", "cla",
			"%stackdump% $msg (L.S.Switch) (C.L.maxspeed) 5 (F.L.curve) %stackdump%", "debugVar", "debugMacro");

		Assert.Contains("All stacks, variables, constants, macros and triggers cleared.", output);
		// After cla the first dump is all zeros and $msg shows eight empty strings. The second
		// dump shows that the system variable, the constant and the curve all now read 0.
		Assert.Contains(">  0; 0; 0; 0; 0; 0; 0; 0; \n; ; ; ; ; ; ; ; \n0; 0; 0; 0; 0; 0; 0; 0; ", output.ReplaceLineEndings("\n"));
		Assert.DoesNotContain("speed =", output);
		Assert.DoesNotContain("double;", output);
	}
}
