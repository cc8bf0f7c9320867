namespace Lansatia.Base
{
    /// <summary>A value handed to a method (an async one, say) that sets it for its caller.</summary>
    public sealed class Holder<T>
    {
        public T Value;

        public Holder(T value)
        {
            Value = value;
        }
    }
}
