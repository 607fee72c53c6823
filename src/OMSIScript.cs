/*
 * Bundles the full state of one script: two float stacks, a string stack, float and string
 * variables, constants, curves, the init and frame command lists, macros and triggers. Init and
 * Frame each run one command list against this shared state through a fresh ScriptExecuter.
 */
using System.Collections.Generic;

public class OMSIScript
{
    public FloatStack floatStack = new FloatStack();
    public FloatStack registryStack = new FloatStack();
    public StringStack stringStack = new StringStack();
    public FloatVariables floatVariables = new FloatVariables();
    public StringVariables stringVariables = new StringVariables();
    public Constants constants = new Constants();
    public LinearFunction linearFunctions = new LinearFunction();
    /// <summary>
    /// These are command lists, with macros and triggers keyed by name. They are handed to the
    /// executer and are not changed here.
    /// </summary>
    public List<string> init = new List<string>();
    public List<string> frame = new List<string>();
    public Dictionary<string, List<string>> macros = new Dictionary<string, List<string>>();
    public Dictionary<string, List<string>> triggers = new Dictionary<string, List<string>>();

    public void Init()
    {
        // The state is passed by ref, so if the executer replaces any of these objects the new one
        // stays on this script. Init and Frame share the same objects, so values set during Init
        // are visible to Frame.
        new ScriptExecuter().Execute(this.init, this.macros, this.triggers, ref this.floatStack, ref this.registryStack, ref this.stringStack, ref this.floatVariables, ref this.stringVariables, ref this.constants, ref this.linearFunctions, true);
    }

    public void Frame()
    {
        new ScriptExecuter().Execute(this.frame, this.macros, this.triggers, ref this.floatStack, ref this.registryStack, ref this.stringStack, ref this.floatVariables, ref this.stringVariables, ref this.constants, ref this.linearFunctions, true);
    }
}
