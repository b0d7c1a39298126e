// The host's A-melding menu item: `amelding [connection string]` calls Generator.AMelding, as the host does.
// Generator shows WPF message boxes, and Mono has no WPF: under Mono the call stops at once with the
// missing PresentationFramework, which is printed.
using System;
using System.IO;
using pelbenor.edag.lps;

namespace V3Host.Starts
{
    [HostStart("amelding")]
    public static class AMelding
    {
        public static int Run(string[] args)
        {
            try
            {
                var generator = new Generator();
                if (args.Length > 0)
                    generator.AMelding(args[0]);
                else
                    generator.AMelding();
                return 0;
            }
            catch (FileNotFoundException e)
            {
                Console.Error.WriteLine("A-melding: " + e.Message);
                return 1;
            }
        }
    }
}
