/*
 * Tests the parser, operators, constant files and stacks directly, without the console. Most tests
 * pass loose tokens, which land in the init section, and run them through Init. They then read the
 * stack arrays top first, where unused slots show 0 or an empty string.
 */
using System.Globalization;

namespace OMSIScriptConsole.Tests;

/// <summary>
/// The rules the jobs rest on: the parser's sections and tokens, the operators, constant and curve
/// files, and the stacks.
/// </summary>
public class ScriptRuleTests
{
	/// <summary>
	/// Lines outside any section go to init, so calling Init runs them.
	/// </summary>
	private static OMSIScript Execute(params string[] lines)
	{
		OMSIScript script = ScriptParser.Parse(lines);
		script.Init();
		return script;
	}

	[Fact]
	public void ParserSortsTokensIntoSections()
	{
		OMSIScript script = ScriptParser.Parse([
			"' a comment", "{init}", "1 (S.L.a b)", "{end}", "{frame}", "\"x y\" \"z\" $+ 1 2 <= {if}", "{endif}", "{end}",
			"{macro:m}", "2", "{end}", "{trigger:t}", "3 (T.L.u)", "{end}"]);

		// The section markers stay in init's token list but not in frame's. The comment line is
		// dropped, and the quoted string and the bracketed name keep their spaces.
		Assert.Equal(["{init}", "1", "(S.L.a b)", "{end}"], script.init);
		Assert.Equal(["\"x y\"", "\"z\"", "$+", "1", "2", "<=", "{if}", "{endif}"], script.frame);
		Assert.Equal(["2"], script.macros["m"]);
		Assert.Equal(["3", "(T.L.u)"], script.triggers["t"]);
		Assert.Null(ScriptParser.Parse("missing.osc"));
	}

	[Fact]
	public void BinaryOperatorsTakeTheValueBelowTheTopAsLeftOperand()
	{
		OMSIScript script = Execute("5 3 - 7 2 / 7 2 % 2 3 > 1 -2.5 min \"ab\" \"c\" $+");

		// Worked top first: min(1,-2.5) is -2.5, 2>3 is 0, 7%2 is 1, 7/2 is 3.5 and 5-3 is 2.
		Assert.Equal([-2.5f, 0f, 1f, 3.5f, 2f, 0f, 0f, 0f], script.floatStack.stack);
		Assert.Equal("abc", script.stringStack.Peek());
	}

	[Fact]
	public void FalseConditionSilencesNestedBranchesAndElseFlipsIt()
	{
		OMSIScript script = Execute("9 0 {if} 1 {if} 5 {endif} {else} 1 {if} 6 {else} 7 {endif} {endif} 8");

		// The false {if} pops its 0 and skips the whole nested block. {else} then lets the inner
		// {if} push 6, and 8 follows.
		Assert.Equal([8f, 6f, 9f, 0f], script.floatStack.stack[..4]);
	}

	[Fact]
	public void UnmatchedElseOrEndifStopsTheRun()
	{
		StringWriter output = new();
		Console.SetOut(output);

		OMSIScript script = Execute("1 {else} 2");
		Execute("{endif}");

		// The run stops at the unmatched {else}, so 2 is never pushed.
		Assert.Equal([1f, 0f], script.floatStack.stack[..2]);
		Assert.Contains("{else} started before {if} started.", output.ToString());
		Assert.Contains("{if} ended before started.", output.ToString());
	}

	[Fact]
	public void OnlyPlainDecimalsAreNumbers()
	{
		StringWriter output = new();
		Console.SetOut(output);

		OMSIScript script = Execute("1e3 -2.5 +4");

		Assert.Contains("Invalid command '1e3'.", output.ToString());
		// 1e3 is rejected, while a leading minus or plus sign is accepted.
		Assert.Equal([4f, -2.5f, 0f], script.floatStack.stack[..3]);
	}

	[Fact]
	public void StringOperatorsRepeatPadAndCut()
	{
		OMSIScript script = Execute("5 \"ab\" $* 123 \"x2\" $IntToStrEnh 42 \"05\" $IntToStrEnh 2 \"hello\" $cutEnd 2 \"hello\" $cutBegin");

		// Read bottom to top: "ab" is repeated to length 5, format "x2" gives ERROR for 123, "05"
		// pads 42 to five digits, and $cutEnd and $cutBegin each remove two characters from
		// "hello".
		Assert.Equal(["llo", "hel", "00042", "ERROR", "ababa"], script.stringStack.stack[..5]);
	}

