using System;
using System.IO;
using Xunit;

// The devices file and the console are process-wide, so no two tests run at once
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GHN_AT_PROG_TEST
{
    /// <summary>
    /// A devices file of the test's own, named by GHN_AT_PROG_DEVICES, holding three devices.
    /// </summary>
    static class Devices
    {
        public const string Sample =
            "AT000001 1234567a 10 20 30 0 1 0\n" +
            "AT000002 1234567b 1 50 100 1 1 1\n" +
            "AT000003 1234567c 25 25 25 0 0 0\n";

        public static string Create()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, Sample);
            Environment.SetEnvironmentVariable("GHN_AT_PROG_DEVICES", path);
            return path;
        }
    }
}
