/*
 * Keeps script float variables by name. Set adds a new name or overwrites an existing one, and Get
 * returns zero for a name that is unset, so reading a missing name never fails.
 */
using System;
using System.Collections.Generic;

public class FloatVariables
{
    private Dictionary<string, float> variables = new Dictionary<string, float>();

    public float Get(string name) => this.variables.ContainsKey(name) ? this.variables[name] : 0.0f;

    /// <summary>
    /// The ByCommand forms remove the first five characters and the last one of the command to get
    /// the name. A command shorter than six characters throws.
    /// </summary>
    public float GetByCommand(string command) => this.Get(command.Substring(5, command.Length - 6));

    public void Set(string name, float value)
    {
        if (!this.variables.ContainsKey(name))
        {
            this.variables.Add(name, value);
        }
        else
        {
            this.variables[name] = value;
        }
    }

    public void SetByCommand(string command, float value) => this.Set(command.Substring(5, command.Length - 6), value);

    public void Debug()
    {
        foreach (KeyValuePair<string, float> variable in this.variables)
            Console.WriteLine($"Debug of float variables: {variable.Key} = {variable.Value};");
    }

    public void Clear() => this.variables.Clear();
}
