/*
 * Reads text files into a Constants table and into named piecewise linear curves. Each parser
 * scans line by line for marker lines and takes the lines after a marker as its fields. Both
 * parsers return null when the file does not exist.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;

public static class ConstantsParser
{
    public static Constants ParseConstants(string filePath)
    {
        Constants constants = new Constants();

        if (!File.Exists(filePath))
            return null;
        string[] lines = File.ReadAllLines(filePath);
        for (int index = 0; index < lines.Length; ++index)
        {
            // A [const] marker is followed by a name line and a value line, and a blank name line
            // skips the entry. A marker on the last line makes the index+1 read throw, and one on
            // the next-to-last line makes the index+2 read throw.
            if (lines[index] == "[const]" && !string.IsNullOrEmpty(lines[index + 1]))
            {
                // An unparsable value is stored as zero because TryParse leaves zero on failure;
                // parsing uses the invariant culture, so the dot is the decimal separator.
                float.TryParse(lines[index + 2], CultureInfo.InvariantCulture, out float result);
                constants.Set(lines[index + 1], result);
                // Steps past the name and value lines so they are not scanned again as markers.
                index += 2;
            }
        }
        return constants;
    }

    public static LinearFunction ParseFunctions(string filePath)
    {
        LinearFunction linearFunction = new LinearFunction();
        string[] lines;
        if (File.Exists(filePath))
        {
            lines = File.ReadAllLines(filePath);
        }
        else
        {
            return null;
        }
        // key stays empty until the first [newcurve], so any [pnt] lines before it are ignored.
        string key = string.Empty;
        bool isStart = false;
        float previousX = 0.0f;
        float previousY = 0.0f;
        for (int index = 0; index < lines.Length; ++index)
        {
            // A repeated curve name reuses its list, so later points add segments to the same
            // curve. Resetting isStart keeps the first point of a new block from being joined to
            // the last point of the previous block.
            if (lines[index] == "[newcurve]")
            {
                previousX = 0.0f;
                previousY = 0.0f;
                isStart = true;
                key = lines[index + 1];
                if (!linearFunction.linearFunctions.ContainsKey(key))
                    linearFunction.linearFunctions.Add(key, new List<LinearFunction>());
                ++index;
            }
            else if (!string.IsNullOrEmpty(key) && lines[index] == "[pnt]")
            {
                // Each point after the first closes a segment that starts at the previous point.
                // For example, points (0,0), (10,5), (20,5) give segments 0-10 and 10-20. Unlike
                // constants, a value that will not parse here throws a FormatException.
                if (!isStart)
                {
                    linearFunction.linearFunctions[key].Add(new LinearFunction(previousX, previousY, float.Parse(lines[index + 1], CultureInfo.InvariantCulture), float.Parse(lines[index + 2], CultureInfo.InvariantCulture)));
                    previousX = float.Parse(lines[index + 1], CultureInfo.InvariantCulture);
                    previousY = float.Parse(lines[index + 2], CultureInfo.InvariantCulture);
                }
                else
                {
                    previousX = float.Parse(lines[index + 1], CultureInfo.InvariantCulture);
                    previousY = float.Parse(lines[index + 2], CultureInfo.InvariantCulture);
                    isStart = false;
                }
            }
        }
        return linearFunction;
    }
}
