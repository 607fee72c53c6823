/// <summary>
/// Holds a fixed stack of eight float slots with slot 0 as the top. Push shifts slots down from the
/// given index and drops whatever was in slot 7. Pop shifts slots up and refills slot 7 with zero,
/// so popping an empty stack returns zero instead of failing. An index outside 0 to 7 throws.
/// </summary>
public class FloatStack
{
    public float[] stack { get; private set; } = new float[8];

    public string StackDump()
    {
        string str = string.Empty;
        foreach (float num in this.stack)
            str += $"{num}; ";
        return str;
    }

    public void Push(float item) => this.Push(0, item);

    public void Push(int index, float item)
    {
        for (int slot = 6; slot > index - 1; --slot)
            this.stack[slot + 1] = this.stack[slot];
        this.stack[index] = item;
    }

    public float Pop() => this.Pop(0);

    public float Pop(int index)
    {
        float num = this.stack[index];
        for (int slot = index; slot < 7; ++slot)
            this.stack[slot] = this.stack[slot + 1];
        this.stack[7] = 0.0f;
        return num;
    }

    public float Peek() => this.Peek(0);

    public float Peek(int index) => this.stack[index];

    public void Clear() => this.stack = new float[8];
}
