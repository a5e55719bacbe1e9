// Tracker stand-in (the device is not rebuilt): everything the stand-in device knows. Every answer
// is computed from this state, and every change holds for the rest of the process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UI.Core.Communication;

namespace DeviceStandIn
{
    /// <summary>One SIM slot; getinfo reports StatusText (non-empty, no ':').</summary>
    public sealed class SimSlot
    {
        public bool Present { get; set; }
        public string StatusText { get; set; }
        public string Iccid { get; set; }
        public string Operator { get; set; }
    }

    /// <summary>One stored record; a time that is not local counts as UTC.</summary>
    public sealed record TrackRecord(DateTime Time, double Latitude, double Longitude, ushort Speed);

    /// <summary>One device found by a Bluetooth search.</summary>
    public sealed record BluetoothDevice(string Mac, string Name);

    /// <summary>
    /// The device's state. The stand-in locks this object while it handles one message; a test
    /// that changes several members while a client talks may lock it too.
    /// </summary>
    public sealed class DeviceState
    {
        public const int MaxPinRetries = 3;
        public const int GeozoneStartId = 20000, GeozoneOffset = 20, GeozoneCount = 50, GeozoneFields = 14;
        public const int OutputControlId = 21000;

        private readonly DateTime _started = DateTime.UtcNow;

        public DeviceState()
        {
            Defaults = new SortedDictionary<int, string>
            {
                [1] = "internet", [2] = "", [3] = "", [4] = "127.0.0.1", [5] = "7000", [6] = "60", [7] = "0", [8] = "1",
                [OutputControlId] = "0"
            };
            // Geozone z, field f (priority ... SMS text, as in GeofencingConfiguration.json) is id
            // 20000 + 20 z + f; every field is "0" but the SMS text, which is empty.
            for (int z = 0; z < GeozoneCount; z++)
            {
                for (int f = 0; f < GeozoneFields; f++)
                {
                    Defaults[GeozoneStartId + z * GeozoneOffset + f] = f == GeozoneFields - 1 ? "" : "0";
                }
            }
            Stored = new SortedDictionary<int, string>(Defaults);
        }

        public string Imei { get; set; } = "352093081234568";
        public string FirmwareVersion { get; set; } = "03.27.07";
        public string ConfigurationVersion { get; set; } = "1.4.2";
        public string HardwareVersion { get; set; } = "2.1";

        public SimSlot[] Sims { get; } =
        {
            new SimSlot { Present = true, StatusText = "Ready", Iccid = "8937001234567890123", Operator = "Operator One" },
            new SimSlot { Present = false, StatusText = "Not inserted", Iccid = "8937009876543210987", Operator = "Operator Two" }
        };

        /// <summary>0 or 1: the SIM that simpin, the SIM card data and the operator status refer to.</summary>
        public int ActiveSim { get; set; }
        public SimSlot ActiveSlot => Sims[ActiveSim];
        public string Pin { get; set; } = "1234";
        public bool PinLockEnabled { get; set; } = true;
        public int PinRetries { get; set; } = MaxPinRetries;
        public bool LogEnabled { get; set; } = true;

        /// <summary>Empty when no keyword is set.</summary>
        public string Keyword { get; set; } = "";
        public bool SessionUnlocked { get; set; }
        public bool KeywordSet => Keyword.Length > 0;
        public bool Authorized => !KeywordSet || SessionUnlocked;

        /// <summary>Six digits: CRC-16("imei:keyword") * 65536 + CRC-16("keyword:imei"), modulo 1000000.</summary>
        public string UnlockCode
        {
            get
            {
                uint high = Crc16.ComputeChecksum(Encoding.ASCII.GetBytes(Imei + ":" + Keyword));
                uint low = Crc16.ComputeChecksum(Encoding.ASCII.GetBytes(Keyword + ":" + Imei));
                return ((high << 16 | low) % 1000000).ToString("D6", CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The known parameter ids and their default values.</summary>
        public SortedDictionary<int, string> Defaults { get; }
        public SortedDictionary<int, string> Stored { get; }

        /// <summary>Values set by setparam and not yet stored by savecfg.</summary>
        public SortedDictionary<int, string> Staged { get; } = new SortedDictionary<int, string>();

        // Status values and counters; the status id in brackets.
        public uint SentData { get; set; } = 123456; // [1]
        public uint ReceivedData { get; set; } = 65432; // [2]
        public ushort SentSms { get; set; } = 12; // [3]
        public ushort ReceivedSms { get; set; } = 5; // [4]
        public uint SdUsedKb { get; set; } = 2048; // [5]
        public float BatteryVoltage { get; set; } = 4.1f; // [7]
        public byte GsmSignal { get; set; } = 4; // [9]
        public sbyte Temperature { get; set; } = -5; // [10]
        public short Altitude { get; set; } = 152; // [11]
        public int Odometer { get; set; } = 1234567; // [12]
        public double ExternalVoltage { get; set; } = 12.6; // [15]

        public List<byte> LlsIds { get; } = new List<byte> { 1, 3 };

        public List<BluetoothDevice> BluetoothDevices { get; } = new List<BluetoothDevice>
        {
            new BluetoothDevice("00:1A:7D:DA:71:13", "Headset"),
            new BluetoothDevice("5C:F3:70:8B:12:04", "OBD Reader")
        };

        public List<TrackRecord> Records { get; } = new List<TrackRecord>
        {
            new TrackRecord(new DateTime(2024, 5, 1, 8, 0, 0, DateTimeKind.Utc), 52.52, 13.405, 0),
            new TrackRecord(new DateTime(2024, 5, 1, 8, 1, 0, DateTimeKind.Utc), 52.5213, 13.4102, 38),
            new TrackRecord(new DateTime(2024, 5, 1, 8, 2, 0, DateTimeKind.Utc), 52.5231, 13.4187, 52)
        };

        /// <summary>The last image that arrived whole with a matching CRC; null before.</summary>
        public byte[] FirmwareImage { get; set; }

        /// <summary>The GetStatus entries: id, type code (as the protocol numbers them) and value.</summary>
        public IEnumerable<(ushort Id, byte Type, object Value)> StatusEntries()
        {
            yield return (1, 5, SentData);
            yield return (2, 5, ReceivedData);
            yield return (3, 3, SentSms);
            yield return (4, 3, ReceivedSms);
            yield return (5, 5, SdUsedKb);
            yield return (6, 16, ActiveSlot.Present ? ActiveSlot.Operator : "");
            yield return (7, 8, BatteryVoltage);
            yield return (8, 0, (byte)LlsIds.Count);
            yield return (9, 0, GsmSignal);
            yield return (10, 1, Temperature);
            yield return (11, 2, Altitude);
            yield return (12, 4, Odometer);
            yield return (13, 6, (long)(DateTime.UtcNow - _started).TotalSeconds);
            yield return (14, 7, (ulong)Records.Count);
            yield return (15, 9, ExternalVoltage);
        }

        /// <summary>What getinfo reports for SIM slot 0 or 1: "PUK required" for the active SIM without retries.</summary>
        public string SimStatusText(int slot) =>
            slot == ActiveSim && Sims[slot].Present && PinRetries == 0 ? "PUK required" : Sims[slot].StatusText;

        /// <summary>The PIN state code: 0 Ready, 1 Disabled, 2 WrongPin, 3 PukRequired.</summary>
        public int PinState(bool wrongPin) => PinRetries == 0 ? 3 : wrongPin ? 2 : PinLockEnabled ? 0 : 1;
    }
}
