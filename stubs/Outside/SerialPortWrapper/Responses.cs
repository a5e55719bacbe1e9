// Stand-in for SerialPortWrapper.Response (outside code): what a link reads back.
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;

namespace SerialPortWrapper.Response
{
    /// <summary>One reply as the link read it; Successful is false when it does not answer the request.</summary>
    public class ResponseRecord
    {
        public bool Successful { get; set; } = true;

        public Result<ResponseRecord> Result =>
            Successful ? Jalterex.Functional.Result.Ok(this) : Jalterex.Functional.Result.Fail<ResponseRecord>("The response does not answer the request");

        /// <summary>Runs the action for a successful record.</summary>
        public Result<ResponseRecord> ToResult(Action onSuccess)
        {
            if (Successful)
                onSuccess();
            return Result;
        }
    }

    public class ResponseBase : ResponseRecord
    {
        public ResponseBase(byte[] bytes)
        {
            Bytes = bytes;
        }

        public byte[] Bytes { get; }

        public string ResponseText => Encoding.ASCII.GetString(Bytes);
    }

    /// <summary>A text reply.</summary>
    public class ResponseDefault : ResponseBase
    {
        public ResponseDefault(byte[] bytes) : base(bytes)
        {
        }
    }

    /// <summary>An advanced frame that the link has read whole but not decoded.</summary>
    public class IncompleteAdvancedResponse : ResponseBase
    {
        public IncompleteAdvancedResponse(byte[] bytes) : base(bytes)
        {
        }
    }

    public abstract class ResponseValueBase<T> : ResponseBase
    {
        protected ResponseValueBase(byte[] bytes) : base(bytes)
        {
        }

        public abstract Maybe<T> GetResponseValues();
    }

    public class ResponseValue
    {
        public ResponseValue(object key, object value)
        {
            Key = key;
            Value = value;
        }

        public object Key { get; }

        public object Value { get; }
    }

    public class Response<T> where T : class
    {
        private Response(T data)
        {
            Data = data;
        }

        public T Data { get; }

        /// <summary>No data gives a failure that carries the exception.</summary>
        public static Result<Response<T>> From(T data, Exception exception) =>
            data != null ? Jalterex.Functional.Result.Ok(new Response<T>(data)) : Jalterex.Functional.Result.Fail<Response<T>>(exception.Message, exception);
    }

    public static class ResponseExtensions
    {
        public static Result<T> Ensure<T>(this T response, Func<T, bool> predicate, string error) where T : ResponseRecord =>
            response != null && predicate(response) ? Jalterex.Functional.Result.Ok(response) : Jalterex.Functional.Result.Fail<T>(error);
    }

    public static class ResultTimeoutExtension
    {
        /// <summary>Fails with timeoutError when the function has not finished within timeout ms.</summary>
        public static async Task<Result<Maybe<T>>> ExecuteWithTimeout<T>(Func<CancellationToken, Task<Maybe<T>>> function,
            int timeout, string timeoutError, CancellationToken cancellationToken)
        {
            using (var source = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
            {
                source.CancelAfter(timeout);
                try
                {
                    return Jalterex.Functional.Result.Ok(await function(source.Token));
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    return Jalterex.Functional.Result.Fail<Maybe<T>>(timeoutError);
                }
            }
        }
    }
}
