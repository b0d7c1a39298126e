using System;
using System.IO;

namespace Tests
{
    /// <summary>Connects the host stand-in to a fresh database folder, as the host example does.</summary>
    public static class TestHost
    {
        public static V3Host.US Connect(int client = 1, int year = 2024)
        {
            string folder = Path.Combine(Path.GetTempPath(), "v3test_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return V3Host.Program.Connect(client.ToString(), year.ToString(), folder, "tester");
        }
    }
}
