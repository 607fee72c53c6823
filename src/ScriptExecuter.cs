/*
 * Runs a token list as a stack machine over the float, string and register stacks passed in by
 * reference. Each token is tried in a fixed order: control words, numeric literals, named
 * operators, quoted strings, register accessors, bracketed variable, function, macro and trigger
 * accessors. The first match acts and the loop moves on to the next token. {if}, {else} and
 * {endif} keep a per-call stack of branch results, and while any entry is false every other token
 * is skipped. Outside console mode, a token that comes while no entry point is set ends the run.
 * The entry point is stored on the instance and persists across calls.
 */
using System.Globalization;
using System.Text.RegularExpressions;

public class ScriptExecuter
{
    /// <summary>
    /// Tokens that set an entry point. Outside console mode only these may appear while no entry
    /// point is set, so a script has to open with one of them.
    /// </summary>
    public static readonly string[] entryPoints = { "{init}", "{frame}" };

    /// <summary>
    /// Control tokens that are still processed while a false branch is being skipped, so nested
    /// {if}/{endif} pairs keep the branch stack balanced.
    /// </summary>
    public static readonly string[] ifConditions = { "{if}", "{else}", "{endif}" };

    /// <summary>
    /// Kept on the instance rather than per call, so an entry point set by one Execute call still
    /// holds in the next. Only the none value is ever tested, so Init and Frame behave alike here.
    /// </summary>
    private ScriptEntryPoint entryPoint = ScriptEntryPoint.none;

