namespace TACResources.Table
{
    // Reads a value of a row; false when the row has none.
    public interface IValueRetriever<T>
    {
        bool TryGetValue(RowVM row, out T value);
    }
}
