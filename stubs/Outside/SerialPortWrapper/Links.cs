// Stand-in for SerialPortWrapper's links (outside code): ILink and the serial port links over
// System.IO.Ports. A reply is either an advanced frame (first byte 0) or ASCII text that ends
// at the terminator ('\n' unless the caller gives another), which is not kept.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using Jalterex.PortableStuff.Constants;
using SerialPortWrapper.Interfaces;
using SerialPortWrapper.Response;

namespace SerialPortWrapper.Interfaces
{
    /// <summary>Something that can be written to a link.</summary>
    public interface ICommand
    {
        byte[] GetBytes();
    }

    public interface ILink
    {
        string Name { get; set; }

        string ConnectionName { get; set; }

        bool IsOpen { get; }

        bool IsBusy { get; set; }

        bool DisableLog { get; set; }

        WrapperAvailability Availability { get; }

        Stream Stream { get; }

        bool TryOpen(ILink link);

        string TryClose();

        Task<Result> TryOpenAsync(CancellationToken cancellationToken);

        Task<Result> TryCloseAsync(CancellationToken cancellationToken);

        Task<Result> OpenConnection(string target, CancellationToken cancellationToken);

        Result Close();

        Task<Result> WriteAsync(ICommand command, CancellationToken cancellationToken);

        Task<Maybe<ResponseBase>> ReadAsync(CancellationToken cancellationToken, byte[] terminator = null);

        Task<Result<ResponseRecord>> ReadAsync(byte[] protocolId, byte[] requestId, CancellationToken cancellationToken);

        Task<ResponseBase> Tunnel(byte[] protocolId, byte[] requestId, CancellationToken cancellationToken);
    }
}

namespace SerialPortWrapper
{
    /// <summary>A text command: its name, then its arguments joined by ',' after one space, then '\r'.</summary>
    public class TextCommand : ICommand
    {
        private readonly string _text;

        public TextCommand(string name, params string[] arguments)
        {
            _text = arguments.Length == 0 ? name : name + " " + string.Join(",", arguments);
        }

        /// <summary>A text command has the zero protocol and request ids.</summary>
        public byte[] ProtocolId { get; } = new byte[4];

        public byte[] RequestId { get; } = new byte[4];

        public byte[] GetBytes() => Encoding.ASCII.GetBytes(_text + "\r");
    }

    /// <summary>A serial port link; advanced frames that it reads are made into TFrame.</summary>
    public abstract class LinkBase<TFrame> : ILink where TFrame : ResponseBase
    {
        private readonly List<byte> _pending = new List<byte>();
        private SerialPort _port;

        protected LinkBase(int timeout)
        {
            Timeout = timeout;
        }

        /// <summary>How long one reply may take, in ms.</summary>
        public int Timeout { get; set; }

        public string Name { get; set; }

        public string ConnectionName { get; set; }

        public bool IsOpen => _port != null && _port.IsOpen;

        public bool IsBusy { get; set; }

        public bool DisableLog { get; set; }

        public WrapperAvailability Availability => IsOpen ? WrapperAvailability.Available : WrapperAvailability.NotAvailable;

        public Stream Stream => _port?.BaseStream;

        /// <summary>Opens the port that the given link names.</summary>
        public bool TryOpen(ILink link)
        {
            TryClose();
            _pending.Clear();
            try
            {
                _port = new SerialPort(link.ConnectionName) { ReadTimeout = 100, WriteTimeout = Timeout };
                _port.Open();
                return true;
            }
            catch (Exception)
            {
                _port = null;
                return false;
            }
        }

        /// <summary>Gives the error text, or null when the port is closed.</summary>
        public string TryClose()
        {
            try
            {
                _port?.Close();
                return null;
            }
            catch (Exception exception)
            {
                return exception.Message;
            }
            finally
            {
                _port = null;
            }
        }

        public Task<Result> TryOpenAsync(CancellationToken cancellationToken) =>
            Task.FromResult(TryOpen(this) ? Result.Ok() : Result.Fail($"Failed to open {ConnectionName}"));

        public Task<Result> TryCloseAsync(CancellationToken cancellationToken) => Task.FromResult(Close());

        public Task<Result> OpenConnection(string target, CancellationToken cancellationToken)
        {
            if (IsOpen && target == Name)
                return Task.FromResult(Result.Ok());

            Name = target;
            ConnectionName = LetterSymbol.COM + target;
            return TryOpenAsync(cancellationToken);
        }

