namespace Lansatia.Base
{
    /// <summary>A value or nothing; default(Maybe&lt;T&gt;) holds nothing.</summary>
    public struct Maybe<T>
    {
        private readonly T _value;

        public readonly bool HasValue;

        public Maybe(T value)
        {
            _value = value;
            HasValue = true;
        }

        public T Value
        {
            get
            {
                if (!HasValue)
                    throw new System.InvalidOperationException("Maybe has no value");
                return _value;
            }
        }

        public static explicit operator Maybe<T>(T value)
        {
            return new Maybe<T>(value);
        }

        public static explicit operator T(Maybe<T> value)
        {
            return value.Value;
        }
    }
}
