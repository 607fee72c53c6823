/// <summary>
/// Holds a fixed stack of eight string slots with slot 0 as the top, and works the same way as the
/// float stack. Push shifts slots down and drops slot 7, while Pop shifts slots up and refills slot
/// 7 with an empty string. The constructor and Clear set every slot to an empty string, so unused
/// slots never read as null, though Push can still store a null item. An index outside 0 to 7
/// throws.
/// </summary>
public class StringStack
{
    public string[] stack { get; private set; } = new string[8];

    public string StackDump()
    {
        string str = string.Empty;
        foreach (string s in this.stack)
            str = str + s + "; ";
        return str;
    }

    public StringStack()
    {
        this.Fill();
    }

    private void Fill()
    {
        for (int index = 0; index < 8; ++index)
        {
            if (this.stack[index] == null)
                this.stack[index] = string.Empty;
        }
    }
    public void Clear()
    {
        this.stack = new string[8];
        this.Fill();
    }
    public void Push(string item) => this.Push(0, item);

    public void Push(int index, string item)
    {
        for (int slot = 6; slot > index - 1; --slot)
            this.stack[slot + 1] = this.stack[slot];
        this.stack[index] = item;
    }

    public string Pop() => this.Pop(0);

    public string Pop(int index)
    {
        string str = this.stack[index];
        for (int slot = index; slot < 7; ++slot)
            this.stack[slot] = this.stack[slot + 1];
        this.stack[7] = string.Empty;
        return str;
    }

    public string Peek() => this.Peek(0);

    public string Peek(int index) => this.stack[index];
}
