/*
 * Starts the console. A first argument naming an existing .osc file becomes a "run" command;
 * otherwise the joined arguments become the first command.
 */
using static OMSIScriptConsole.OMSIScriptConsole;

namespace OMSIScriptConsole;

internal static class Program
{
	[STAThread]
	private static void Main(string[] args)
	{
		if (args.Length != 0)
			if (Path.Exists(args[0]) && Path.GetExtension(args[0]) == ".osc")
			{
				Run("run " + args[0]);
				return;
			}
		string line = string.Join(" ", args);

		if (!string.IsNullOrEmpty(line))
			Run(line);
		else
			Run();
	}
}
