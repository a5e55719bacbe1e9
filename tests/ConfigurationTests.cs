using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UI.Core.Factory.DynamicProperties;
using Xunit;

namespace Tests
{
    public class ConfigurationTests : DeviceTests
    {
        public ConfigurationTests(DeviceFixture fixture) : base(fixture)
        {
        }

        private IEnumerable<string> Stored => State.Stored.Select(p => $"{p.Key}={p.Value}");

        private async Task<IEnumerable<string>> ReadConfiguration()
        {
            // Fails the test with the manager's own error text instead of handing back an empty or
            // partial list.
            var values = await Manager.ReadConfiguration(None);
            Assert.True(values.IsSuccess, values.Error);
            return values.Value.Select(v => $"{v.Key}={v.Value}");
        }

        [Fact]
        public async Task ReadConfigurationAndGetValuesGiveTheParameters()
        {
            await Connected();
            // This is set after connecting, so the assertion holds only if the values are read
            // from the device at this call.
            State.Stored[4] = "10.0.0.1";
            Assert.Equal(Stored, await ReadConfiguration());

            var values = await Manager.GetValues(None);
            Assert.Equal(Stored, values.Value.Select(v => $"{v.Key}={v.Value}"));
        }

        [Fact]
        public async Task StoreConfigurationStoresEveryBatch()
        {
            await Connected();
            // Takes up to 25 default ids at or above 20000 and gives each the byte value id % 7,
            // which always fits a byte. For example, id 20004 gets 5, which should then be stored
            // as "5".
            var items = State.Defaults.Keys.Where(id => id >= 20000).Take(25).Select(id => (ITrackItem)new DynamicProperty(id, typeof(byte), id % 7)).ToList();

            var result = await Manager.StoreConfiguration(items, None);

            Assert.True(result.IsSuccess, result.Error);
            Assert.All(items, item => Assert.Equal(item.Value.ToString(), State.Stored[item.Id]));
            Assert.Equal(Stored, await ReadConfiguration());
        }

        [Fact]
        public async Task WriteParametersStoresThem()
        {
            await Connected();
            var items = new List<ITrackItem> { new DynamicProperty(1, typeof(string), "apn.example"), new DynamicProperty(6, typeof(double), 2.5) };

            var result = await Manager.WriteParameters(items, None);

            Assert.True(result.IsSuccess, result.Error);
            Assert.Contains("1=apn.example", await ReadConfiguration());
            Assert.Equal("2.5", State.Stored[6]);
        }

        [Fact]
        public async Task AnUnknownParameterStoresNothing()
        {
            await Connected();
            var before = Stored.ToList();
            var items = new List<ITrackItem> { new DynamicProperty(5, typeof(int), 1234), new DynamicProperty(9999, typeof(int), 1) };

            Assert.Equal("SETPARAM_RESULT does not match", (await Manager.StoreConfiguration(items, None)).Error);
            Assert.Equal("SETPARAM_RESULT does not match", (await Manager.WriteParameters(items, None)).Error);
            // before was copied with ToList because Stored is a lazy query that would otherwise
            // read the current map again.
            Assert.Equal(before, Stored);
        }

        [Fact]
        public async Task ResetToDefaultAndResetCommandAsyncRestoreTheDefaults()
        {
            await Connected();
            // Each reset starts from a value that differs from the default, so each reset has
            // something to undo.
            State.Stored[5] = "1";
            Assert.True((await Manager.ResetToDefault(None)).IsSuccess);
            Assert.Equal(State.Defaults, State.Stored);

            State.Stored[5] = "2";
            var result = await Manager.ResetCommandAsync(None);
            Assert.True(result.IsSuccess, result.Error);
            Assert.Equal(State.Defaults, State.Stored);
        }
    }
}