        public Result Close() => TryClose() is string error ? Result.Fail(error) : Result.Ok();

        public Task<Result> WriteAsync(ICommand command, CancellationToken cancellationToken) => WriteAsync(command.GetBytes(), cancellationToken);

        public async Task<Result> WriteAsync(byte[] bytes, CancellationToken cancellationToken)
        {
            if (!IsOpen)
                return Result.Fail($"{ConnectionName} is not open");

            try
            {
                await _port.BaseStream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
                await _port.BaseStream.FlushAsync(cancellationToken);
                return Result.Ok();
            }
            catch (Exception exception) when (!(exception is OperationCanceledException))
            {
                return Result.Fail(exception.Message);
            }
        }

        /// <summary>The next reply; none when Timeout passes first.</summary>
        public Task<Maybe<ResponseBase>> ReadAsync(CancellationToken cancellationToken, byte[] terminator = null) =>
            Task.Run(() => Read(terminator ?? new[] { (byte)'\n' }, cancellationToken), cancellationToken);

        /// <summary>The next reply, which must carry the given ids when it is an advanced frame.</summary>
        public async Task<Result<ResponseRecord>> ReadAsync(byte[] protocolId, byte[] requestId, CancellationToken cancellationToken)
        {
            var response = await ReadAsync(cancellationToken);
            if (response.HasNoValue)
                return Result.Fail<ResponseRecord>("No response");

            var bytes = response.Value.Bytes;
            if (!(response.Value is ResponseDefault))
                response.Value.Successful = PacketGenerator.IsValid(bytes)
                    && bytes.Take(4).SequenceEqual(protocolId) && bytes.Skip(4).Take(4).SequenceEqual(requestId);
            return Result.Ok<ResponseRecord>(response.Value);
        }

        /// <summary>Sends the advanced request and gives its reply, or null.</summary>
        public async Task<ResponseBase> Tunnel(byte[] protocolId, byte[] requestId, CancellationToken cancellationToken)
        {
            var write = await WriteAsync(PacketGenerator.GenerateAdvancedCommand(protocolId, requestId), cancellationToken);
            return write.IsSuccess ? (await ReadAsync(cancellationToken)).Value : null;
        }

        private Maybe<ResponseBase> Read(byte[] terminator, CancellationToken cancellationToken)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(Timeout);
            var buffer = new byte[4096];
            while (true)
            {
                var response = Take(terminator);
                if (response != null)
                    return response;
                if (!IsOpen || DateTime.UtcNow >= deadline)
                    return Maybe<ResponseBase>.None;

                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    _pending.AddRange(buffer.AsSpan(0, _port.BaseStream.Read(buffer, 0, buffer.Length)));
                }
                catch (TimeoutException)
                {
                }
            }
        }

        /// <summary>Takes the first whole reply out of what has been read; null while none is whole.</summary>
        private ResponseBase Take(byte[] terminator)
        {
            if (_pending.Count > 0 && _pending[0] == 0)
            {
                int length = _pending.Count >= 12 ? 14 + BinaryPrimitives.ReadUInt16BigEndian(CollectionsMarshal.AsSpan(_pending).Slice(10)) : int.MaxValue;
                if (_pending.Count < length)
                    return null;
                var frame = _pending.GetRange(0, length).ToArray();
                _pending.RemoveRange(0, length);
                return (TFrame)Activator.CreateInstance(typeof(TFrame), frame);
            }

            int end = CollectionsMarshal.AsSpan(_pending).IndexOf(terminator);
            if (end < 0)
                return null;
            var text = _pending.GetRange(0, end).ToArray();
            _pending.RemoveRange(0, end + terminator.Length);
            return new ResponseDefault(text);
        }
    }

    public class Link<TFrame> : LinkBase<TFrame> where TFrame : ResponseBase
    {
        public Link() : base(10000)
        {
        }
    }
}

namespace SerialPortWrapper.Links.SerialPortLink
{
    public class SerialPortLink : LinkBase<IncompleteAdvancedResponse>
    {
        public SerialPortLink() : base(10000)
        {
        }
    }
}

namespace SerialPortWrapper.Links.BlueToothLink
{
    /// <summary>The Bluetooth serial port profile: the same serial port with a longer wait.</summary>
    public class BlueToothLink : LinkBase<IncompleteAdvancedResponse>
    {
        public BlueToothLink() : base(15000)
        {
        }
    }
}
