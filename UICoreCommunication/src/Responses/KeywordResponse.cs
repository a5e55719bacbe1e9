using System.Collections.Generic;
using System.Text.RegularExpressions;
using SerialPortWrapper.Response;
using Jalterex.Functional;

namespace UI.Core.Communication.Responses
{
    public class KeywordResponse : ResponseValueBase<KeywordInfo>
    {
        public KeywordResponse(byte[] bytes) : base(bytes)
        {
        }

        /// <summary>
        /// "&lt;KEYWORD&gt;:status,unlocked", status 0 or 1 and unlocked 0 or 1. Any other shape
        /// gives no result.
        /// </summary>
        public override Maybe<KeywordInfo> GetResponseValues()
        {
            var match = Regex.Match(ResponseText, @"^<KEYWORD>:([01]),([01])$");
            return match.Success ? new KeywordInfo(match.Groups[1].Value, match.Groups[2].Value) : null;
        }
    }

    public class SetParametersResponse : ResponseValueBase<List<ResponseValue>>
    {
        private readonly string _tag;

        public SetParametersResponse(byte[] bytes) : this(bytes, "SETPARAM_RESULT")
        {
        }

        protected SetParametersResponse(byte[] bytes, string tag) : base(bytes)
        {
            _tag = tag;
        }

        /// <summary>
        /// "&lt;tag&gt;:count" gives one value, the count under the tag. Any other shape gives
        /// no result.
        /// </summary>
        public override Maybe<List<ResponseValue>> GetResponseValues()
        {
            var match = Regex.Match(ResponseText, $@"^<{_tag}>:(\d{{1,9}})$");
            return match.Success ? new List<ResponseValue> { new ResponseValue(_tag, int.Parse(match.Groups[1].Value)) } : null;
        }
    }

    /// <summary>"&lt;SAVE_RESULT&gt;:1" when the device stored the configuration, 0 otherwise.</summary>
    public class StoreConfigurationResponse : SetParametersResponse
    {
        public StoreConfigurationResponse(byte[] bytes) : base(bytes, "SAVE_RESULT")
        {
        }
    }
}
