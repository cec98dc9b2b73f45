/*
 * Checks SelectIps against a DNS server from the DNS library running on a free loopback port. Each
 * test instance picks that port by briefly binding a UDP socket to port 0. The helper assigns
 * ports 7000, 7001 and so on, in the order of the addresses given.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reactive.Linq;
using System.Threading;
using DNS.Server;
using Xunit;
using ZalmeNo;

namespace SolreTec.Common.Internal.Client.Tests
{
    public class IpResolveGetterTests
    {
        private readonly IpResolveGetter _getter = new IpResolveGetter {DnsServer = "127.0.0.1"};

        public IpResolveGetterTests()
        {
            using (var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                _getter.DnsPort = ((IPEndPoint) socket.Client.LocalEndPoint).Port;
        }

        private List<ServerAddressData> SelectIps(List<ServerAddressData> list, params string[] addresses)
        {
            var connections = addresses.Select((a, i) => new ServerDataConnection {AddressTcp = a, PortTcp = 7000 + i});
            return _getter.SelectIps(connections.ToList(), list).Wait();
        }

        [Fact]
        public void SelectIpsResolvesNamesAndKeepsIpLiterals()
        {
            var masterFile = new MasterFile();
            masterFile.AddIPAddressResourceRecord("games.test", "192.0.2.1");
            masterFile.AddIPAddressResourceRecord("games.test", "192.0.2.2");
            using var server = new DnsServer(masterFile);
            var listening = new ManualResetEventSlim();
            server.Listening += (_, _) => listening.Set();
            _ = server.Listen(_getter.DnsPort, IPAddress.Loopback);
            // The bounded wait makes the test fail rather than hang if the server never starts.
            Assert.True(listening.Wait(5000));
            var known = new ServerAddressData {Address = "games.test", Ip = "192.0.2.2", Port = 7000};

            var list = SelectIps(new List<ServerAddressData> {known}, "games.test", "missing.test", "198.51.100.7");

            Assert.Equal(new[] {"192.0.2.2", "192.0.2.1", "198.51.100.7"}, list.Select(d => d.Ip));
            Assert.Equal(new[] {"games.test", "games.test", "198.51.100.7"}, list.Select(d => d.Address));
            Assert.Equal(new[] {7000, 7000, 7002}, list.Select(d => d.Port));
        }

        [Fact]
        public void SelectIpsKeepsIpLiteralWithoutDnsServer()
        {
            // Nothing listens on the chosen port here, so the literal must come back without any
            // query being answered.
            var list = SelectIps(new List<ServerAddressData>(), "198.51.100.7");

            Assert.Equal("198.51.100.7", Assert.Single(list).Ip);
        }
    }
}
