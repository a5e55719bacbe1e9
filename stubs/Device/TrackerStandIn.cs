// Tracker stand-in (the device is not rebuilt): serves the device side of the wire protocol on a
// pseudo-terminal linked as COM<n>: text commands, the firmware upload, and advanced frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using UI.Core.Communication;

namespace DeviceStandIn
{
    /// <summary>The tracker on COM&lt;n&gt; in the current folder, answered on a background thread until disposed; one client at a time.</summary>
    public sealed partial class TrackerStandIn : IDisposable
    {
        private const int ChunkSize = 512;
        private static readonly TimeSpan ChunkGap = TimeSpan.FromMilliseconds(30);
        private static readonly TimeSpan StaleInput = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan UploadTimeout = TimeSpan.FromSeconds(10);

        private readonly PseudoTerminal _terminal;
        private readonly Thread _thread;
        private readonly List<byte> _pending = new List<byte>();
        private volatile bool _stop;
        private DateTime _lastInput = DateTime.UtcNow;
        // The firmware upload under way: image (null when none), bytes received and acknowledged.
        private byte[] _image;
        private int _received, _acknowledged;
        private string _version;
        private ushort _crc;

        /// <summary>Links COM&lt;portNumber&gt; ("7" or "COM7") and starts answering on it.</summary>
        public TrackerStandIn(string portNumber, DeviceState state = null)
        {
            State = state ?? new DeviceState();
            _terminal = PseudoTerminal.Open(portNumber);
            _thread = new Thread(Serve) { IsBackground = true, Name = "Tracker stand-in" };
            _thread.Start();
        }

        public DeviceState State { get; set; }

        public string LinkPath => _terminal.LinkPath;

        /// <summary>Receives a line per request and per reply, when set.</summary>
        public Action<string> Log { get; set; }

        /// <summary>Stops answering and removes the link.</summary>
        public void Dispose()
        {
            if (!_stop)
            {
                _stop = true;
                _thread.Join();
                _terminal.Dispose();
            }
        }

        private void Serve()
        {
            var buffer = new byte[4096];
            while (!_stop)
            {
                int count = _terminal.Read(buffer, 20);
                if (count > 0)
                {
                    _pending.AddRange(buffer.Take(count));
                    _lastInput = DateTime.UtcNow;
                }
                var state = State;
                lock (state)
                {
                    Consume(state, DateTime.UtcNow - _lastInput);
                }
            }
        }

        /// <summary>Answers every whole message pending; quiet is the time since the last byte came.</summary>
        private void Consume(DeviceState state, TimeSpan quiet)
        {
            while (true)
            {
                if (_image != null)
                {
                    if (!Receive(state, quiet))
                    {
                        return;
                    }
                    continue;
                }
                int length = MessageLength();
                if (length == 0)
                {
                    if (_pending.Count > 0 && quiet > StaleInput)
                    {
                        Log?.Invoke("dropped " + _pending.Count + " bytes of an unfinished message");
                        _pending.Clear();
                    }
                    return;
                }
                byte[] message = _pending.Take(length).ToArray();
                _pending.RemoveRange(0, length);
                if (message[0] == 0)
                {
                    foreach (byte[] frame in AnswerFrame(state, message))
                    {
                        Send(frame);
                    }
                    continue;
                }
                string line = Encoding.ASCII.GetString(message, 0, length - 1).Trim('\n');
                Log?.Invoke("<- " + line);
                string reply = line.Length == 0 ? null : AnswerText(state, line);
                if (reply != null)
                {
                    Log?.Invoke("-> " + (reply.Length > 160 ? reply.Substring(0, 160) + "..." : reply).Replace("\r", "\\r"));
                    Send(Encoding.ASCII.GetBytes(reply + "\n"));
                }
            }
        }

        /// <summary>The length of the whole message (text line or frame) that the pending bytes start with, or 0.</summary>
        private int MessageLength()
        {
            if (_pending.Count == 0 || _pending[0] != 0)
            {
                return _pending.IndexOf((byte)'\r') + 1;
            }
            int length = _pending.Count < 12 ? int.MaxValue : 14 + (_pending[10] << 8 | _pending[11]);
            return _pending.Count >= length ? length : 0;
        }

        private void Send(byte[] bytes)
        {
            if (!_terminal.Write(bytes))
            {
                Log?.Invoke("nobody read the reply");
            }
        }

