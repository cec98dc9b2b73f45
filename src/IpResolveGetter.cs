/*
 * Resolves server host names to IPv4 addresses by sending hand-built DNS A queries over UDP to a
 * configurable server, and collects the results as ServerAddressData entries. SelectIps runs one
 * resolution per connection and appends new addresses to a list the caller supplies.
 * ResolveWithTimeout sends the query from BuildQuery and waits for a datagram that IsReplyTo
 * accepts. It then extracts A records with ParseResponse, which relies on SkipName to step over
 * names. Each query carries a random ID that ties the reply to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UniRx;
using UnityEngine;

namespace SolreTec.Common.Internal.Client
{
    public class IpResolveGetter
    {
        public string DnsServer { get; set; } = "8.8.8.8";
        public int DnsPort { get; set; } = 53;

        public IObservable<List<ServerAddressData>> SelectIps(List<ZalmeNo.ServerDataConnection> connections,
            List<ServerAddressData> list)
        {
            // The caller's list is changed in place and also emitted. Last waits for every
            // connection's resolution and passes on the final list.
            return connections.ToObservable()
                .SelectMany(address => ResolveWithTimeout(address.AddressTcp, DnsServer, DnsPort)
                    .Catch((SocketException _) => Observable.Return(new List<IPAddress>()))
                    .Select(ips =>
                    {
                        // When DNS yields nothing and the connection address is already an IP
                        // literal, that literal is used, so the entry is not lost.
                        if (ips.Count == 0 && IPAddress.TryParse(address.AddressTcp, out var literal))
                            ips = new List<IPAddress> {literal};
                        // Если один IPv4 - дефолтный, но в домене много, то есть смысл всех перебрать
                        // в итоге список доменов пополнится как полезной резервной информацией
                        foreach (var ip in ips)
                        {
                            var ipString = ip.ToString();
                            // Entries are unique by IP string, so an address already in the list,
                            // from an earlier connection or call, is not added again.
                            if (list.All(d => d.Ip != ipString))
                                list.Add(new ServerAddressData
                                {
                                    Address = address.AddressTcp, Ip = ipString, Port = address.PortTcp
                                });
                        }

                        return list;
                    })).Last();
        }

        IObservable<List<IPAddress>> ResolveWithTimeout(string domain, string dnsServer,
            int port = 53, int timeoutMs = 1500)
        {
            // The work runs synchronously on subscribe: the UDP exchange completes, fails or times
            // out before Create returns. The Timeout applied after Create caps the whole exchange
            // at 2000 ms with a TimeoutException.
            return Observable.Create<List<IPAddress>>(observer =>
                {
                    using (var udpClient = new UdpClient())
                    {
                        udpClient.Client.ReceiveTimeout = timeoutMs;
                        udpClient.Client.SendTimeout = timeoutMs;

                        try
                        {
                            udpClient.Connect(dnsServer, port);
                            var query = BuildQuery(domain);
                            udpClient.Send(query, query.Length);

                            IPEndPoint remoteEP = new IPEndPoint(IPAddress.Any, 0);
                            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                            byte[] response;
                            do
                            {
                                // Receive throws SocketException once ReceiveTimeout passes with
                                // no datagram. Stray datagrams with another ID are skipped until
                                // the deadline.
                                response = udpClient.Receive(ref remoteEP);
                            } while (!IsReplyTo(query, response) && DateTime.UtcNow < deadline);

                            // When the loop ends on the deadline, the last datagram may still be
                            // unrelated; this is reported as a timed-out socket error.
                            if (!IsReplyTo(query, response))
                                throw new SocketException((int) SocketError.TimedOut);

                            var ips = ParseResponse(response).ToList();
                            observer.OnNext(ips);
                            observer.OnCompleted();
                        }
                        catch (Exception ex)
                        {
                            observer.OnError(ex);
                        }
                    }

                    return Disposable.Empty;
                })
                .Timeout(TimeSpan.FromMilliseconds(2000));
        }


// --- Функция формирования DNS-запроса A ---
        private byte[] BuildQuery(string domain)
        {
            // The server echoes the random two-byte ID, and IsReplyTo checks it.
            var idBytes = new byte[2];
            using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                rng.GetBytes(idBytes);
            var header = new List<byte>
            {
                idBytes[0], idBytes[1], // ID
                0x01, 0x00, // Flags: standard query
                0x00, 0x01, // Questions = 1
                0x00, 0x00, // Answer RRs = 0
                0x00, 0x00, // Authority RRs = 0
                0x00, 0x00, // Additional RRs = 0
            };

            // QNAME
            foreach (var part in domain.Split('.'))
            {
                // Each label is written as its length byte followed by its ASCII bytes. For
                // example, "a.bc" becomes 1 'a' 2 'b' 'c', followed by the zero byte below.
                header.Add((byte) part.Length);
                header.AddRange(System.Text.Encoding.ASCII.GetBytes(part));
            }

            header.Add(0x00); // Конец QNAME
            header.AddRange(new byte[] {0x00, 0x01, 0x00, 0x01}); // QTYPE=A, QCLASS=IN

            return header.ToArray();
        }

        private static bool IsReplyTo(byte[] query, byte[] response)
        {
            // A reply needs the full 12-byte header, the same ID as the query, and the QR bit
            // (0x80 of byte 2) set.
            return response != null && response.Length >= 12
                                     && response[0] == query[0] && response[1] == query[1]
                                     && (response[2] & 0x80) != 0;
        }

// --- Парсинг ответа: A-записи ---
        private IEnumerable<IPAddress> ParseResponse(byte[] response)
        {
            var ips = new List<IPAddress>();

            if (response == null || response.Length < 12)
                return ips;

            // The counts are big-endian 16-bit header fields at bytes 4-5 and 6-7.
            int qdCount = (response[4] << 8) | response[5]; // QDCOUNT
            int anCount = (response[6] << 8) | response[7]; // ANCOUNT

            int offset = 12; // после DNS-заголовка

            // Пропускаем вопросы
            for (int i = 0; i < qdCount; i++)
            {
                offset = SkipName(response, offset);
                // Any out-of-range position stops parsing and returns the addresses found so far.
                if (offset < 0 || offset + 4 > response.Length)
                    return ips;
                offset += 4; // QTYPE + QCLASS
            }

            // Разбор ответов
            for (int i = 0; i < anCount; i++)
            {
                offset = SkipName(response, offset);
                if (offset < 0 || offset + 10 > response.Length)
                    return ips;

                // TYPE is at the start of the 10-byte fixed part and RDLENGTH is in its last two
                // bytes. CLASS and TTL between them are not read.
                ushort type = (ushort) ((response[offset] << 8) | response[offset + 1]);
                ushort rdlength = (ushort) ((response[offset + 8] << 8) | response[offset + 9]);
                offset += 10; // TYPE, CLASS, TTL, RDLENGTH

                if (offset + rdlength > response.Length)
                    return ips;

                // Only A records with four data bytes are kept. Other records, such as a CNAME,
                // are stepped over using rdlength.
                if (type == 0x0001 && rdlength == 4) // A
                {
                    byte[] ipBytes = new byte[rdlength];
                    Array.Copy(response, offset, ipBytes, 0, rdlength);
                    ips.Add(new IPAddress(ipBytes));
                }

                offset += rdlength;
            }

            return ips;
        }

// --- Пропуск имени с учётом компрессии ---
        private int SkipName(byte[] response, int index)
        {
            // Returns the index just past the name, or -1 when it runs outside the buffer. A
            // two-byte compression pointer ends the name, whether at the start or after labels,
            // and its target is not followed.
            if (index < 0 || index >= response.Length)
                return -1;

            // Compression pointer: 0xC0
            if ((response[index] & 0xC0) == 0xC0)
                return index + 2 <= response.Length ? index + 2 : -1;

            // Обычная QNAME запись
            while (response[index] != 0)
            {
                if ((response[index] & 0xC0) == 0xC0) // внутри имени могут быть компрессии
                    return index + 2 <= response.Length ? index + 2 : -1;

                // Jumps over the length byte and the label it announces.
                index += response[index] + 1;
                if (index >= response.Length)
                    return -1;
            }

            // Example: "a.bc" encoded as 1 'a' 2 'b' 'c' 0 spans 7 bytes, so the result is the
            // start index plus 7.
            return index + 1; // +1 для нулевого байта конца
        }
    }

    public class ServerAddressData
    {
        public string Address { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// SelectIps leaves Ping at its default of zero.
        /// </summary>
        public long Ping { get; set; }

        public override string ToString()
        {
            return $"{nameof(Address)}: {Address}, {nameof(Ip)}: {Ip}, {nameof(Port)}: {Port}, {nameof(Ping)}: {Ping}";
        }
    }
}
