// Stand-in for Jalterex.Firmware's FirmwareUpdater (outside code): uploads an image over the
// link's stream. "fwupdate imei,version,length,crc\r" is answered "<FW_READY>:1\n"; then each
// chunk of at most 512 bytes is answered "<FW_ACK>:received\n", and the whole image
// "<FW_DONE>:1\n" once the device has checked it.
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Jalterex.Functional;
using SerialPortWrapper;

namespace Jalterex.Firmware
{
    public enum DeviceType
    {
        Fmb936
    }

    /// <summary>Progress of an upload: bytes acknowledged of the total.</summary>
    public class Transmission
    {
        public Transmission(int transmitted, int total)
        {
            Transmitted = transmitted;
            Total = total;
        }

        public int Transmitted { get; }

        public int Total { get; }
    }

    public class FirmwareUpdater
    {
        private const int ChunkSize = 512;
        private readonly string _imei;
        private readonly string _version;
        private readonly FileInfo _file;
        private readonly Stream _stream;

        public FirmwareUpdater(string imei, string version, FileInfo file, Stream stream, DeviceType deviceType)
        {
            _imei = imei;
            _version = version;
            _file = file;
            _stream = stream;
        }

        public event Action<Transmission> OnTransmissionStateChanged = transmission => { };

        public Task<Result> Update(CancellationToken cancellationToken) => Task.Run(() =>
        {
            if (_stream == null)
                return Result.Fail("The link is not open");

            var image = File.ReadAllBytes(_file.FullName);
            var crc = PacketGenerator.Checksum(image, 0, image.Length);
            Send(new TextCommand("fwupdate", _imei, _version, image.Length.ToString(), crc.ToString()).GetBytes());
            if (ReadLine(cancellationToken) != "<FW_READY>:1")
                return Result.Fail("The device refused the update");

            for (int offset = 0; offset < image.Length; offset += ChunkSize)
            {
                Send(image.AsSpan(offset, Math.Min(ChunkSize, image.Length - offset)).ToArray());
                var ack = ReadLine(cancellationToken);
                if (ack == null || !ack.StartsWith("<FW_ACK>:") || !int.TryParse(ack.Substring(9), out var received))
                    return Result.Fail($"No acknowledgement at byte {offset}");
                OnTransmissionStateChanged(new Transmission(received, image.Length));
            }

            return ReadLine(cancellationToken) == "<FW_DONE>:1" ? Result.Ok() : Result.Fail("The device rejected the image");
        }, cancellationToken);

        private void Send(byte[] bytes)
        {
            _stream.Write(bytes, 0, bytes.Length);
            _stream.Flush();
        }

        /// <summary>One reply line without its '\n', or null after 10 s of silence.</summary>
        private string ReadLine(CancellationToken cancellationToken)
        {
            var line = new StringBuilder();
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < deadline)
            {
                cancellationToken.ThrowIfCancellationRequested();
                int value;
                try
                {
                    value = _stream.ReadByte();
                }
                catch (TimeoutException)
                {
                    continue;
                }

                if (value < 0)
                    return null;
                if (value == '\n')
                    return line.ToString();
                line.Append((char)value);
            }
            return null;
        }
    }
}
