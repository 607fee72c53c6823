/*
 * Feeds typed lines or program arguments through ConsoleSession and reads the printed text. The
 * tests check how arguments are joined, how end of input is handled, and what run \cla, cla and
 * runMore keep or clear.
 */
using static OMSIScriptConsole.OMSIScriptConsole;
using static OMSIScriptConsole.Tests.ConsoleSession;

namespace OMSIScriptConsole.Tests;

/// <summary>
/// Console commands that once gave wrong results: arguments, end of input, run \cla, cla and
/// runMore.
/// </summary>
public class ConsoleCommandTests
{
	[Fact]
	public void ArgumentsFormTheSameCommandAsTypedAtThePrompt()
	{
		string folder = Path.GetDirectoryName(WriteBus())!;

		// The command name and the path arrive as two separate program arguments, yet they give
		// the same constants as the typed command.
		string output = StartProgram(["loadConstFile", $"{folder}/bus_constfile.txt"], "debugConst");

		Assert.Contains("Debug of constants: maxspeed = 60;", output);
	}

	[Fact]
	public void EndOfInputEndsTheConsole()
	{
		// Start is called directly, so no "exit" line is appended, and the session still has to
		// return once the input runs out.
		Task session = Task.Run(() => Start(() => Run(), ["1 2 + %stackdump%"]));

		Assert.True(session.Wait(TimeSpan.FromSeconds(10)));
	}

	[Fact]
	public void BareRunMoreKeepsTheConsoleRunning()
	{
		string output = Type("runMore", "4 %stackdump%");

		Assert.Contains("Invalid command 'runMore'.", output);
		Assert.Contains("4; 0; ", output);
	}

	[Fact]
	public void RunWithClaClearsFirstThenLoadsTheFilesBesideTheScript()
	{
		// The variable stored before run is gone, which shows that \cla clears before the bus
		// files load.
		string output = Type("1 (S.L.old)", $"run {WriteBus()} \\cla", "debugConst", "debugFunc", "debugVar");

		Assert.Contains("Debug of constants: maxspeed = 60;", output);
		Assert.Contains("\t0 - 10; m: 2;", output);
		Assert.Contains("doubled = 4;", output);
		Assert.Contains("greet = \"\";", output);
		Assert.DoesNotContain("old =", output);
	}

	[Fact]
	public void ClaClearsTriggers()
	{
		string output = Type($"load {WriteBus()}", "cla", "debugTrigger", "runTrigger kb_door");

		Assert.DoesNotContain("kb_door;", output);
		Assert.DoesNotContain("Running trigger:", output);
	}

	[Fact]
	public void RunMoreKeepsTriggersAndLoadsCurves()
	{
		string config = Path.ChangeExtension(WriteBus(), ".bus");

		// runMore keeps the trigger, so it sets door to 1, and one frame after init gives speed 6,
		// so the curve gives cy 12.
		string output = Type($"runMore {config}", "runTrigger kb_door", "debugVar");

		Assert.Contains("Triggered 'ev_door'", output);
		Assert.Contains("door = 1;", output);
		Assert.Contains("cy = 12;", output);
	}
}
