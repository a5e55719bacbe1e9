// Stand-in for Jalterex.Functional (outside code): Result, Result<T> and the error value that
// converts to either.
using System;
using System.Threading.Tasks;

namespace Jalterex.Functional
{
    public class Result
    {
        protected Result(bool isSuccess, string error, Exception exception)
        {
            IsSuccess = isSuccess;
            Error = error;
            Exception = exception;
        }

        public bool IsSuccess { get; }

        public bool IsFailure => !IsSuccess;

        public string Error { get; }

        public Exception Exception { get; }

        public static Result Ok() => new Result(true, null, null);

        public static Result Success() => Ok();

        public static Result<T> Ok<T>(T value) => new Result<T>(value);

        public static Result<T> Success<T>(T value) => Ok(value);

        public static Result Fail(string error) => new Result(false, error, null);

        public static Result<T> Fail<T>(string error) => new Result<T>(error, null);

        public static Result<T> Fail<T>(string error, Exception exception) => new Result<T>(error, exception);

        public static ErrorResult CreateError(string error) => new ErrorResult(error, null);

        public static ErrorResult CreateError(Result failure) => new ErrorResult(failure.Error, failure.Exception);

        public static Result<T> CreateError<T>(string error) => Fail<T>(error);

        public static Result<T> CreateError<T>(Result failure) => Fail<T>(failure.Error, failure.Exception);

        public static Result<T> From<T>(bool isSuccess, T value, string error = "Failed") =>
            isSuccess ? Ok(value) : Fail<T>(error);

        /// <summary>Runs the function; an exception becomes a failure with its message.</summary>
        public static Result<T> Try<T>(Func<T> function, Func<Exception, string> onError)
        {
            try
            {
                return Ok(function());
            }
            catch (Exception exception)
            {
                return Fail<T>(onError(exception), exception);
            }
        }

        public static Task<Result<T>> Try<T>(Func<T> function) =>
            Task.FromResult(Try(function, exception => exception.Message));

        public static Task<Result<T>> Try<T>(Func<T> function, Func<Exception, ErrorResult> onError)
        {
            try
            {
                return Task.FromResult(Ok(function()));
            }
            catch (Exception exception)
            {
                return Task.FromResult<Result<T>>(onError(exception));
            }
        }
    }

    public class Result<T> : Result
    {
        private readonly T _value;

        internal Result(T value) : base(true, null, null)
        {
            _value = value;
        }

        internal Result(string error, Exception exception) : base(false, error, exception)
        {
        }

        /// <summary>The value of a success; reading it from a failure throws.</summary>
        public T Value => IsSuccess
            ? _value
            : throw (Exception ?? new InvalidOperationException(Error));

        public static new Result<T> Fail(string error) => new Result<T>(error, null);

        public static implicit operator Result<T>(T value) => new Result<T>(value);

        public static implicit operator Result<T>(ErrorResult error) => new Result<T>(error.Error, error.Exception);
    }

    /// <summary>A failure that is not yet typed: converts to Result or to any Result&lt;T&gt;.</summary>
    public sealed class ErrorResult
    {
        internal ErrorResult(string error, Exception exception)
        {
            Error = error;
            Exception = exception;
        }

        public string Error { get; }

        public Exception Exception { get; }

        public static implicit operator Result(ErrorResult error) => Result.Fail<object>(error.Error, error.Exception);
    }
}