        private string AnswerText(DeviceState state, string line)
        {
            int space = line.IndexOf(' ');
            string rest = space < 0 ? null : line.Substring(space + 1);
            string[] args = rest == null ? Array.Empty<string>() : rest.Split(',');
            switch ((space < 0 ? line : line.Substring(0, space)).ToLowerInvariant())
            {
                case "getinfo":
                    string[] info =
                    {
                        state.FirmwareVersion, state.ConfigurationVersion, state.HardwareVersion, state.Imei,
                        state.ActiveSim.ToString(CultureInfo.InvariantCulture), state.SimStatusText(0), state.SimStatusText(1),
                        state.PinRetries.ToString(CultureInfo.InvariantCulture), state.Authorized ? "1" : "0",
                        state.PinLockEnabled ? "1" : "0", state.Records.Count > 0 ? "1" : "0"
                    };
                    return string.Concat(info.Select((value, index) => "cfg_info:" + index + ":" + value + "\r"));
                case "log":
                    state.LogEnabled = rest == "1";
                    return null;
                case "simpin":
                    return "<SIMPIN_OP_RESULT>:" + SimPin(state, args.Concat(new[] { "", "", "" }).ToArray());
                case "keyword":
                    Keyword(state, args);
                    return "<KEYWORD>:" + (state.KeywordSet ? "1," : "0,") + (state.Authorized ? "1" : "0");
                case "unlockcode":
                    return "<UNLCKCODE>:" + state.UnlockCode;
                case "readcfg":
                    return "<CFG>\r" + string.Concat(state.Stored.Select(p => p.Key + ":" + p.Value + "\r")) + "<CFG_END>:" + state.Stored.Count + "\r";
                case "setparam":
                    return "<SETPARAM_RESULT>:" + Stage(state, rest ?? "");
                case "savecfg":
                    int staged = state.Staged.Count;
                    Copy(state.Staged, state.Stored);
                    state.Staged.Clear();
                    return "<SAVE_RESULT>:" + (staged > 0 ? "1" : "0");
                case "defaultcfg":
                    state.Staged.Clear();
                    state.Stored.Clear();
                    Copy(state.Defaults, state.Stored);
                    return "<DEFAULT_RESULT>:1";
                case "fwupdate":
                    int length = 0;
                    bool ready = args.Length == 4 && args[0] == state.Imei && args[1].Length > 0
                        && int.TryParse(args[2], NumberStyles.None, CultureInfo.InvariantCulture, out length) && length > 0
                        && ushort.TryParse(args[3], NumberStyles.None, CultureInfo.InvariantCulture, out _crc);
                    _image = ready ? new byte[length] : null;
                    _received = _acknowledged = 0;
                    _version = ready ? args[1] : null;
                    return "<FW_READY>:" + (ready ? "1" : "0");
                default:
                    Log?.Invoke("unknown command, no reply");
                    return null;
            }
        }

        private static void Copy(SortedDictionary<int, string> from, SortedDictionary<int, string> to)
        {
            foreach (var pair in from)
            {
                to[pair.Key] = pair.Value;
            }
        }

        /// <summary>"present,pin state" after operation args[0] with PIN args[1] (new PIN args[2]) on the active SIM.</summary>
        private static string SimPin(DeviceState state, string[] args)
        {
            if (!state.ActiveSlot.Present || state.PinRetries == 0)
            {
                return (state.ActiveSlot.Present ? "1," : "0,") + state.PinState(false);
            }
            if (args[1] != state.Pin)
            {
                state.PinRetries--;
                return "1," + state.PinState(true);
            }
            state.PinRetries = DeviceState.MaxPinRetries;
            if (args[0] == "2" && args[2].Length > 0)
            {
                state.Pin = args[2];
            }
            state.PinLockEnabled = args[0] == "3" || (args[0] != "4" && state.PinLockEnabled);
            return "1," + state.PinState(false);
        }

        /// <summary>Enter (k), set (k,repeat) or change (old,new,repeat) the keyword; a refused one changes nothing.</summary>
        private static void Keyword(DeviceState state, string[] args)
        {
            bool accepted = args.Length switch
            {
                1 => !state.KeywordSet || args[0] == state.Keyword || args[0] == state.UnlockCode,
                2 => args[0] == args[1] && state.Authorized,
                3 => (!state.KeywordSet || args[0] == state.Keyword) && args[1] == args[2],
                _ => false
            };
            if (accepted)
            {
                state.Keyword = args.Length == 1 ? state.Keyword : args[args.Length - 1];
                state.SessionUnlocked = true;
            }
        }

        /// <summary>Stages "id:value;id:value..." and counts the known ids staged (values with '&lt;' or '&gt;' are refused).</summary>
        private static int Stage(DeviceState state, string text)
        {
            int count = 0;
            foreach (string item in text.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = item.IndexOf(':');
                if (colon > 0 && int.TryParse(item.Substring(0, colon), NumberStyles.Integer, CultureInfo.InvariantCulture, out int id)
                    && state.Defaults.ContainsKey(id) && item.IndexOfAny(new[] { '<', '>' }) < 0)
                {
                    state.Staged[id] = item.Substring(colon + 1);
                    count++;
                }
            }
            return count;
        }

        /// <summary>Takes image bytes and acknowledges each chunk; true when the upload ended and the loop goes on.</summary>
        private bool Receive(DeviceState state, TimeSpan quiet)
        {
            int take = Math.Min(_pending.Count, _image.Length - _received);
            _pending.CopyTo(0, _image, _received, take);
            _pending.RemoveRange(0, take);
            _received += take;
            if (_received == _image.Length)
            {
                Ack();
                bool good = Crc16.ComputeChecksum(_image) == _crc;
                if (good)
                {
                    state.FirmwareVersion = _version;
                    state.FirmwareImage = _image;
                }
                Send(Encoding.ASCII.GetBytes("<FW_DONE>:" + (good ? "1" : "0") + "\n"));
                Log?.Invoke("firmware " + _version + (good ? " taken" : " rejected"));
                _image = null;
                return true;
            }
            if (_received - _acknowledged == ChunkSize || (_received > _acknowledged && quiet > ChunkGap))
            {
                Ack();
            }
            else if (quiet > UploadTimeout)
            {
                Log?.Invoke("firmware upload abandoned");
                _image = null;
            }
            return false;
        }

        private void Ack()
        {
            _acknowledged = _received;
            Send(Encoding.ASCII.GetBytes("<FW_ACK>:" + _received + "\n"));
        }
    }
}
