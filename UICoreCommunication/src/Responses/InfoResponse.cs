/*
 * Parses a text reply split on carriage returns into DeviceInfo. Each row is read as a "cfg_info:"
 * prefix followed by key:value. The result is null unless both SIM statuses were found.
 */
using System;
using System.Collections.Generic;
using SerialPortWrapper.Response;
using Jalterex.Functional;
namespace UI.Core.Communication.Responses
{
    public class InfoResponse : ResponseValueBase<DeviceInfo>
    {
        private const string RowStart = "cfg_info:";

        public InfoResponse(byte[] bytes) : base(bytes)
        {
        }

        public override Maybe<DeviceInfo> GetResponseValues()
        {
            string[] values = this.ResponseText.Split(new[] { "\r" }, StringSplitOptions.RemoveEmptyEntries);

            // A reply with fewer than two non-empty lines is treated as having no values.
            if (values.Length < 2)
                return null;
            var responseValues = new List<ResponseValue>();

            foreach (string value in values)
            {
                if (value.Length < RowStart.Length)
                    continue;

                // The prefix is removed by its length alone. For example, "cfg_info:3:123" gives
                // key 3 and value 123.
                string finalValue = value.Substring(RowStart.Length);
                int indexOf = finalValue.IndexOf(":", 0);
                // An index below 1 skips rows with no colon or an empty key.
                if (indexOf < 1)
                    continue;
                string key = finalValue.Substring(0, indexOf);
                string val = finalValue.Substring(indexOf + 1);
                if (!string.IsNullOrEmpty(key))
                {
                    responseValues.Add(new ResponseValue(key, val));
                }
            }

            var deviceInfo = new DeviceInfo(responseValues);

            return deviceInfo.Valid ? deviceInfo : null;
        }
    }
}
