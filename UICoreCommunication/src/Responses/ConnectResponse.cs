/*
 * Turns a text reply framed by two angle-bracket tags into DeviceInfo. The outer pattern captures
 * the lines between the tags. The inner pattern splits those lines into key:value pairs, whose
 * values may hold word characters, dots, commas and whitespace.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SerialPortWrapper.Response;
using Jalterex.Functional;

namespace UI.Core.Communication.Responses
{
    public class ConnectResponse : ResponseValueBase<DeviceInfo>
    {
        private const string ResponseRegexString = @"(?<open>(<\w+>))\s+(?<params>((\w+:(.+)?)\s+))+(?<close>(<\w+>))";

        /// <summary>
        /// Each pair must be followed by whitespace, so "3:123\r" matches with key 3 and value 123.
        /// </summary>
        private const string BodyRegexString = @"(?<key>((\w+))):(?<value>(((\w|\.|\,|\s)+)?))\s+";

        public ConnectResponse(byte[] bytes) : base(bytes)
        {
        }

        public override Maybe<DeviceInfo> GetResponseValues()
        {
            var responseRegex = new Regex(ResponseRegexString, RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);
            var responseMatch = responseRegex.Match(ResponseText);
            // If the outer pattern does not match, the params group is empty, no pairs are found
            // and null is returned.
            string parameters = responseMatch.Groups["params"].Value;

            var bodyRegex = new Regex(BodyRegexString, RegexOptions.Multiline | RegexOptions.Compiled | RegexOptions.CultureInvariant);
            var bodyMatches = bodyRegex.Matches(parameters);
            if (bodyMatches.Count == 0)
                return null;

            var responseValues = new List<ResponseValue>();

            foreach (Match match in bodyMatches)
            {
                string key = match.Groups["key"].Value;
                string value = match.Groups["value"].Value;
                responseValues.Add(new ResponseValue(key, value));
            }
            // Keys are passed as text; DeviceInfo keeps only the pairs whose key parses as an
            // integer.
            return new DeviceInfo(responseValues);
        }
    }
}
