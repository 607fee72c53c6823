/*
 * Keeps named float constants in a dictionary. Set adds a new name or overwrites an existing one,
 * and Get returns zero for a name that was never set.
 */
using System;
using System.Collections.Generic;

public class Constants
{
    public Dictionary<string, float> constants { get; private set; } = new();
    public void Set(string name, float value)
    {
        if (constants.ContainsKey(name))
        {
            constants[name] = value;
        }
        else
        {
            constants.Add(name, value);
        }
    }

    public float Get(string name)
    {
        return constants.ContainsKey(name) ? constants[name] : 0.0f;
    }

    public float GetByCommand(string command)
    {
        // Removes the first five characters and the last one of the command, then looks up what is
        // left. A command shorter than six characters throws.
        return Get(command.Substring(5, command.Length - 6));
    }

    public void Debug()
    {
        foreach (KeyValuePair<string, float> constant in constants)
        {
            Console.WriteLine($"Debug of constants: {constant.Key} = {constant.Value};");
        }
    }

    public void Clear()
    {
        constants.Clear();
    }
}
