/*
 * A host name or IP literal with a TCP port, as passed to SelectIps.
 */
namespace ZalmeNo
{
    public class ServerDataConnection
    {
        public string AddressTcp { get; set; }
        public int PortTcp { get; set; }
    }
}
