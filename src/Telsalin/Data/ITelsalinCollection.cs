namespace Telsalin.Data
{
    public delegate void ElementChangedEventHandler(object sender, ElementChangedEventArgs e);

    /// <summary>
    /// A bound APL array whose items are rows or nested collections.
    /// </summary>
    public interface ITelsalinCollection
    {
    }

    public interface ITelsalinRow
    {
        object[] ItemArray(bool deep);
    }

    /// <summary>
    /// Told by the interpreter, or by a parent row, that items of the bound variable changed.
    /// </summary>
    public unsafe interface IHandlerNotify
    {
        bool ManyChanged(DATA_UPDATE_REASON why, int new_count, int* indices, int count, string name);
    }
}
