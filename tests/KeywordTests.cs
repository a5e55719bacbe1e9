/*
 * Exercises the keyword and unlock-code commands of Manager against the device state shared
 * through the DeviceTests base. Each test first calls Locked to give the device a keyword and a
 * locked session. It then drives Manager and checks both the returned result values and the State
 * fields those commands change, so a passing test shows the command reached the device state.
 */
using System.Threading.Tasks;
using UI.Core.Enums;
using Xunit;

namespace Tests
{
    public class KeywordTests : DeviceTests
    {
        public KeywordTests(DeviceFixture fixture) : base(fixture)
        {
        }

        /// <summary>A new session with the given keyword on the device.</summary>
        private async Task Locked(string keyword)
        {
            // Both fields are set before Connected runs so that the session it opens starts from
            // this keyword and locked.
            State.Keyword = keyword;
            State.SessionUnlocked = false;
            await Connected();
        }

        [Fact]
        public async Task SetKeywordRefusesADifferentRepeat()
        {
            await Locked("");

            // A repeat that differs in one letter is refused and the status stays NotSet. The
            // matching pair then stores the keyword on the device, and a fresh status query
            // agrees.
            Assert.Equal(KeywordStatus.NotSet, (await Manager.SetKeyword("abc", "abd", None)).Value.KeywordStatus);
            var set = await Manager.SetKeyword("abc", "abc", None);

            Assert.Equal(KeywordStatus.Set, set.Value.KeywordStatus);
            Assert.Equal("abc", State.Keyword);
            Assert.Equal(KeywordStatus.Set, (await Manager.GetKeywordStatus(None)).Value.KeywordStatus);
        }

        [Fact]
        public async Task GetKeywordStatusOfAPortConnectsToIt()
        {
            await Locked("abc");
            await Manager.Disconnect(Port, None);
            // The link is renamed after the disconnect so the port-based query below has to open
            // the port itself. Afterward the link is closed again, and the status is read as Set
            // without unlocking.
            Manager.Link.Name = "40";

            var status = await Manager.GetKeywordStatus(Port, true, None);

            Assert.True(status.IsSuccess, status.Error);
            Assert.Equal(KeywordStatus.Set, status.Value.KeywordStatus);
            Assert.False(status.Value.IsUnlocked);
            Assert.False(Manager.Link.IsOpen);
            Assert.Equal(KeywordStatus.Set, (await Manager.GetKeywordStatus(None)).Value.KeywordStatus);
        }

        [Fact]
        public async Task EnterKeywordUnlocksOnlyWithTheKeyword()
        {
            await Locked("abc");
            await Manager.Disconnect(Port, None);
            // Opening the connection with either flag value leaves a keyword-protected device
            // locked. Only the right keyword in EnterKeyword unlocks it, and the unlock is
            // recorded in State.SessionUnlocked.
            Assert.False((await Manager.OpenConnection(Port, false, None)).Value.IsUnlocked);
            Assert.False((await Manager.OpenConnection(Port, true, None)).Value.IsUnlocked);

            Assert.False((await Manager.EnterKeyword("abd", None)).Value.IsUnlocked);
            Assert.True((await Manager.EnterKeyword("abc", None)).Value.IsUnlocked);
            Assert.True(State.SessionUnlocked);
        }

        [Fact]
        public async Task ChangeKeywordNeedsTheOldKeyword()
        {
            await Locked("abc");

            // A wrong old keyword leaves the stored keyword unchanged. KeywordChange is checked as
            // a second entry point that also replaces it.
            await Manager.ChangeKeyword("wrong", "xyz", None);
            Assert.Equal("abc", State.Keyword);
            Assert.Equal(KeywordStatus.Set, (await Manager.ChangeKeyword("abc", "xyz", None)).Value.KeywordStatus);
            Assert.Equal("xyz", State.Keyword);
            Assert.True((await Manager.KeywordChange("xyz", "q1", None)).IsSuccess);
            Assert.Equal("q1", State.Keyword);
        }

        [Fact]
        public async Task RemoveKeywordRemovesItOnceUnlocked()
        {
            await Locked("abc");
            // While the session is still locked, removal is refused and the status stays Set.
            // After EnterKeyword the same call clears the keyword to an empty string.
            Assert.Equal(KeywordStatus.Set, (await Manager.RemoveKeyword(None)).Value.KeywordStatus);

            await Manager.EnterKeyword("abc", None);
            Assert.Equal(KeywordStatus.NotSet, (await Manager.RemoveKeyword(None)).Value.KeywordStatus);
            Assert.Equal("", State.Keyword);
        }

        [Fact]
        public async Task TheUnlockCodeUnlocks()
        {
            await Locked("secret");

            Assert.Equal(State.UnlockCode, (await Manager.GetUnlockCode(Port, None)).Value);
            Assert.Equal(State.UnlockCode, (await Manager.GetKeywordUnlockCode(Port, None)).Value);
            // The wrong code is chosen so that it always differs from the device's real code,
            // whatever that code is.
            var wrong = State.UnlockCode == "000000" ? "000001" : "000000";
            Assert.False((await Manager.Unlock(wrong, None)).Value.IsUnlocked);
            Assert.False((await Manager.UnlockDevice(wrong, None)).Value.IsUnlocked);

            Assert.True((await Manager.Unlock(State.UnlockCode, None)).Value.IsUnlocked);
            // The session is relocked between the two calls so that UnlockDevice has to unlock on
            // its own rather than inherit the earlier Unlock.
            State.SessionUnlocked = false;
            Assert.True((await Manager.UnlockDevice(State.UnlockCode, None)).Value.IsUnlocked);
        }
    }
}