    /// <summary>
    /// The stacks and tables are passed by ref and changed in place, so values pushed by one run
    /// are still there for the next. consoleMode lifts the entry-point requirement. An early return
    /// keeps whatever earlier tokens pushed.
    /// </summary>
    public void Execute(List<string> script, Dictionary<string, List<string>> macros, Dictionary<string, List<string>> triggers, ref FloatStack floatStack, ref FloatStack registryStack, ref StringStack stringStack, ref FloatVariables floatVariables, ref StringVariables stringVariables, ref Constants constants, ref LinearFunction linearFunctions, bool consoleMode)
    {
        // Holds one bool per open {if}. It is local to this call, so a macro's conditionals never
        // reach the caller, and any left open when the tokens run out are dropped.
        List<bool> ifResultStack = new List<bool>();
        foreach (string command in script)
        {
            // Checked before branch skipping, so even a token inside a false branch stops the run
            // when no entry point is set. After {end} clears the entry point, the next non-entry
            // token ends execution.
            if (!consoleMode && entryPoint == ScriptEntryPoint.none && !entryPoints.Contains(command))
            {
                Console.WriteLine("No entry point setted before '" + command + "'.");
                return;
            }
            // Uses Contains(false) rather than testing only the top, because an inner {else} can
            // flip its own entry to true while an outer branch is still false. With [false, true]
            // the tokens are still skipped.
            if (ifResultStack.Contains(false) && !ifConditions.Contains(command))
            {
                continue;
            }
            switch (command)
            {
                case "{init}":
                    entryPoint = ScriptEntryPoint.Init;
                    continue;
                case "{frame}":
                    entryPoint = ScriptEntryPoint.Frame;
                    continue;
                // {end} clears the entry point but leaves open {if} entries untouched.
                case "{end}":
                    entryPoint = ScriptEntryPoint.none;
                    continue;
                case "{if}":
                    // Any nonzero value counts as true, matching the 1/0 results of the comparison
                    // operators; inside a skipped branch no condition was computed, so nothing is
                    // popped.
                    if (ifResultStack.Contains(false) || floatStack.Pop() == 0f)
                    {
                        ifResultStack.Add(false);
                    }
                    else
                    {
                        ifResultStack.Add(true);
                    }
                    continue;
                case "{else}":
                    // An {else} with no open {if} aborts the whole run instead of being skipped,
                    // and {endif} below does the same.
                    if (ifResultStack.Count <= 0)
                    {
                        Console.WriteLine("{else} started before {if} started.");
                        return;
                    }
                    // Replaces the top result with its negation. The negation is appended first,
                    // so the old top sits at Count - 2: [true, true] becomes [true, false] and the
                    // inner else-part is skipped.
                    ifResultStack.Add(!ifResultStack[ifResultStack.Count - 1]);
                    ifResultStack.RemoveAt(ifResultStack.Count - 2);
                    continue;
                case "{endif}":
                    if (ifResultStack.Count <= 0)
                    {
                        Console.WriteLine("{if} ended before started.");
                        return;
                    }
                    // Closes the innermost {if}. Once the last false entry is gone, ordinary
                    // tokens run again.
                    ifResultStack.RemoveAt(ifResultStack.Count - 1);
                    continue;
            }
            // Tested before the operator switch, so '-3' is read as a number while a bare '-'
            // falls through to subtraction. At least one digit is needed before any dot, so '.5'
            // does not match.
            if (new Regex("^([+]{0,1}|[-]{0,1})(?:\\d{1,})(?:\\.\\d{1,})?$").IsMatch(command))
            {
                // en-US formatting makes the dot the decimal separator whatever the current
                // culture, so '-2.5' pushes -2.5.
                floatStack.Push(float.Parse(command, new CultureInfo("en-US").NumberFormat));
                continue;
            }
            switch (command)
            {
                // C# evaluates Pop(1) before Pop(), so the deeper value is the left operand.
                // Pushing 10 then 4 gives 14, 6, 40, 2.5 and 2 for + - * / %.
                case "+":
                    floatStack.Push(floatStack.Pop(1) + floatStack.Pop());
                    continue;
                case "-":
                    floatStack.Push(floatStack.Pop(1) - floatStack.Pop());
                    continue;
                case "*":
                    floatStack.Push(floatStack.Pop(1) * floatStack.Pop());
                    continue;
                case "/":
                    // This is float division, so a zero divisor yields infinity or NaN rather than
                    // an exception.
                    floatStack.Push(floatStack.Pop(1) / floatStack.Pop());
                    continue;
                case "%":
                    floatStack.Push(floatStack.Pop(1) % floatStack.Pop());
                    continue;
                case "/-/":
                    // Negates by dividing by -1: 3 becomes -3, and 0 becomes -0, which still
                    // compares equal to 0.
                    floatStack.Push(floatStack.Pop() / -1f);
                    continue;
                case "$+":
                    // The deeper string comes first: "ab" pushed before "cd" gives "abcd".
                    stringStack.Push(stringStack.Pop(1) + stringStack.Pop());
                    continue;
                // Pops a pattern and a target length, then copies the pattern one character at a
                // time, wrapping to its start, until the count reaches the length. "ab" with 5
                // gives "ababa". A fractional length rounds up (2.5 stops after 3 characters), and
                // zero or a negative length gives an empty string.
                case "$*":
                    {
                        int count = 0;
                        int sourceIndex = 0;
                        string repeated = string.Empty;
                        string pattern = stringStack.Pop();
                        float targetLength = floatStack.Pop();
                        while (count < targetLength)
                        {
                            if (sourceIndex >= pattern.Length)
                            {
                                sourceIndex = 0;
                            }
                            repeated += pattern[sourceIndex];
                            count++;
                            sourceIndex++;
                        }
                        stringStack.Push(repeated);
                        continue;
                    }
                // Comparisons push 1 or 0 onto the float stack with the deeper value on the left,
                // so 3 then 5 gives 1 for '<' and 0 for '>'. '=' is exact float equality.
                case "=":
                    if (floatStack.Pop(1) == floatStack.Pop())
                    {
                        floatStack.Push(1f);
                    }
                    else
                    {
                        floatStack.Push(0f);
                    }
                    continue;
                case ">":
                    if (floatStack.Pop(1) > floatStack.Pop())
                    {
                        floatStack.Push(1f);
                    }
                    else
                    {
                        floatStack.Push(0f);
                    }
                    continue;
                case "<":
                    if (floatStack.Pop(1) < floatStack.Pop())
                    {
                        floatStack.Push(1f);
                    }
                    else
                    {
                        floatStack.Push(0f);
                    }
                    continue;
                case ">=":
                    if (floatStack.Pop(1) >= floatStack.Pop())
                    {
                        floatStack.Push(1f);
                    }
                    else
                    {
                        floatStack.Push(0f);
                    }
                    continue;
                case "<=":
                    if (floatStack.Pop(1) <= floatStack.Pop())
                    {
                        floatStack.Push(1f);
                    }
                    else
                    {
                        floatStack.Push(0f);
                    }
                    continue;
                // Maps 0 to 1 and every nonzero value, NaN included, to 0.
                case "!":
                    if (floatStack.Pop() == 0f)
                    {
                        floatStack.Push(1f);
                    }
                    else
                    {
                        floatStack.Push(0f);
                    }
                    continue;
                case "&&":
                    // Both operands are popped on every path; the non-short-circuit | and & always
                    // run the second pop.
                    if (floatStack.Pop(1) == 0f | floatStack.Pop() == 0f)
                    {
                        floatStack.Push(0f);
                    }
                    else
                    {
                        floatStack.Push(1f);
                    }
                    continue;
                case "||":
                    // Gives 0 only when both operands are 0: 0 and 2 give 1.
                    if (floatStack.Pop(1) == 0f & floatStack.Pop() == 0f)
                    {
                        floatStack.Push(0f);
                    }
                    else
                    {
                        floatStack.Push(1f);
                    }
                    continue;
                case "$=":
                    // String == is ordinal and case-sensitive, so "a" and "A" give 0, unlike the
                    // culture-aware sorting used by the ordering operators below.
                    if (stringStack.Pop(1) == stringStack.Pop())
                    {
                        floatStack.Push(1f);
                    }
                    else
                    {
                        floatStack.Push(0f);
                    }
                    continue;
                case "$>":
                    {
                        // The top is removed, and the element below moves to the top until the
                        // later Pop() in the comparison.
                        List<string> sorted = new List<string> { stringStack.Peek(1), stringStack.Pop() };
                        sorted.Sort();
                        // True when the left string sorts last in default culture ordering, so
                        // equal strings also give 1 here.
                        if (sorted[1] == stringStack.Pop())
                        {
                            floatStack.Push(1f);
                        }
                        else
                        {
                            floatStack.Push(0f);
                        }
                        continue;
                    }
                case "$<":
                    {
                        // Uses the same Peek-then-Pop sequence as $>, but is true only when the
                        // left string does not sort last, so equal strings give 0. "apple" below
                        // "banana" gives 1.
                        List<string> sorted = new List<string> { stringStack.Peek(1), stringStack.Pop() };
                        sorted.Sort();
                        if (sorted[1] != stringStack.Pop())
                        {
                            floatStack.Push(1f);
                        }
                        else
                        {
                            floatStack.Push(0f);
                        }
                        continue;
                    }
                case "$>=":
                    {
                        // Two pops take the top as right and the one below as left, matching the
                        // order of the arithmetic operators.
                        string right = stringStack.Pop();
                        string left = stringStack.Pop();
                        List<string> sorted = new List<string> { left, right };
                        sorted.Sort();
                        // With "b" below "a", sorted is [a, b] and the left "b" is last, giving 1.
                        // The equality test makes equal strings give 1 as well.
                        if (sorted[1] == left || right == left)
                        {
                            floatStack.Push(1f);
                        }
                        else
                        {
                            floatStack.Push(0f);
                        }
                        continue;
                    }
                case "$<=":
                    {
                        string right = stringStack.Pop();
                        string left = stringStack.Pop();
                        List<string> sorted = new List<string> { left, right };
                        sorted.Sort();
                        // True when the left string does not sort last or equals the right one:
                        // "a" below "b" gives 1, and "b" below "a" gives 0.
                        if (sorted[1] != left || right == left)
                        {
                            floatStack.Push(1f);
                        }
                        else
                        {
                            floatStack.Push(0f);
                        }
                        continue;
                    }
                // The trigonometric and exponential functions go through double-precision Math in
                // radians and are cast back to float. arcsin outside -1..1 and sqrt of a negative
                // value give NaN.
                case "sin":
                    floatStack.Push((float)Math.Sin(floatStack.Pop()));
                    continue;
                case "arcsin":
                    floatStack.Push((float)Math.Asin(floatStack.Pop()));
                    continue;
                case "arctan":
                    floatStack.Push((float)Math.Atan(floatStack.Pop()));
                    continue;
                case "min":
                    // Both operands are consumed and only the smaller is pushed; max below mirrors
                    // this with the larger.
                    floatStack.Push(Math.Min(floatStack.Pop(1), floatStack.Pop()));
                    continue;
                case "max":
                    floatStack.Push(Math.Max(floatStack.Pop(1), floatStack.Pop()));
                    continue;
                case "exp":
                    floatStack.Push((float)Math.Exp(floatStack.Pop()));
                    continue;
                case "sqrt":
                    floatStack.Push((float)Math.Sqrt(floatStack.Pop()));
                    continue;
                case "sqr":
                    // Squares through Math.Pow in double precision: -3 gives 9.
                    floatStack.Push((float)Math.Pow(floatStack.Pop(), 2.0));
                    continue;
                case "sgn":
                    // Reads the value with Peek, pushes its sign above it, then Pop(1) removes the
                    // original, which now sits one below the top. So 3 leaves 1 and -0.5 leaves
                    // -1.
                    if (floatStack.Peek() == 0f)
                    {
                        floatStack.Push(0f);
                    }
                    else if (floatStack.Peek() > 0f)
                    {
                        floatStack.Push(1f);
                    }
                    else
                    {
                        floatStack.Push(-1f);
                    }
                    floatStack.Pop(1);
                    continue;
                case "pi":
                    // Pushes pi at float precision, about 3.1415927.
                    floatStack.Push(MathF.PI);
                    continue;
                case "random":
                    {
                        // The deeper value is the minimum and the top is the exclusive maximum,
                        // both truncated to int, so 2 then 6 gives 2 to 5. If the deeper value is
                        // larger it is discarded and the minimum becomes 0, so 6 then 2 gives 0 or
                        // 1.
                        int minimum = 0;
                        if ((int)floatStack.Peek(1) <= (int)floatStack.Peek())
                        {
                            minimum = (int)floatStack.Pop(1);
                        }
                        else
                        {
                            floatStack.Pop(1);
                        }
                        floatStack.Push(Random.Shared.Next(minimum, (int)floatStack.Pop()));
                        continue;
                    }
                case "trunc":
                    // MidpointRounding.ToZero is a directed mode, so every fraction is cut toward
                    // zero: 2.7 gives 2 and -2.7 gives -2.
                    floatStack.Push((float)Math.Round(floatStack.Pop(), MidpointRounding.ToZero));
                    continue;
                case "$length":
                    // Uses Peek, so the string stays on the string stack while its length goes
                    // onto the float stack.
                    floatStack.Push(stringStack.Peek().Length);
                    continue;
                case "$cutEnd":
                    // Peek and Pop read the same top string, and the popped float is how many
                    // characters to drop from the end: "hello" with 2 gives "hel".
                    stringStack.Push(stringStack.Peek().Substring(0, stringStack.Pop().Length - (int)floatStack.Pop()));
                    continue;
                case "$cutBegin":
                    // Drops the given number of leading characters: "hello" with 2 gives "llo".
                    stringStack.Push(stringStack.Pop().Substring((int)floatStack.Pop()));
                    continue;
                case "$IntToStr":
                    // Math.Round rounds halves to even, so 2.5 gives "2" and 3.5 gives "4".
                    stringStack.Push(Math.Round(floatStack.Pop()).ToString());
                    continue;
                // The top string is a format: its first character is the pad and the rest is the
                // total width. The value is truncated toward zero first. "05" with 42.9 gives
                // "00042", and a number wider than the width gives "ERROR".
                case "$IntToStrEnh":
                    {
                        int value = (int)floatStack.Pop();
                        string digits = value.ToString();
                        int totalLength = int.Parse(stringStack.Peek().Substring(1));
                        string padding = stringStack.Pop()[0].ToString();
                        if (digits.Length > totalLength)
                        {
                            stringStack.Push("ERROR");
                        }
                        else if (digits.Length == totalLength)
                        {
                            stringStack.Push(digits);
                        }
                        else
                        {
                            string prefix = string.Empty;
                            // Padding grows one character at a time from a shorter length, so the
                            // loop stops exactly at the width.
                            while (prefix.Length + digits.Length != totalLength)
                            {
                                prefix += padding;
                            }
                            stringStack.Push(prefix + digits);
                        }
                        continue;
                    }
                case "$StrToFloat":
                    {
                        // TryParse here follows the current culture, unlike literal parsing. A
                        // failed parse pushes -1, the same result an input of "-1" produces.
                        if (float.TryParse(stringStack.Pop(), out var result))
                        {
                            floatStack.Push(result);
                        }
                        else
                        {
                            floatStack.Push(-1f);
                        }
                        continue;
                    }
                case "$SetLengthR":
                    // The width is peeked, so it stays on the float stack. PadLeft right-aligns
                    // and returns strings already that long unchanged.
                    stringStack.Push(stringStack.Pop().PadLeft((int)floatStack.Peek()));
                    continue;
                // With "ab" and width 6, PadLeft((6 + 2) / 2 = 4) gives "  ab" and PadRight(6)
                // gives "  ab  ". With width 5 the odd extra space goes to the right.
                case "$SetLengthC":
                    // Peek and Pop hit the same top string; padding left by half of what is missing
                    // and then right to the full length centres it.
                    stringStack.Push(stringStack.Peek().PadLeft(((int)floatStack.Peek() + stringStack.Pop().Length) / 2).PadRight((int)floatStack.Peek()));
                    continue;
                case "$SetLengthL":
                    // Left-aligns by padding on the right, again leaving the width on the float
                    // stack.
                    stringStack.Push(stringStack.Pop().PadRight((int)floatStack.Peek()));
                    continue;
                case "$RemoveSpaces":
                    // Trim removes only leading and trailing whitespace; inner spaces stay.
                    stringStack.Push(stringStack.Pop().Trim());
                    continue;
                case "$msg":
                    // Prints the string stack's dump without popping anything; the next case does
                    // the same for the float stack.
                    Console.WriteLine(stringStack.StackDump());
                    continue;
                case "%stackdump%":
                    Console.WriteLine(floatStack.StackDump());
                    continue;
                case "$d":
                    // $d and d copy the top of the string or float stack onto that same stack.
                    stringStack.Push(stringStack.Peek());
                    continue;
                case "d":
                    floatStack.Push(floatStack.Peek());
                    continue;
            }
            // Replace strips every quote, so the literal "hi" pushes hi and "" pushes an empty
            // string.
            if (new Regex("^[\"]{1}.{0,}[\"]{1}$").IsMatch(command))
            {
                stringStack.Push(command.Replace("\"", string.Empty));
                continue;
            }
            // l0 to l7 push the register value read by Peek(n). Digits 8 and 9 do not match and
            // end up reported as invalid commands.
            if (new Regex("^[l]{1}[0-7]{1}$").IsMatch(command))
            {
                floatStack.Push(registryStack.Peek(int.Parse(command[1].ToString())));
                continue;
            }
            // s0 to s7 write into slot n of the register array by direct index. The float value is
            // only peeked, so it stays on the float stack.
            if (new Regex("^[s]{1}[0-7]{1}$").IsMatch(command))
            {
                registryStack.stack[int.Parse(command[1].ToString())] = floatStack.Peek();
                continue;
            }
            // Bracketed accessors share one shape: '(' kind '.' type '.' name ')'. L loads and S
            // stores; C reads a constant, F calls a linear function, M runs a macro and T reports
            // a trigger. The name needs at least one character.
            if (new Regex("^[(]{1}[L]{1}[.]{1}[L]{1}[.]{1}.+[)]{1}$").IsMatch(command))
            {
                floatStack.Push(floatVariables.GetByCommand(command));
                continue;
            }
            if (new Regex("^[(]{1}[S]{1}[.]{1}[L]{1}[.]{1}.+[)]{1}$").IsMatch(command))
            {
                // Stores take the value by Peek, so it also remains on the float stack; the string
                // store below works the same way.
                floatVariables.SetByCommand(command, floatStack.Peek());
                continue;
            }
            if (new Regex("^[(]{1}[L]{1}[.]{1}[$]{1}[.]{1}.+[)]{1}$").IsMatch(command))
            {
                stringStack.Push(stringVariables.GetByCommand(command));
                continue;
            }
            if (new Regex("^[(]{1}[S]{1}[.]{1}[$]{1}[.]{1}.+[)]{1}$").IsMatch(command))
            {
                stringVariables.SetByCommand(command, stringStack.Peek());
                continue;
            }
            if (new Regex("^[(]{1}[L]{1}[.]{1}[S]{1}[.]{1}.+[)]{1}$").IsMatch(command))
            {
                // System variables come from the static SystemScriptVariables instance rather than
                // from a parameter.
                floatStack.Push(SystemScriptVariables.systemVariables.GetByCommand(command));
                continue;
            }
            if (new Regex("^[(]{1}[C]{1}[.]{1}[L]{1}[.]{1}.+[)]{1}$").IsMatch(command))
            {
                floatStack.Push(constants.GetByCommand(command));
                continue;
            }
            if (new Regex("^[(]{1}[F]{1}[.]{1}[L]{1}[.]{1}.+[)]{1}$").IsMatch(command))
            {
                // Substring(5, Length - 6) strips the five-character prefix and the closing
                // bracket, so "(F.L.speed)" yields "speed". The popped float is passed along with
                // that name, and the result is pushed.
                floatStack.Push(linearFunctions.GetY(command.Substring(5, command.Length - 6), floatStack.Pop()));
                continue;
            }
            if (new Regex("^[(]{1}[M]{1}[.]{1}[L]{1}[.]{1}.+[)]{1}$").IsMatch(command))
            {
                if (macros.ContainsKey(command.Substring(5, command.Length - 6)))
                {
                    // A fresh executer runs the macro with the caller's entry point and shares all
                    // stacks; a macro calling itself recurses without limit.
                    new ScriptExecuter { entryPoint = entryPoint }.Execute(macros[command.Substring(5, command.Length - 6)], macros, triggers, ref floatStack, ref registryStack, ref stringStack, ref floatVariables, ref stringVariables, ref constants, ref linearFunctions, consoleMode);
                    continue;
                }
                // An unknown macro only prints a message, and the run continues with the next
                // token.
                Console.WriteLine("{macro:" + command.Substring(5, command.Length - 6) + "} not found");
                continue;
            }
            if (new Regex("^[(]{1}[T]{1}[.]{1}[L]{1}[.]{1}.+[)]{1}$").IsMatch(command))
            {
                // Triggers are only reported on the console. The (T.F.name) form below also pops a
                // string and prints it with the name.
                Console.WriteLine("Triggered '" + command.Substring(5, command.Length - 6) + "'");
                continue;
            }
            if (new Regex("^[(]{1}[T]{1}[.]{1}[F]{1}[.]{1}.+[)]{1}$").IsMatch(command))
            {
                Console.WriteLine($"Triggered '{stringStack.Pop()}' with '{command.Substring(5, command.Length - 6)}'");
                continue;
            }
            // A token that no rule matched is reported, and execution carries on with the next
            // token.
            Console.WriteLine("Invalid command '" + command + "'.");
        }
    }

    /// <summary>
    /// none is the state before any entry token and again after {end}.
    /// </summary>
    private enum ScriptEntryPoint
    {
        none,
        Init,
        Frame
    }
}
