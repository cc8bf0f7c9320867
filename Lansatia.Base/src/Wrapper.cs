namespace Lansatia.Base
{
    /// <summary>A reference to a value that can be swapped in place.</summary>
    public sealed class Wrapper<T>
    {
        public T Value;

        public Wrapper(T value)
        {
            Value = value;
        }
    }
}
