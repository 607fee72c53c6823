using System.Collections.Generic;
using System.Globalization;
using System.IO;

public static class ConstantsParser
{
    /// <summary>
    /// Returns null when the file is missing, not an empty set. Each "[const]" line is followed by
    /// the name line and then the value line.
    /// </summary>
    public static Constants ParseConstants(string filePath)
    {
        Constants constants = new Constants();

        if (!File.Exists(filePath))
            return null;
        string[] strArray = File.ReadAllLines(filePath);
        for (int index = 0; index < strArray.Length; ++index)
        {
            // A "[const]" on the last line reads past the array and throws.
            if (strArray[index] == "[const]" && !string.IsNullOrEmpty(strArray[index + 1]))
            {
                float result;
                // An unparsable value is stored as zero because TryParse leaves zero on failure;
                // parsing uses the invariant culture, so the dot is the decimal separator.
                float.TryParse(strArray[index + 2], CultureInfo.InvariantCulture, out result);
                constants.Set(strArray[index + 1], result);
                // Skips the name and value lines so they are not tested as markers.
                index += 2;
            }
        }
        return constants;
    }

    /// <summary>
    /// Builds curves from "[newcurve]" name lines followed by "[pnt]" lines, each with an x line
    /// and a y line. Consecutive points become one segment each, so three points give two segments.
    /// </summary>
    public static LinearFunction ParseFunctions(string filePath)
    {
        LinearFunction linearFunction = new LinearFunction();
        string[] strArray;
        if (File.Exists(filePath))
        {
            strArray = File.ReadAllLines(filePath);
        }
        else
        {
            return null;
        }
        string key = string.Empty;
        bool isStart = false;
        float num1 = 0.0f;
        float num2 = 0.0f;
        for (int index = 0; index < strArray.Length; ++index)
        {
            if (strArray[index] == "[newcurve]")
            {
                num1 = 0.0f;
                num2 = 0.0f;
                isStart = true;
                // A repeated curve name appends to the existing segment list rather than starting
                // over.
                key = strArray[index + 1];
                if (!linearFunction.linearFunctions.ContainsKey(key))
                    linearFunction.linearFunctions.Add(key, new List<LinearFunction>());
                ++index;
            }
            else if (!string.IsNullOrEmpty(key) && strArray[index] == "[pnt]")
            {
                // The first point only sets the start, so a curve with one point has no segments.
                if (!isStart)
                {
                    // Malformed numbers throw here, unlike constants which fall back to zero.
                    linearFunction.linearFunctions[key].Add(new LinearFunction(num1, num2, float.Parse(strArray[index + 1], CultureInfo.InvariantCulture), float.Parse(strArray[index + 2], CultureInfo.InvariantCulture)));
                    num1 = float.Parse(strArray[index + 1], CultureInfo.InvariantCulture);
                    num2 = float.Parse(strArray[index + 2], CultureInfo.InvariantCulture);
                }
                else
                {
                    num1 = float.Parse(strArray[index + 1], CultureInfo.InvariantCulture);
                    num2 = float.Parse(strArray[index + 2], CultureInfo.InvariantCulture);
                    isStart = false;
                }
            }
        }
        return linearFunction;
    }
}
