using System;
using System.Globalization;
using UI.Core.Enums;

namespace UI.Core.Communication
{
    public class KeywordInfo
    {
        public KeywordInfo(bool isUnlocked, KeywordStatus keywordStatus)
        {
            IsUnlocked = isUnlocked;
            KeywordStatus = keywordStatus;
        }

        /// <summary>From the reply's texts: the status code and "1" when unlocked.</summary>
        public KeywordInfo(string keywordStatus, string isUnlocked)
            : this(isUnlocked == "1", (KeywordStatus)int.Parse(keywordStatus, CultureInfo.InvariantCulture))
        {
        }

        public bool IsUnlocked { get; }

        public KeywordStatus KeywordStatus { get; }
    }

    public class SimOperationInfo
    {
        public SimOperationInfo()
        {
        }

        /// <summary>From the reply's texts: "1" when a SIM is present, and the PIN state code.</summary>
        public SimOperationInfo(string isSim, string pinState)
        {
            IsSim = isSim == "1";
            PinState = (PinState)int.Parse(pinState, CultureInfo.InvariantCulture);
        }

        public bool IsSim { get; }

        public PinState PinState { get; }
    }

    /// <summary>
    /// One stored record: time (uint64 unix seconds), latitude and longitude (int32, degrees
    /// times 10^7) and speed (uint16 km/h), big-endian.
    /// </summary>
    public class Record
    {
        public Record(byte[] payload)
        {
            Time = DateTimeOffset.FromUnixTimeSeconds((long)SerialPortWrapper.EndianBitConverter.ToUInt64(payload)).UtcDateTime;
            Latitude = SerialPortWrapper.EndianBitConverter.ToInt32(payload.AsSpan(8).ToArray()) / 1e7;
            Longitude = SerialPortWrapper.EndianBitConverter.ToInt32(payload.AsSpan(12).ToArray()) / 1e7;
            Speed = SerialPortWrapper.EndianBitConverter.ToUInt16(payload.AsSpan(16).ToArray());
        }

        public DateTime Time { get; }

        public double Latitude { get; }

        public double Longitude { get; }

        public ushort Speed { get; }

        public override string ToString() =>
            string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-ddTHH:mm:ssZ};{1};{2};{3}", Time, Latitude, Longitude, Speed);
    }
}
