// Stand-in for the host's UNIOSINFOLib (COM interop, not served): the computer names of this machine.
namespace UNIOSINFOLib
{
    public class OsInfo
    {
        /// <summary>The client machine of a remote session; empty when not in one.</summary>
        public string GetRemoteComputerName() => System.Environment.GetEnvironmentVariable("CLIENTNAME") ?? "";
        public string GetComputerName() => System.Environment.MachineName;
    }
}
