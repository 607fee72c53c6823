/*
 * Keeps script string variables by name, and an unset name reads as an empty string. The ByCommand
 * forms remove the first five characters and the last one of the command to get the name, and a
 * command shorter than six characters throws.
 */
using System;
using System.Collections.Generic;

public class StringVariables
{
    private Dictionary<string, string> variables = new Dictionary<string, string>();

    public string Get(string name) => this.variables.ContainsKey(name) && this.variables[name] != null ? this.variables[name] : string.Empty;

    public string GetByCommand(string command) => this.Get(command.Substring(5, command.Length - 6));

    public void Set(string name, string value)
    {
        // A null value is stored as an empty string, so Get never returns null for a name that has
        // been set.
        if (value == null)
            value = string.Empty;
        if (!this.variables.ContainsKey(name))
            this.variables.Add(name, value);
        else
            this.variables[name] = value;
    }

    public void SetByCommand(string command, string value) => this.Set(command.Substring(5, command.Length - 6), value);

    public void Debug()
    {
        foreach (KeyValuePair<string, string> variable in this.variables)
            Console.WriteLine($"Debug of string variables: {variable.Key} = \"{variable.Value}\";");
    }

    public void Clear() => this.variables.Clear();
}
