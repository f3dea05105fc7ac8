// Stand-in for Zenranix Studio Pro's modeler: the optional value of Zenranix.Common.
// A value converts to an option (null to none); Option.None converts to an empty option of any type.
namespace Zenranix.Common
{
    public readonly struct Option<T>
    {
        private readonly T value;

        private Option(T value)
        {
            this.value = value;
            HasValue = value != null;
        }

        public bool HasValue { get; }

        public T Value => HasValue ? value : throw new InvalidOperationException("The option has no value.");

        public Option<TResult> Select<TResult>(Func<T, TResult> selector) => HasValue ? new Option<TResult>(selector(value)) : default;

        public T ValueOrElse(Func<T> otherwise) => HasValue ? value : otherwise();

        public static implicit operator Option<T>(T value) => new(value);

        public static implicit operator Option<T>(Option.NoneOption _) => default;
    }

    public static class Option
    {
        public static NoneOption None => default;

        public readonly struct NoneOption
        {
        }
    }
}
