/*
 * Parses the payload of a status reply into a list of id/value pairs. Records begin after the
 * first payload byte. Each record is a 2-byte parameter id, a 1-byte type code and the data. The
 * data width comes from ParameterData or, for strings, from a 1-byte length prefix.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using log4net;
using SerialPortWrapper.Response;

namespace UI.Core.Communication.Responses.AdvancedResponses
{
    internal class StatusDataResponse : AdvancedResponse
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public StatusDataResponse(byte[] bytes) : base(bytes)
        {
        }

        public List<ResponseValue> GetValues()
        {
            var statuses = new List<ResponseValue>();
            // Payload index 0 is skipped. The index i moves forward by each whole record, and the
            // loop ends once i reaches PayloadLength.
            for (int i = 1; i < this.PayloadLength;)
            {
                byte[] parameterId = new byte[2];
                byte[] dataType = new byte[1];
                byte[] responseStringLen = new byte[2];

                Buffer.BlockCopy(Payload, i, parameterId, 0, 2);
                i += 2;
                Buffer.BlockCopy(Payload, i, dataType, 0, 1);
                i += 1;

                var parameterData = new ParameterData(parameterId, dataType);
                // An unknown type code has no known width, so parsing stops there and returns the
                // records collected so far.
                if (parameterData.DataType == null && parameterData.DataSize == 0)
                    return statuses;

                // For a fixed type, i moves by 3 plus the width. For example, type code 4 means 4
                // data bytes, so i moves 2 + 1 + 4 = 7.
                int dataSize = parameterData.DataSize;

                if (parameterData.DataType == typeof(string))
                {
                    // The string length is one unsigned byte, so it covers lengths 0 to 255.
                    Buffer.BlockCopy(Payload, i, responseStringLen, 0, 1);
                    i += 1;
                    dataSize = SerialPortWrapper.EndianBitConverter.ToByte(responseStringLen);
                }
                var data = new byte[dataSize];
                // A record that runs past the end of the payload makes BlockCopy throw, rather
                // than returning a partial list.
                Buffer.BlockCopy(Payload, i, data, 0, dataSize);
                i += dataSize;

                parameterData.UpdateData(data);
                Log.DebugFormat("id: {0}, type: {1}, bytes: {2}, value: {3}", parameterData.ParameterId, parameterData.DataType.Name, BitConverter.ToString(data), parameterData.Value);
                statuses.Add(new ResponseValue(parameterData.ParameterId, parameterData.Value));
            }
            return statuses;
        }
    }
}
