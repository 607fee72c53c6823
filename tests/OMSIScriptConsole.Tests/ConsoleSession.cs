using static OMSIScriptConsole.OMSIScriptConsole;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OMSIScriptConsole.Tests;

/// <summary>
/// Drives the console's one static state through Console.In and Console.Out, starting each session
/// from a cleared state.
/// </summary>
internal static class ConsoleSession
{
	public static string Type(params string[] lines) => Start(() => Run(), lines.Append("exit"));

	public static string Start(string arg, params string[] lines) => Start(() => Run(arg), lines.Append("exit"));

	public static string StartProgram(string[] args, params string[] lines) =>
		Start(() => typeof(ScriptParser).Assembly.EntryPoint!.Invoke(null, new object[] { args }), lines.Append("exit"));

	public static string Start(Action run, IEnumerable<string> input)
	{
		Console.SetIn(new StringReader("exit"));
		Console.SetOut(TextWriter.Null);
		Run("cla");
		StringWriter output = new();
		Console.SetIn(new StringReader(string.Join("\n", input)));
		Console.SetOut(output);
		run();
		return output.ToString();
	}

	/// <summary>
	/// Writes bus.osc with its constant file, both variable lists and a bus.bus naming all four into
	/// a new folder, and returns the script's path.
	/// </summary>
	public static string WriteBus()
	{
		string folder = Directory.CreateTempSubdirectory("bus").FullName;
		File.WriteAllText(Path.Combine(folder, "bus.osc"), """
			' a comment line
			{init}
				5 (S.L.speed) "hello" (S.$.greet)
			{end}
			{frame}
				(L.L.speed) 1 + (S.L.speed)
				(C.L.maxspeed) (L.L.speed) min (F.L.curve) (S.L.cy)
				(M.L.double)
			{end}
			{macro:double}
				(L.L.cy) 2 * (S.L.doubled)
			{end}
			{trigger:kb_door}
				1 (S.L.door) (T.L.ev_door)
			{end}
			""");
		File.WriteAllLines(Path.Combine(folder, "bus_constfile.txt"),
			["[const]", "maxspeed", "60", "", "[newcurve]", "curve", "[pnt]", "0", "0", "[pnt]", "10", "20", "[pnt]", "20", "30"]);
		File.WriteAllLines(Path.Combine(folder, "bus_varlist.txt"), ["speed", "cy", "doubled", "door"]);
		File.WriteAllLines(Path.Combine(folder, "bus_stringvarlist.txt"), ["greet"]);
		File.WriteAllLines(Path.Combine(folder, "bus.bus"),
			["[varnamelist]", "1", "bus_varlist.txt", "[stringvarnamelist]", "1", "bus_stringvarlist.txt",
			 "[script]", "1", "bus.osc", "[constfile]", "1", "bus_constfile.txt"]);
		return Path.Combine(folder, "bus.osc");
	}
}
