// Stand-in for Jalterex.Functional (outside code): Maybe<T>, a value that may be missing.
namespace Jalterex.Functional
{
    public readonly struct Maybe<T>
    {
        private readonly T _value;

        private Maybe(T value)
        {
            _value = value;
            HasValue = value != null;
        }

        public bool HasValue { get; }

        public bool HasNoValue => !HasValue;

        /// <summary>The value, or default when there is none.</summary>
        public T Value => _value;

        public static Maybe<T> None => default;

        public static implicit operator Maybe<T>(T value) => new Maybe<T>(value);
    }
}
