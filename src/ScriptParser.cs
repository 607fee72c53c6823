/// <summary>
/// Turns script text into an OMSIScript in two passes. The first pass reads each non-empty line not
/// starting with an apostrophe and splits it into tokens. Splits happen at spaces, at operator
/// characters, and around quoted, parenthesised or braced groups, and all tokens go into one list.
/// The second pass walks that list and moves the contents of {frame}, {macro:name} and
/// {trigger:name} sections, up to their {end}, into the frame list and the macro and trigger
/// tables. Everything else, {init} and its {end} included, stays as init commands. The file
/// overload returns null when the file does not exist.
/// </summary>
public static class ScriptParser
{
    public static OMSIScript Parse(string[] scriptLines)
    {
        return Parse(null, scriptLines, parseFromFile: false);
    }

    public static OMSIScript Parse(string filePath)
    {
        return Parse(filePath, null, parseFromFile: true);
    }

    /// <summary>
    /// filePath is read only when parseFromFile is set, and scriptLines only when it is not.
    /// </summary>
    private static OMSIScript Parse(string filePath, string[] scriptLines, bool parseFromFile)
    {
        string[] lines;
        if (parseFromFile)
        {
            if (!File.Exists(filePath))
            {
                return null;
            }
            lines = File.ReadAllLines(filePath);
        }
        else
        {
            lines = scriptLines;
        }
        OMSIScript script = new OMSIScript();
        List<string> initCommands = new List<string>();
        List<string> frameCommands = new List<string>();
        Dictionary<string, List<string>> macros = new Dictionary<string, List<string>>();
        Dictionary<string, List<string>> triggers = new Dictionary<string, List<string>>();
        bool inFrame = false;
        string currentMacro = string.Empty;
        string currentTrigger = string.Empty;
        int index;
        // An opener starts a grouped token that keeps spaces and operators until a closing
        // character. The quote serves as both, since the opener test is skipped while inside a
        // group.
        Dictionary<string, string> validSeperateParenthesis = new Dictionary<string, string>
        {
            { "\"", "\"" },
            { "(", ")" },
            { "{", "}" }
        };
        // A listed character outside a group flushes the pending token and starts a new one, so "1
        // 2<" yields "1", "2" and "<".
        List<string> validOperators = new List<string>
        {
            "$", "||", "!",
            "<", ">", "<=", ">=", "$.+", "sin", "arcsin", "arctan", "min",
            "max", "exp", "sqrt", "sqr", "sgn", "pi", "random", "trunc"
        };
        string currentLine = string.Empty;
        foreach (string rawLine in lines)
        {
            string line = rawLine.Trim();
            // A token still pending from the previous line is flushed first, so no token spans
            // lines, not even an unclosed quote.
            if (!string.IsNullOrEmpty(currentLine))
            {
                initCommands.Add(currentLine);
                currentLine = string.Empty;
            }
            // Blank lines and lines starting with an apostrophe produce no tokens.
            if (!string.IsNullOrEmpty(line) && line[0] != '\'')
            {
                bool ignoreInside = false;
                index = 0;
                while (index < line.Length)
                {
                    string character = line[index].ToString();
                    if (validSeperateParenthesis.ContainsKey(character) && !ignoreInside)
                    {
                        if (!string.IsNullOrEmpty(currentLine))
                        {
                            initCommands.Add(currentLine);
                            currentLine = string.Empty;
                        }
                        currentLine += character;
                        ignoreInside = true;
                    }
                    else if (validSeperateParenthesis.ContainsValue(character) && ignoreInside)
                    {
                        currentLine += character;
                        if (!string.IsNullOrEmpty(currentLine))
                        {
                            initCommands.Add(currentLine);
                        }
                        currentLine = string.Empty;
                        ignoreInside = false;
                    }
                    // An operator right after a lone "$" joins it, so "$>=" stays one token.
                    else if (validOperators.Contains(character) && !ignoreInside && currentLine != "$")
                    {
                        if (!string.IsNullOrEmpty(currentLine))
                        {
                            initCommands.Add(currentLine);
                            currentLine = string.Empty;
                        }
                        currentLine += character;
                        ignoreInside = false;
                    }
                    else if (character == " " && !ignoreInside)
                    {
                        // Outside a group a space only ends the pending token, so runs of spaces
                        // create no empty tokens.
                        if (!string.IsNullOrEmpty(currentLine))
                        {
                            initCommands.Add(currentLine);
                            currentLine = string.Empty;
                        }
                        ignoreInside = false;
                    }
                    else
                    {
                        currentLine += character;
                    }
                    index++;
                }
            }
        }
        // The last pending token is added even when empty, because the next loop removes empty
        // entries.
        initCommands.Add(currentLine);
        // Tokens are removed from the list as they are routed, and each j-- keeps the index on the
        // element that slid into the removed slot.
        for (int j = 0; j < initCommands.Count; j++)
        {
            if (string.IsNullOrEmpty(initCommands[j].Trim()))
            {
                initCommands.RemoveAt(j);
                j--;
            }
            else if (initCommands[j].StartsWith("{frame}"))
            {
                inFrame = true;
                currentMacro = string.Empty;
                currentTrigger = string.Empty;
                initCommands.RemoveAt(j);
                j--;
            }
            else if (inFrame && initCommands[j] != "{end}")
            {
                frameCommands.Add(initCommands[j]);
                initCommands.RemoveAt(j);
                j--;
            }
            else if (currentMacro != string.Empty && initCommands[j] != "{end}")
            {
                // Two macro blocks with the same name are joined into one body rather than
                // rejected; triggers below behave the same way.
                if (!macros.ContainsKey(currentMacro))
                {
                    macros.Add(currentMacro, new List<string> { initCommands[j].Trim() });
                }
                else
                {
                    macros[currentMacro].Add(initCommands[j].Trim());
                }
                initCommands.RemoveAt(j);
                j--;
            }
            else
            {
                // {end} closes an open frame, macro or trigger section and is dropped. With no
                // section open it stays in the init list for the executer.
                if ((inFrame || currentMacro != string.Empty || currentTrigger != string.Empty) && initCommands[j] == "{end}")
                {
                    inFrame = false;
                    currentMacro = string.Empty;
                    currentTrigger = string.Empty;
                    initCommands.RemoveAt(j);
                    j--;
                    continue;
                }
                if (initCommands[j].StartsWith("{macro:"))
                {
                    inFrame = false;
                    // Substring(7, Length - 8) strips "{macro:" and the closing brace, so
                    // "{macro:blink}" gives "blink".
                    currentMacro = initCommands[j].Substring(7, initCommands[j].Length - 8);
                    currentTrigger = string.Empty;
                    initCommands.RemoveAt(j);
                    j--;
                }
                else if (currentTrigger != string.Empty && initCommands[j] != "{end}")
                {
                    if (!triggers.ContainsKey(currentTrigger))
                    {
                        triggers.Add(currentTrigger, new List<string> { initCommands[j].Trim() });
                    }
                    else
                    {
                        triggers[currentTrigger].Add(initCommands[j].Trim());
                    }
                    initCommands.RemoveAt(j);
                    j--;
                }
                else if (initCommands[j].StartsWith("{trigger:"))
                {
                    inFrame = false;
                    currentMacro = string.Empty;
                    // "{trigger:" is nine characters, so "{trigger:door}" gives "door".
                    currentTrigger = initCommands[j].Substring(9, initCommands[j].Length - 10);
                    initCommands.RemoveAt(j);
                    j--;
                }
            }
        }
        script.init = initCommands;
        script.frame = frameCommands;
        script.macros = macros;
        script.triggers = triggers;
        return script;
    }
}
