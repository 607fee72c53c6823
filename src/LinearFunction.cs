/*
 * Serves both as a container of named piecewise linear curves and as a single segment of such a
 * curve. The parser fills linearFunctions with segments built by the four-argument constructor.
 * GetY then finds the segment that covers x on the named curve and evaluates it.
 */
using System;
using System.Collections.Generic;

public class LinearFunction
{
    /// <summary>
    /// Only the container instance uses this dictionary; segment instances leave it empty.
    /// </summary>
    public Dictionary<string, List<LinearFunction>> linearFunctions { get; private set; } = new();
    private float xStart;
    private float xEnd;
    private float m;
    private float b;

    public LinearFunction()
    {
        this.linearFunctions = new Dictionary<string, List<LinearFunction>>();
    }

    public LinearFunction(float x1, float y1, float x2, float y2)
    {
        this.xStart = x1;
        this.xEnd = x2;
        this.m = (y2 - y1) / (x2 - x1);
        // Computes b = y1 - m*x1, written as a negation. For example, (0,0)-(10,5) gives m = 0.5
        // and b = 0. When x1 equals x2, float division gives an infinite or NaN slope.
        this.b = (this.m * x1 - y1) / -1.0f;
    }

    public float GetY(string name, float x)
    {
        if (!this.linearFunctions.ContainsKey(name))
            return 0.0f;
        List<LinearFunction> linearFunctionList = this.linearFunctions[name];
        // Below the first segment the result is held at that segment's start value, and above the
        // last segment at its end value, so the curve is clamped rather than extended. A curve
        // with only one point has an empty list, and reading index 0 here throws.
        if (x < linearFunctionList[0].xStart)
            return linearFunctionList[0].m * linearFunctionList[0].xStart + linearFunctionList[0].b;
        if (x > linearFunctionList[linearFunctionList.Count - 1].xEnd)
            return linearFunctionList[linearFunctionList.Count - 1].m * linearFunctionList[linearFunctionList.Count - 1].xEnd + linearFunctionList[linearFunctionList.Count - 1].b;
        // Segments are tried in stored order, so at a shared end point the earlier segment wins.
        // An x that falls in a gap between segments returns zero.
        foreach (LinearFunction linearFunction in linearFunctionList)
        {
            if (x >= linearFunction.xStart && x <= linearFunction.xEnd)
                return linearFunction.m * x + linearFunction.b;
        }
        return 0.0f;
    }

    public void Debug()
    {
        foreach (KeyValuePair<string, List<LinearFunction>> curve in this.linearFunctions)
        {
            Console.WriteLine("Function " + curve.Key + ":");
            foreach (LinearFunction segment in curve.Value)
                Console.WriteLine($"\t{segment.xStart} - {segment.xEnd}; m: {segment.m}; b: {segment.b};");
        }
    }
}
