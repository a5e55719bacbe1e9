// Stand-in for Jalterex.Functional (outside code): the extension methods that chain Result,
// Result<T> and Maybe<T>, plain and awaited, in the forms that their callers use.
using System;
using System.Threading.Tasks;

namespace Jalterex.Functional
{
    public static class ResultExtensions
    {
        public static Result<T> ToResult<T>(this T value) where T : class =>
            value != null ? Result.Ok(value) : Result.Fail<T>("No value");

        public static Result<T> ToResult<T>(this Maybe<T> maybe, string error) =>
            maybe.HasValue ? Result.Ok(maybe.Value) : Result.Fail<T>(error);

        public static Maybe<T> ToMaybe<T>(this T value) => value;

        public static Maybe<U> Convert<T, U>(this Maybe<T> maybe, Func<T, Maybe<U>> function) =>
            maybe.HasValue ? function(maybe.Value) : Maybe<U>.None;

        public static U Convert<T, U>(this Maybe<T> maybe, Func<T, U> some, Func<U> none) =>
            maybe.HasValue ? some(maybe.Value) : none();

        public static U Convert<T, U>(this Result<T> result, Func<T, U> success, Func<U> failure) =>
            result.IsSuccess ? success(result.Value) : failure();

        public static Result<U> Convert<T, U>(this Result<T> result, Func<T, Result<U>> function) => result.Bind(function);

        public static Result Bind(this Result result, Func<Result> function) => result.IsSuccess ? function() : result;

        public static Result<U> Bind<U>(this Result result, Func<Result<U>> function) =>
            result.IsSuccess ? function() : Result.CreateError<U>(result);

        public static Result<U> Bind<T, U>(this Result<T> result, Func<T, Result<U>> function) =>
            result.IsSuccess ? function(result.Value) : Result.CreateError<U>(result);

        /// <summary>Runs a step that gives no value; the value of the result is kept.</summary>
        public static Result<T> Bind<T>(this Result<T> result, Func<T, Result> function)
        {
            if (result.IsFailure)
                return result;

            var step = function(result.Value);
            return step.IsSuccess ? result : Result.CreateError<T>(step);
        }

        public static Result<U> OnSuccess<T, U>(this Result<T> result, Func<T, U> function) => result.Map(function);

        public static Result<U> OnSuccess<T, U>(this Result<T> result, Func<T, Result<U>> function) => result.Bind(function);

        public static Maybe<U> OnSuccess<T, U>(this Result<T> result, Func<T, Maybe<U>> function) =>
            result.IsSuccess ? function(result.Value) : Maybe<U>.None;

        public static Result<U> Map<T, U>(this Result<T> result, Func<T, U> function) =>
            result.IsSuccess ? Result.Ok(function(result.Value)) : Result.CreateError<U>(result);

        public static Result<U> MapSuccess<T, U>(this Result<T> result, Func<T, U> function) => result.Map(function);

        public static Result<T> Ensure<T>(this Result<T> result, Func<T, bool> predicate, string error) =>
            result.IsFailure || predicate(result.Value) ? result : Result.Fail<T>(error);

        /// <summary>A failure that is not already tied to an exception gets the given one.</summary>
        public static Result<T> WithException<T>(this Result<T> result, Func<Exception> exception) =>
            result.IsSuccess || result.Exception != null ? result : Result.Fail<T>(result.Error, exception());

        public static Result<U> Sequence<T, U>(this Result<T> result, Func<T, Maybe<U>> function) =>
            result.Bind(value => function(value).ToResult($"No {typeof(U).Name} in the response"));

        public static async Task<Result> OnSuccess(this Task<Result> task, Func<Task<Result>> function)
        {
            var result = await task;
            return result.IsSuccess ? await function() : result;
        }

        public static async Task<Result<U>> OnSuccess<U>(this Task<Result> task, Func<Task<Result<U>>> function)
        {
            var result = await task;
            return result.IsSuccess ? await function() : Result.CreateError<U>(result);
        }

        public static async Task<Result> OnSuccess(this Task<Result> task, Action action)
        {
            var result = await task;
            if (result.IsSuccess)
                action();
            return result;
        }

        public static async Task<Result<U>> OnSuccess<T, U>(this Task<Result<T>> task, Func<T, Result<U>> function) =>
            (await task).Bind(function);

        public static async Task<Result<Maybe<U>>> OnSuccess<T, U>(this Task<Result<T>> task, Func<T, Maybe<U>> function) =>
            (await task).Map(function);

        public static async Task<Result<U>> OnSuccess<T, U>(this Task<Result<T>> task, Func<T, Task<Result<U>>> function)
        {
            var result = await task;
            return result.IsSuccess ? await function(result.Value) : Result.CreateError<U>(result);
        }

        public static async Task<Result> OnSuccess<T>(this Task<Result<T>> task, Func<T, Task<Result>> function)
        {
            var result = await task;
            return result.IsSuccess ? await function(result.Value) : result;
        }

        public static async Task<Result<T>> OnFailure<T>(this Task<Result<T>> task, Action action)
        {
            var result = await task;
            if (result.IsFailure)
                action();
            return result;
        }

        /// <summary>Runs the action when the result is a failure; the result is kept.</summary>
        public static T OnFailure<T>(this T result, Action action) where T : Result
        {
            if (result.IsFailure)
                action();
            return result;
        }

        public static async Task<T> OnBoth<T>(this Task<Result> task, Func<Result, T> function) => function(await task);

        public static async Task<Result<T>> Ensure<T>(this Task<Result<T>> task, Func<T, bool> predicate, string error) =>
            (await task).Ensure(predicate, error);

        public static async Task<Result<U>> Map<T, U>(this Task<Result<T>> task, Func<T, U> function) =>
            (await task).Map(function);

        public static async Task<Result<U>> Convert<T, U>(this Task<Result<T>> task, Func<T, Result<U>> function) =>
            (await task).Bind(function);

        public static async Task<Result<U>> Convert<T, U>(this Task<Result<T>> task, Func<T, Maybe<U>> function) =>
            (await task).Sequence(function);

        public static async Task<Result<T>> ToResult<T>(this Task<Maybe<T>> task, string error) => (await task).ToResult(error);

        /// <summary>Keeps the failure of an earlier step; an empty value fails with the given text.</summary>
        public static async Task<Result<T>> ToResult<T>(this Task<Result<Maybe<T>>> task, string error) =>
            (await task).Bind(maybe => maybe.ToResult(error));

        public static async Task<Result<U>> ToResultOf<T, U>(this Task<Result<T>> task, Func<T, U> function) =>
            (await task).Map(function);

        public static async Task<Result<T>> WithSuccess<T>(this Task<Result<T>> task, Action<T> action)
        {
            var result = await task;
            if (result.IsSuccess)
                action(result.Value);
            return result;
        }
    }
}
