using System.Collections.Generic;

/// <summary>
/// A list that can be used as a stack with Push and Pop
/// </summary>
public class DWStack<T> : List<T>
{
    /// <summary>
    /// Pops the first element out of the stack and removes it from the list.
    /// </summary>
    public T Pop()
    {
        // Takes from the front, so this behaves first-in first-out; popping an empty list throws.
        T retVal = this[0];
        RemoveAt(0);
        return retVal;
    }

    /// <summary>
    /// Adds an element at the end of the stack.
    /// </summary>
    public void Push(T element)
    {
        Add(element);
    }
}
