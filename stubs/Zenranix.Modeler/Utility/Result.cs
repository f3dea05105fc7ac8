// Stand-in for Zenranix Studio Pro's modeler: the Result types of Zenranix.Modeler.Utility.
using Zenranix.Modeler.Internationalization;

namespace Zenranix.Modeler.Utility
{
    public class Result
    {
        protected Result(LocalizableString errorMessage, Exception exception)
        {
            ErrorMessage = errorMessage;
            Exception = exception;
        }

        public bool Failed => ErrorMessage != null;
        public LocalizableString ErrorMessage { get; }
        public Exception Exception { get; }

        public static Result Success() => new Result(null, null);
        public static Result<T> Success<T>(T value) => new Result<T>(value, null, null);
        public static Result Failure(LocalizableString errorMessage) => new Result(errorMessage, null);
        public static Result Failure(Exception exception) => new Result(exception.Message, exception);
        public static Result<T> Failure<T>(LocalizableString errorMessage) => new Result<T>(default, errorMessage, null);
        public static Result<T> Failure<T>(Exception exception) => new Result<T>(default, exception.Message, exception);
        public static Result Conditional(bool condition, LocalizableString errorMessage) => condition ? Success() : Failure(errorMessage);
    }

    public class Result<T> : Result
    {
        private readonly T value;

        internal Result(T value, LocalizableString errorMessage, Exception exception) : base(errorMessage, exception)
        {
            this.value = value;
        }

        public T Value => Failed ? throw new InvalidOperationException(ErrorMessage, Exception) : value;

        public static implicit operator Result<T>(T value) => new Result<T>(value, null, null);
    }

    public class Result<T, TError>
    {
        private Result(T okValue, TError errorValue, bool isError)
        {
            OkValue = okValue;
            ErrorValue = errorValue;
            IsError = isError;
        }

        public bool IsError { get; }
        public bool IsOk => !IsError;
        public T OkValue { get; }
        public TError ErrorValue { get; }

        public static Result<T, TError> Ok(T value) => new Result<T, TError>(value, default, false);
        public static Result<T, TError> Error(TError error) => new Result<T, TError>(default, error, true);

        public static implicit operator Result<T, TError>(T value) => Ok(value);
        public static implicit operator Result<T, TError>(TError error) => Error(error);
    }
}