	[Fact]
	public void ConstantFileReadsConstantsAndClampedCurves()
	{
		string file = Path.GetTempFileName();
		File.WriteAllLines(file, ["[const]", "a", "2.5", "[const]", "b", "x", "[newcurve]", "c", "[pnt]", "0", "1", "[pnt]", "2", "5.0"]);
		CultureInfo culture = CultureInfo.CurrentCulture;
		// German culture writes decimals with a comma, so reading "2.5" as 2.5 shows that parsing
		// does not follow the current culture.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");

		Constants constants = ConstantsParser.ParseConstants(file);
		LinearFunction curves = ConstantsParser.ParseFunctions(file);
		CultureInfo.CurrentCulture = culture;

		Assert.Equal(2.5f, constants.Get("a"));
		Assert.Equal(0f, constants.Get("b"));
		// Points (0,1) and (2,5) give 3 at x 1. An x beyond either end takes the nearest end's y,
		// and an unknown curve gives 0.
		Assert.Equal([1f, 3f, 5f, 0f], [curves.GetY("c", -1), curves.GetY("c", 1), curves.GetY("c", 9), curves.GetY("none", 1)]);
		Assert.Null(ConstantsParser.ParseConstants("missing.txt"));
		Assert.Null(ConstantsParser.ParseFunctions("missing.txt"));
	}

	[Fact]
	public void StacksKeepEightSlotsAndGiveEmptyValuesWhenEmpty()
	{
		OMSIScript script = Execute("1 2 3 4 5 6 7 8 9 \"a\"");
		script.stringStack.Pop();

		// Nine pushes into eight slots drop the first value, 1, off the bottom.
		Assert.Equal([9f, 8f, 7f, 6f, 5f, 4f, 3f, 2f], script.floatStack.stack);
		Assert.Equal(string.Empty, script.stringStack.Pop());
		Assert.Equal(0f, new FloatStack().Pop());
	}

	[Fact]
	public void ParserKeepsStringComparisonsAsOneToken()
	{
		OMSIScript script = ScriptParser.Parse(["$> $< $>= $<= < > <= >= $= $+ $msg"]);

		Assert.Equal(["$>", "$<", "$>=", "$<=", "<", ">", "<=", ">=", "$=", "$+", "$msg"], script.init);
	}

	[Fact]
	public void StringComparisonsCompareTheTwoTopStringsAndRemoveBoth()
	{
		OMSIScript script = Execute("\"z\" \"b\" \"a\" $> \"a\" \"b\" $< \"b\" \"a\" $>= \"b\" \"a\" $<=");

		// The string below the top is the left operand, so "b" > "a" gives 1 and "b" <= "a" gives
		// 0. Each comparison removes both strings, leaving only "z".
		Assert.Equal([0f, 1f, 1f, 1f, 0f], script.floatStack.stack[..5]);
		Assert.Equal(["z", ""], script.stringStack.stack[..2]);
	}

	[Fact]
	public void LogicalOperatorsPopBothOperands()
	{
		OMSIScript script = Execute("0 1 && 1 1 ||");

		// 0 && 1 gives 0 and 1 || 1 gives 1, and the zero below them shows that no operand was
		// left behind.
		Assert.Equal([1f, 0f, 0f], script.floatStack.stack[..3]);
	}

	[Fact]
	public void RegisterStoreKeepsTheOtherRegisters()
	{
		OMSIScript script = Execute("1 s0 2 s1 3 s0 l1 l0");

		Assert.Equal([3f, 2f, 0f], script.registryStack.stack[..3]);
		// Storing does not pop, so 3 stays on the float stack under the loaded 2 and 3. Storing 3
		// into s0 leaves register 1 at 2.
		Assert.Equal([3f, 2f, 3f], script.floatStack.stack[..3]);
	}

	[Fact]
	public void SetLengthCentresTheStringAndKeepsTheLength()
	{
		OMSIScript script = Execute("10 \"abc\" $SetLengthC 6 \"ab\" $SetLengthL 6 \"ab\" $SetLengthR");

		// For 10 and "abc", the seven spaces split into 3 before and 4 after, and each target
		// length stays on the float stack.
		Assert.Equal(["    ab", "ab    ", "   abc    "], script.stringStack.stack[..3]);
		Assert.Equal([6f, 6f, 10f], script.floatStack.stack[..3]);
	}
}
