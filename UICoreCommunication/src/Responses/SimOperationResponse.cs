/*
 * Reads a SIM operation result from the first line of a text reply. The line must be a tag
 * matching "<SIMPIN_OP_RESULT>" followed by a colon and two comma-separated values, which are
 * passed to SimOperationInfo in order. Any other shape gives null.
 */
using System;
using SerialPortWrapper.Response;
using Jalterex.Functional;
namespace UI.Core.Communication.Responses
{
    public class SimOperationResponse : ResponseValueBase<SimOperationInfo>
    {
        public SimOperationResponse(byte[] bytes) : base(bytes)
        {
        }

        public override Maybe<SimOperationInfo> GetResponseValues()
        {
            string[] values = this.ResponseText.Split(new[] { "\r" }, StringSplitOptions.RemoveEmptyEntries);

            if (values.Length < 1)
                return null;
            // Splitting on every colon means a value that holds another colon, or an empty value,
            // changes the part count and is rejected.
            string[] tagAndValue = values[0].Split(new[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
            if (tagAndValue.Length != 2)
                return null;
            // The tag is compared without regard to case.
            if (!string.Equals(tagAndValue[0], "<SIMPIN_OP_RESULT>", StringComparison.InvariantCultureIgnoreCase))
                return null;
            // Empty entries are dropped, so "1,,1234" still yields two parts.
            string[] simAndPin = tagAndValue[1].Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (simAndPin.Length != 2)
                return null;

            var simOperationInfo = new SimOperationInfo(simAndPin[0], simAndPin[1]);

            return simOperationInfo;
        }
    }
}
