/*
 * An advanced response whose AdditionalResponses value reads the payload as a signed byte count.
 */
using SerialPortWrapper;
namespace UI.Core.Communication.Responses.AdvancedResponses
{
    internal class AckResponse : AdvancedResponse
    {
        public int AdditionalResponses => EndianBitConverter.ToSByte(Payload);

        public AckResponse(byte[] bytes) : base(bytes)
        {
        }
    }
}
