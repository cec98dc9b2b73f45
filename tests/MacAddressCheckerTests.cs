/*
 * Checks MacAddressChecker against the mac.device_id file in a fresh temporary info folder per
 * test. The file is a YAML list of adapters whose Mac is hex as made by KeyUtils.ToKeyString.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using YamlDotNet.Serialization;
using ZalmeNo.Internal;
using ZalmeNo.Utils;

namespace SolreTec.Common.Internal.Client.Tests
{
    public class MacAddressCheckerTests
    {
        private readonly MacAddressChecker _checker = new MacAddressChecker();
        private readonly string _macPath;

        public MacAddressCheckerTests()
        {
            Cfg.PathInfoFolder = Directory.CreateTempSubdirectory().FullName;
            _macPath = Path.Combine(Cfg.PathInfoFolder, "mac.device_id");
        }

        [Fact]
        public void InitSavesAdaptersThatThenPassTheCheck()
        {
            // With no file present, Init writes the current adapters, which must then pass the
            // check and match GetMacAddresses in order.
            _checker.Init();

            var saved = new Deserializer()
                .Deserialize<List<MacAddressChecker.NetworkAdapter>>(File.ReadAllText(_macPath));
            Assert.True(_checker.CheckAdapters());
            Assert.Equal(saved.Select(a => a.Mac), _checker.GetMacAddresses().Select(KeyUtils.ToKeyString));
        }

        [Fact]
        public void ForeignMacFailsTheCheck()
        {
            // A file listing only an address expected not to belong to this machine must fail the
            // check.
            File.WriteAllText(_macPath, "- Mac: 0A0B0C0D0E0F\n");
            _checker.Init();

            Assert.False(_checker.CheckAdapters());
        }

        [Fact]
        public void PrintAllMacAddressesPrintsAllAndFilteredCounts()
        {
            _checker.Init();
            var output = new StringWriter();
            var console = Console.Out;
            // Console output is captured and restored before asserting on the printed counts.
            Console.SetOut(output);

            _checker.PrintAllMacAddresses();

            Console.SetOut(console);
            Assert.Contains("*** ALL adapters count = ", output.ToString());
            Assert.Contains($"*** FILTERED adapters count = {_checker.GetMacAddresses().Count}", output.ToString());
        }
    }
}
