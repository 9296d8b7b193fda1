using System;
using System.IO;
using BravoNix.Properties;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: TestFramework("BravoNix.Tests.IsolatedTestFramework", "BravoNix.Tests")]

namespace BravoNix.Tests
{
    /// <summary>
    /// Gives the test run its own temporary folder for the user's data (Mono reads XDG_DATA_HOME
    /// each time), so the settings, saved per user, start from their defaults, and keeps the
    /// file of handed-out MFi-IDs there too. The user's own files are left as they were.
    /// </summary>
    public class IsolatedTestFramework : XunitTestFramework
    {
        public IsolatedTestFramework(IMessageSink MessageSink)
            : base(MessageSink)
        {
            string Temp = Path.Combine(Path.GetTempPath(), "bravonix-tests-" + Path.GetRandomFileName());
            Directory.CreateDirectory(Temp);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Temp);
            Settings.Default.BCMMFIDSavedFile = Path.Combine(Temp, "MFIDSaved.txt");
        }
    }
}
