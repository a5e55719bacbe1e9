/*
 * Decodes one typed parameter from a status payload. The constructor keeps a 2-byte id and a
 * 1-byte type code. DataType and DataSize map that code to a .NET type and a byte width.
 * UpdateData converts the raw bytes into Value. Codes 0 to 9 cover the numeric types, 16 is a
 * string and 17 is a second uint code. Any other code gives a null type, a size of 0 and a null
 * Value.
 */
using System;
using SerialPortWrapper;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    public class ParameterData
    {
        private readonly byte[] _parameterId;
        private readonly byte[] _dataType;

        private byte[] _data;

        public object Value { get; private set; }

        public ushort ParameterId => EndianBitConverter.ToUInt16(this._parameterId);

        /// <summary>
        /// The type code is read again on every call. DataType, DataSize and UpdateData must
        /// therefore keep the same code-to-type mapping, or a parsed width and its decoded value
        /// will disagree.
        /// </summary>
        public Type DataType
        {
            get
            {
                switch (EndianBitConverter.ToByte(this._dataType))
                {
                    case 0:
                        return typeof(byte);
                    case 1:
                        return typeof(sbyte);
                    case 2:
                        return typeof(short);
                    case 3:
                        return typeof(ushort);
                    case 4:
                        return typeof(int);
                    case 5:
                        return typeof(uint);
                    case 6:
                        return typeof(long);
                    case 7:
                        return typeof(ulong);
                    case 8:
                        return typeof(float);
                    case 9:
                        return typeof(double);
                    case 16:
                        return typeof(string);
                    case 17:
                        return typeof(uint);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// A size of 0 for code 16 means the width is not fixed; strings carry their own length
        /// byte, which the caller reads. Unknown codes also give 0. The caller uses 0 together with
        /// a null DataType to stop parsing.
        /// </summary>
        public int DataSize
        {
            get
            {
                switch (EndianBitConverter.ToByte(this._dataType))
                {
                    case 0:
                        return 1;
                    case 1:
                        return 1;
                    case 2:
                        return 2;
                    case 3:
                        return 2;
                    case 4:
                        return 4;
                    case 5:
                        return 4;
                    case 6:
                        return 8;
                    case 7:
                        return 8;
                    case 8:
                        return 4;
                    case 9:
                        return 8;
                    case 16:
                        return 0;
                    case 17:
                        return 4;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Both arrays are kept as the given references, so a caller that reuses them would change
        /// the id and type seen here.
        /// </summary>
        public ParameterData(byte[] parameterId, byte[] dataType)
        {
            this._parameterId = parameterId;
            this._dataType = dataType;
        }

        /// <summary>
        /// Value is replaced on every call, and an unknown code resets it to null. The byte order
        /// of each conversion is the one EndianBitConverter applies.
        /// </summary>
        public void UpdateData(byte[] data)
        {
            this._data = data;

            switch (EndianBitConverter.ToByte(this._dataType))
            {
                case 0:
                    Value = EndianBitConverter.ToByte(this._data);
                    break;
                case 1:
                    Value = EndianBitConverter.ToSByte(this._data);
                    break;
                case 2:
                    Value = EndianBitConverter.ToInt16(this._data);
                    break;
                case 3:
                    Value = EndianBitConverter.ToUInt16(this._data);
                    break;
                case 4:
                    Value = EndianBitConverter.ToInt32(this._data);
                    break;
                case 5:
                    Value = EndianBitConverter.ToUInt32(this._data);
                    break;
                case 6:
                    Value = EndianBitConverter.ToInt64(this._data);
                    break;
                case 7:
                    Value = EndianBitConverter.ToUInt64(this._data);
                    break;
                case 8:
                    Value = EndianBitConverter.ToSingle(this._data);
                    break;
                case 9:
                    Value = EndianBitConverter.ToDouble(this._data);
                    break;
                case 16:
                    // The string is decoded by EndianBitConverter.ToStringValue from exactly the
                    // bytes given, whose count came from the length byte.
                    Value = EndianBitConverter.ToStringValue(this._data);
                    break;
                case 17:
                    // Code 17 decodes exactly like code 5, as an unsigned 32-bit value.
                    Value = EndianBitConverter.ToUInt32(this._data);
                    break;
                default:
                    Value = null;
                    break;
            }
        }
    }
}
