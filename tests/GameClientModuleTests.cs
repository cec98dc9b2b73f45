/*
 * Checks the game client module's protected update steps through a thin subclass. Results are read
 * back from the shared Settings.Model, from the listeners it notifies, and from files in the info
 * folder. Each test instance points Cfg.PathInfoFolder at a fresh temporary folder, but the model
 * and its listeners outlive a test, so tests set the values they depend on before acting. Listen
 * registers a listener that collects every argument for a name from then on.
 */
using System.Collections.Generic;
using System.IO;
using SolreTec.Common.Internal.Client;
using Xunit;
using ZalmeNo;
using ZalmeNo.Internal;
using ZalmeNo.Internal.Proto.CubeGames;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolreTec.Common.Internal.Client.Tests
{
    public class TestGameClientModule : AGameClientModule
    {
        public void OnGameInfo(string rtp, string valueFormat, string lang)
        {
            UpdateInfo(rtp, valueFormat, lang);
        }

        public void OnJackpots(List<PEventJackpot> jackpots)
        {
            UpdateJackpot(jackpots);
        }

        public void OnFlags(bool disableLogo)
        {
            UpdateFlags(disableLogo);
        }
    }

    public class GameClientModuleTests
    {
        private readonly TestGameClientModule _module = new TestGameClientModule();
        private readonly SettingsModel _model = Settings.Model;

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own empty folder.
        /// </summary>
        public GameClientModuleTests()
        {
            Cfg.PathInfoFolder = Directory.CreateTempSubdirectory().FullName;
        }

        private List<object> Listen(string name)
        {
            var heard = new List<object>();
            _model.EventManager.AddListener(name, heard.Add);
            return heard;
        }

        /// <summary>
        /// Numbers places from 1 in argument order, with currencies C1, C2 and so on; values 100
        /// and 250 give place 1 C1 100 and place 2 C2 250.
        /// </summary>
        private static PClientResponse Response(PGameEvent gameEvent, params ulong[] values)
        {
            var res = new PClientResponse {Event = gameEvent};
            for (var i = 0; i < values.Length; i++)
                res.Balances.Add(new PBalance {Place = i + 1, Currency = $"C{i + 1}", Value = values[i]});
            return res;
        }

        [Fact]
        public void ResponseSetsBalancesAndInvokesGameEvent()
        {
            // Offsets are zeroed because earlier tests may leave them in the shared model; with
            // zero offsets the balances equal the raw values.
            _model.SilentSet("P1BalanceOffset", 0L);
            _model.SilentSet("P2BalanceOffset", 0L);
            var events = Listen("OnGameEvent");
            var gameEvent = new PGameEvent();

            _module.OnResponseHandler(Response(gameEvent, 100, 250));

            Assert.Equal(100L, _model.GetLong("P1Balance", -1));
            Assert.Equal(250L, _model.GetLong("P2BalanceReal", -1));
            Assert.Equal("C2", _model.GetString("P2Currency", null));
            Assert.Same(gameEvent, Assert.Single(events));

            // A response with a null Event must not notify OnGameEvent again.
            _module.OnResponseHandler(Response(null, 100));
            Assert.Single(events);
        }

        [Fact]
        public void NegativeBalanceRaisesOffsetToZeroUnlessBlocked()
        {
            var winOffsets = Listen("OnP1WinOffset");
            _model.SilentSet("P1WinOffsetBlock", false);
            // Trace: 100 - 150 = -50, so the balance is held at 0, the offset rises by 50 to -100,
            // and OnP1WinOffset hears 50. With the block set, 40 - 100 = -60 is kept and no event
            // fires.
            _model.SilentSet("P1BalanceOffset", -150L);

            _module.OnResponseHandler(Response(null, 100));

            Assert.Equal(0L, _model.GetLong("P1Balance", -1));
            Assert.Equal(-100L, _model.GetLong("P1BalanceOffset", 0));
            Assert.Equal(50L, Assert.Single(winOffsets));

            _model.SilentSet("P1WinOffsetBlock", true);
            _module.OnResponseHandler(Response(null, 40));

            Assert.Equal(-60L, _model.GetLong("P1Balance", 0));
            Assert.Single(winOffsets);
        }

        [Fact]
        public void GameInfoAsksPilotRestartOnlyWhenRtpChanges()
        {
            var pilotEvents = Listen("OnPilotEvent");
            _model.SilentSet("RTP", "95");

            // With RTP preset to 95, the two calls are expected to give one restart, and
            // rtp.device_info ends with the last value written.
            _module.OnGameInfo("96", "0.00", "en");
            _module.OnGameInfo("95", "0.00", "en");

            Assert.NotNull(((PPilotEvent) Assert.Single(pilotEvents)).Restart);
            Assert.Equal("0.00", _model.GetString("ValueFormat", null));
            Assert.Equal("en", _model.GetString("Lang", null));
            Assert.Equal("95", File.ReadAllText(Path.Combine(Cfg.PathInfoFolder, "rtp.device_info")));
        }

        [Fact]
        public void JackpotsAreKeptInModel()
        {
            var heard = Listen("Jackpots");
            var jackpots = new List<PEventJackpot>
            {
                new PEventJackpot {JackpotName = "Mini", Accumulate = 10},
                new PEventJackpot {JackpotName = "Grand", Accumulate = 900}
            };

            // The listener receives the same list instance, and an empty list is still passed on.
            _module.OnJackpots(jackpots);
            _module.OnJackpots(new List<PEventJackpot>());

            Assert.Equal(2, heard.Count);
            Assert.Same(jackpots, heard[0]);
            Assert.Empty((List<PEventJackpot>) heard[1]);
        }

        [Fact]
        public void LogoFlagIsKeptInStellarConfig()
        {
            var path = Path.Combine(Cfg.PathInfoFolder, "stellar.config");

            // The assertions rely on StellarConfig finding its path afresh at save time, since its
            // instance may have been created under another test's folder.
            _module.OnFlags(true);
            Assert.Contains("DisableLogoFlag: true", File.ReadAllText(path));

            _module.OnFlags(false);
            Assert.Contains("DisableLogoFlag: false", File.ReadAllText(path));
        }
    }
}
