/*
 * Holds a fixed set of named system values as floats, seeded when the object is created. Most
 * entries start at zero, Weather_Temperature starts at 15, and the time and date entries come from
 * the local clock. Set changes only names that are already in the table and prints a message for
 * any other name, so scripts cannot add new system variables.
 */
using System;
using System.Collections.Generic;

public class SystemVariables
{
    /// <summary>
    /// Time is stored as seconds since local midnight. For example, 14:30:15 gives 14*3600 + 30*60
    /// + 15 = 52215.
    /// </summary>
    private Dictionary<string, float> variables = new Dictionary<string, float>()
    {
        {
            "NightlightA",
            0.0f
        },
        {
            "InUse",
            0.0f
        },
        {
            "TrafficLightPhase",
            0.0f
        },
        {
            "TrafficLightApproach",
            0.0f
        },
        {
            "Colorscheme",
            0.0f
        },
        {
            "Signal",
            0.0f
        },
        {
            "NextSignal",
            0.0f
        },
        {
            "Refresh_Strings",
            0.0f
        },
        {
            "Switch",
            0.0f
        },
        {
            "Timegap",
            0.0f
        },
        {
            "GetTime",
            0.0f
        },
        {
            "NoSound",
            0.0f
        },
        {
            "Pause",
            0.0f
        },
        {
            "Time",
            DateTime.Now.Hour * 3600 + DateTime.Now.Minute * 60 + DateTime.Now.Second
        },
        {
            "Day",
            DateTime.Today.Day
        },
        {
            "Month",
            DateTime.Today.Month
        },
        {
            "Year",
            DateTime.Today.Year
        },
        {
            "DayOfYear",
            DateTime.Today.DayOfYear
        },
        {
            "mouse_x",
            0.0f
        },
        {
            "mouse_y",
            0.0f
        },
        {
            "PrecipType",
            0.0f
        },
        {
            "PrecipRate",
            0.0f
        },
        {
            "coll_pos_x",
            0.0f
        },
        {
            "coll_pos_y",
            0.0f
        },
        {
            "coll_pos_z",
            0.0f
        },
        {
            "coll_energy",
            0.0f
        },
        {
            "Weather_Temperature",
            15f
        },
        {
            "Weather_AbsHum",
            0.0f
        },
        {
            "wearlifespan",
            0.0f
        },
        {
            "AutoClutch",
            0.0f
        },
        {
            "SunAlt",
            0.0f
        }
    };

    public float Get(string name)
    {
        return this.variables.ContainsKey(name) ? this.variables[name] : 0.0f;
    }

    /// <summary>
    /// Removes the first five characters and the last one of the command to get the name. A command
    /// shorter than six characters throws.
    /// </summary>
    public float GetByCommand(string command)
    {
        return this.Get(command.Substring(5, command.Length - 6));
    }

    public void Set(string name, float value)
    {
        if (!this.variables.ContainsKey(name))
        {
            Console.WriteLine("System variable '" + name + "' does not exist.");
        }
        else
        {
            this.variables[name] = value;
        }
    }

    /// <summary>
    /// Must be called to move Time and the date entries forward. Without it they keep the values
    /// from construction or from the last call.
    /// </summary>
    public void SetRealData()
    {
        this.variables["Time"] = DateTime.Now.Hour * 3600 + DateTime.Now.Minute * 60 + DateTime.Now.Second;
        this.variables["Day"] = DateTime.Today.Day;
        this.variables["Month"] = DateTime.Today.Month;
        this.variables["Year"] = DateTime.Today.Year;
        this.variables["DayOfYear"] = DateTime.Today.DayOfYear;
    }

    public void Debug()
    {
        foreach (KeyValuePair<string, float> variable in this.variables)
            Console.WriteLine($"Debug of system variables: {variable.Key} = {variable.Value};");
    }

    /// <summary>
    /// Keeps every name but sets its value to zero. After this, Time and the date entries read zero
    /// until SetRealData runs, and Weather_Temperature no longer holds 15.
    /// </summary>
    public void Clear()
    {
        foreach (string key in this.variables.Keys)
            this.variables[key] = 0.0f;
    }
}
