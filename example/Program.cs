/*
 * Runs the client library end to end against local inputs. It points the info folder at the
 * directory named by the first argument or at "info", turns on log4net console output, and prints
 * whatever reaches four named events on the shared Settings.Model. It then feeds an
 * ExampleGameModule a two-balance response and game info. Next it resolves one host name and one
 * IP literal through a DNS server it starts on a free loopback port. Last, it initialises and
 * checks the MAC address record, with every step using the same static model and info folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Threading;
using DNS.Server;
using log4net;
using log4net.Config;
using SolreTec.Common.Internal.Client;
using SolreTec.Common.SystemSrc;
using ZalmeNo;
using ZalmeNo.Internal;
using ZalmeNo.Internal.Proto.CubeGames;

namespace Example
{
    public class ExampleGameModule : AGameClientModule
    {
        /// <summary>
        /// Runs the base class's protected info, jackpot and flag updates, in that order, with the
        /// values it is given.
        /// </summary>
        public void OnGameInfo(string rtp, string valueFormat, string lang, List<PEventJackpot> jackpots,
            bool disableLogo)
        {
            UpdateInfo(rtp, valueFormat, lang);
            UpdateJackpot(jackpots);
            UpdateFlags(disableLogo);
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            // Must run before StellarConfig.Instance is first used, because that instance reads
            // stellar.config from this folder only once, when it is created; CreateDirectory also
            // succeeds when the folder already exists.
            Cfg.PathInfoFolder = Directory.CreateDirectory(args.Length > 0 ? args[0] : "info").FullName;
            BasicConfigurator.Configure(LogManager.GetRepository(typeof(Program).Assembly));

            // Each iteration's lambda captures its own name, so every listener prints the event it
            // was registered for.
            foreach (var name in new[] {"OnGameEvent", "OnPilotEvent", "OnP1WinOffset", "P1Balance"})
                Settings.Model.EventManager.AddListener(name, arg => Console.WriteLine($"{name} heard: {arg}"));

            var config = StellarConfig.Instance.StellarConfigData;
            Console.WriteLine(config == null
                ? "No stellar.config yet"
                : $"Loaded stellar.config: DisableLogoFlag = {config.DisableLogoFlag}");

            var module = new ExampleGameModule();
            // Stored silently, so no listener fires. Against the 1000 on place 1 this offset gives
            // -500, the negative-balance case the tests show being lifted to zero unless
            // P1WinOffsetBlock is true.
            Settings.Model.SilentSet("P1BalanceOffset", -1500L);
            var response = new PClientResponse {Event = new PGameEvent()};
            response.Balances.Add(new PBalance {Place = 1, Currency = "EUR", Value = 1000});
            response.Balances.Add(new PBalance {Place = 2, Currency = "EUR", Value = 2500});
            // The non-null Event is what the tests show being passed on to OnGameEvent listeners.
            module.OnResponseHandler(response);
            Console.WriteLine($"P1Balance = {Settings.Model.GetLong("P1Balance", 0)}, " +
                              $"P2Balance = {Settings.Model.GetLong("P2Balance", 0)}");

            // Presets RTP to 95 so the following call with 96 is a change; the tests show a
            // changed RTP sending a restart PPilotEvent.
            Settings.Model.SilentSet("RTP", "95");
            module.OnGameInfo("96", "0.00", "en", new List<PEventJackpot>
            {
                new PEventJackpot {JackpotName = "Mini", Accumulate = 1200},
                new PEventJackpot {JackpotName = "Grand", Accumulate = 90000}
            }, true);

            // Binding UDP to port 0 makes the system pick a free port; the socket is closed again
            // so the DNS server can bind that port.
            var getter = new IpResolveGetter {DnsServer = "127.0.0.1"};
            using (var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                getter.DnsPort = ((IPEndPoint) socket.Client.LocalEndPoint).Port;
            var masterFile = new MasterFile();
            masterFile.AddIPAddressResourceRecord("games.example", "192.0.2.1");
            masterFile.AddIPAddressResourceRecord("games.example", "192.0.2.2");
            using (var server = new DnsServer(masterFile))
            {
                // Listen is not awaited, so the Listening event is waited on to keep queries from
                // going out before the server is bound.
                var listening = new ManualResetEventSlim();
                server.Listening += (sender, e) => listening.Set();
                server.Listen(getter.DnsPort, IPAddress.Loopback);
                listening.Wait();
                var connections = new List<ServerDataConnection>
                {
                    new ServerDataConnection {AddressTcp = "games.example", PortTcp = 7000},
                    new ServerDataConnection {AddressTcp = "198.51.100.7", PortTcp = 7001}
                };
                // Wait blocks until the observable completes and returns its last value, the
                // resolved list; the empty list means no addresses are known beforehand.
                getter.SelectIps(connections, new List<ServerAddressData>()).Wait()
                    .ForEach(address => Console.WriteLine($"Resolved {address}"));
            }

            // Init comes first; the tests show it writing mac.device_id when none exists, and
            // CheckAdapters then compares against that file.
            var checker = new MacAddressChecker();
            checker.Init();
            Console.WriteLine($"CheckAdapters = {checker.CheckAdapters()}, " +
                              $"MAC addresses = {checker.GetMacAddresses().Count}");
            checker.PrintAllMacAddresses();
        }
    }
}
