/*
 * Extracts key:value rows placed between an opening tag and a closing angle-bracket tag. The rows
 * are checked against a count that the reply gives after its last colon. A failed framing check, a
 * count that does not parse, or a count that differs from the rows parsed gives null. Otherwise
 * the rows are returned in their order.
 */
using System;
using System.Collections.Generic;
using SerialPortWrapper.Response;
using Jalterex.Functional;
namespace UI.Core.Communication.Responses
{
    public class ReadConfigurationResponse : ResponseValueBase<List<ResponseValue>>
    {
        public ReadConfigurationResponse(byte[] bytes) : base(bytes)
        {
        }

        public override Maybe<List<ResponseValue>> GetResponseValues()
        {
            // head and tail are the first < and >, so they bound the opening tag; a reply without
            // > fails the check.
            int head = this.ResponseText.IndexOf("<", StringComparison.InvariantCultureIgnoreCase);
            int tail = this.ResponseText.IndexOf(">", StringComparison.InvariantCultureIgnoreCase);
            if (tail <= head)
            {
                return null;
            }
            // The last < and > bound the closing tag.
            int closeHead = this.ResponseText.LastIndexOf("<", StringComparison.InvariantCultureIgnoreCase);
            int closeTail = this.ResponseText.LastIndexOf(">", StringComparison.InvariantCultureIgnoreCase);
            if (closeTail <= closeHead)
            {
                return null;
            }
            // The count is the text between the last colon and the next carriage return. For a
            // reply ending "<END>:2\r", the count text is "2".
            int lastIndex = this.ResponseText.LastIndexOf(":", StringComparison.InvariantCultureIgnoreCase);
            if (lastIndex < 0)
            {
                return null;
            }
            int countEnd = this.ResponseText.IndexOf("\r", lastIndex, StringComparison.InvariantCultureIgnoreCase);
            if (countEnd <= lastIndex)
            {
                return null;
            }
            // The closing tag must start after the opening tag ends. A reply with a single tag has
            // closeHead equal to head, so it is rejected.
            if (closeHead <= tail)
            {
                return null;
            }
            string countStr = this.ResponseText.Substring(lastIndex + 1, countEnd - lastIndex - 1);
            int count = 0;
            if (!int.TryParse(countStr, out count))
            {
                return null;
            }
            // Only the text strictly between the two tags is split into rows.
            string text = this.ResponseText.Substring(tail + 1, closeHead - tail - 1);
            string[] all = text.Split(new[] { "\r" }, StringSplitOptions.RemoveEmptyEntries);
            List<ResponseValue> values = new List<ResponseValue>();
            foreach (string item in all)
            {
                int split = item.IndexOf(":", 0, StringComparison.InvariantCultureIgnoreCase);
                // Rows with no colon or an empty key are skipped, and they do not count toward the
                // total.
                if (split < 1)
                {
                    continue;
                }
                string key = item.Substring(0, split);
                string value = item.Substring(split + 1);
                values.Add(new ResponseValue(key, value));
            }
            // If the reply declares 3 rows but only 2 are parsed, null is returned.
            if (values.Count != count)
            {
                return null;
            }
            return values;
        }
    }
}
