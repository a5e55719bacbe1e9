/*
 * Holds device details read from numbered key/value pairs, or an error message when no details
 * were obtained. The pair constructor sets InfoAvaliable and fills properties for keys 0 to 10.
 * The string constructor leaves every detail unset. Valid depends only on both SIM statuses being
 * non-empty. SupportStatuses is derived from the firmware version at the moment that version is
 * read.
 */
using System;
using System.Collections.Generic;
using SerialPortWrapper.Response;

namespace UI.Core.Communication
{
    public class DeviceInfo
    {
        /// <summary>
        /// Only keys 5 and 6 decide validity, so a reply without them is invalid even when other
        /// fields were read.
        /// </summary>
        public bool Valid => !string.IsNullOrEmpty(this.Sim1Status) && !string.IsNullOrEmpty(this.Sim2Status);

        public string HwVersion { get; private set; }

        public string Imei { get; private set; }

        public string ConfigurationVersion { get; private set; }

        public string FirmwareVersion { get; private set; }

        public int ActiveSim { get; private set; }

        public string Sim1Status { get; private set; }

        public string Sim2Status { get; private set; }

        public int ActiveSimRetryLeft { get; private set; }

        public string ErrorMessage { get; set; }

        public bool InfoAvaliable { get; set; }

        public bool SupportStatuses { get; set; }

        public bool KeywordSupported { get; set; }

        public bool Authorized { get; set; }

        public bool ActiveSimLockEnabled { get; set; }

        public bool ReadRecordsEnabled { get; set; }

        public DeviceInfo(IEnumerable<ResponseValue> responseValues)
        {
            // A null list leaves InfoAvaliable false and every detail at its default.
            if (responseValues == null)
                return;
            
            this.InfoAvaliable = true;
            foreach (ResponseValue responseValue in responseValues)
            {
                // Pairs with a null value or a key that is not an integer are skipped. A repeated
                // key overwrites the earlier value.
                if (responseValue.Value != null && int.TryParse(responseValue.Key.ToString(), out int key))
                {
                    if (key == 0)
                    {
                        this.FirmwareVersion = responseValue.Value.ToString();
                        // The value is checked against the 1.0.20 threshold in
                        // SupportStatusesAndKeyWord as soon as key 0 is read.
                        SupportStatuses = SupportStatusesAndKeyWord(FirmwareVersion);
                    }
                    if (key == 1)
                        this.ConfigurationVersion = responseValue.Value.ToString();
                    if (key == 2)
                        this.HwVersion = responseValue.Value.ToString();
                    if (key == 3)
                        this.Imei = responseValue.Value.ToString();
                    if (key == 4)
                    {
                        // The stored value is the parsed number plus one, so a reported 0 becomes
                        // ActiveSim 1. A non-numeric value leaves ActiveSim at 0.
                        if (int.TryParse(responseValue.Value.ToString(), out int number))
                            this.ActiveSim = number + 1;
                    }
                    if (key == 5)
                        this.Sim1Status = responseValue.Value.ToString();
                    if (key == 6)
                        this.Sim2Status = responseValue.Value.ToString();
                    if (key == 7)
                    {
                        if (int.TryParse(responseValue.Value.ToString(), out int number))
                            this.ActiveSimRetryLeft = number;
                    }
                    if (key == 8)
                    {
                        // Any integer value marks the keyword feature as supported, but only 1
                        // means authorized. For example, 0 gives supported but not authorized.
                        if (int.TryParse(responseValue.Value.ToString(), out int number))
                        {
                            KeywordSupported = true;
                            Authorized = number == 1;
                        }
                    }
                    if (key == 9)
                    {
                        // Only the value 1 enables the flag. A non-numeric value leaves the flag
                        // unchanged.
                        if (int.TryParse(responseValue.Value.ToString(), out int number))
                            ActiveSimLockEnabled = number == 1;
                    }
                    if (key == 10)
                    {
                        if (int.TryParse(responseValue.Value.ToString(), out int number))
                            ReadRecordsEnabled = number == 1;
                    }
                }
            }
        }

        public DeviceInfo(string errorMessage)
        {
            this.InfoAvaliable = false;
            this.ErrorMessage = errorMessage;
        }

        /// <summary>
        /// The version must parse as a System.Version, meaning two to four numeric parts; a version
        /// that does not parse supports neither.
        /// </summary>
        public bool SupportStatusesAndKeyWord(string version)
        {
            // "01.00.20" parses as 1.0.20. So "1.0.19" gives false, while "1.0.20" and "1.1" give
            // true. A text such as "1" that does not parse also gives false.
            Version firmwareVersion = new Version("01.00.20");
            return Version.TryParse(version, out Version deviceFirmwareVersion) && deviceFirmwareVersion >= firmwareVersion;
        }
    }
}
