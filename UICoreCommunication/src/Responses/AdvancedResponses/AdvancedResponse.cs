/*
 * Splits a raw advanced reply into fixed header fields, a payload and a trailing CRC. The layout
 * is a 4-byte protocol id, a 4-byte request id, a 2-byte command id and a 2-byte payload length.
 * The payload follows, and the CRC is taken from the last two bytes. IsValid recomputes the CRC
 * from the request id through the payload and leaves the protocol id out.
 */
using System;
using System.Linq;
using SerialPortWrapper;
using SerialPortWrapper.Response;
using UI.Core.Communication.Commands.AdvancedCommands;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    public class AdvancedResponse : ResponseBase
    {
        private readonly byte[] _protocolIdBytes = new byte[4];
        private readonly byte[] _requestIdBytes = new byte[4];
        private readonly byte[] _commandIdBytes = new byte[2];
        private readonly byte[] _payloadLengthBytes = new byte[2];
        private readonly byte[] _crcBytes = new byte[2];

        public ProtocolId ProtocolId => (ProtocolId)EndianBitConverter.ToUInt32(this._protocolIdBytes);

        public byte[] RequestId => this._requestIdBytes;

        public CommandId CommandId => (CommandId)EndianBitConverter.ToUInt16(this._commandIdBytes);

        public ushort PayloadLength => EndianBitConverter.ToUInt16(this._payloadLengthBytes);

        public byte[] Payload { get; private set; }

        public byte[] GetValue => Payload;

        public ushort Crc => EndianBitConverter.ToUInt16(this._crcBytes);

        public bool IsValid
        {
            get
            {
                // The checksum covers the request id, command id, length and payload, in that
                // order.
                byte[] bytes = this._requestIdBytes.Concat(this._commandIdBytes).Concat(this._payloadLengthBytes).Concat(this.Payload).ToArray();
                ushort crc = Crc16.ComputeChecksum(bytes);
                return this.Crc == crc;
            }
        }

        /// <summary>
        /// HaveData needs both a non-zero declared length and a non-empty payload array.
        /// </summary>
        public bool HaveData => this.PayloadLength > 0 && this.Payload.Length > 0;

        public AdvancedResponse(byte[] bytes) : base(bytes)
        {
            Buffer.BlockCopy(this.Bytes, 0, this._protocolIdBytes, 0, 4);
            Buffer.BlockCopy(this.Bytes, 4, this._requestIdBytes, 0, 4);
            Buffer.BlockCopy(this.Bytes, 8, this._commandIdBytes, 0, 2);
            Buffer.BlockCopy(this.Bytes, 10, this._payloadLengthBytes, 0, 2);
            // The payload size comes from the header length field. For a 16-byte reply declaring
            // length 2, the payload is bytes 12 and 13 and the CRC is bytes 14 and 15. A length
            // larger than the buffer holds makes BlockCopy throw.
            this.Payload = new byte[this.PayloadLength];
            Buffer.BlockCopy(this.Bytes, 12, this.Payload, 0, this.PayloadLength);
            Buffer.BlockCopy(this.Bytes, this.Bytes.Length - 2, this._crcBytes, 0, 2);
        }
    }
}
