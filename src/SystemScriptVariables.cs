/// <summary>
/// Holds one static SystemVariables instance, read by the executer's (L.S.name) commands.
/// </summary>
public static class SystemScriptVariables
{
    public static SystemVariables systemVariables = new SystemVariables();
}
