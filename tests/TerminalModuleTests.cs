using System;
using System.IO;
using System.Linq;
using TORDALOR.CardPresent;
using TORDALOR.CardPresent.API;
using TORDALOR.CardPresent.API.Settings;
using TORDALOR.CardPresent.Settings;
using TORDALOR.CardPresent.Terminals;
using Xunit;

namespace TORDALOR.Tests
{
    public class TerminalModuleTests
    {
        static string Here => Path.GetDirectoryName(typeof(TerminalModuleTests).Assembly.Location);

        static ITerminalFactory Factory(string moduleDirectory, string logDirectory)
        {
            var settings = new CardPresentSettings { LogPath = logDirectory, LogLevel = CardPresent.Logging.LogLevel.Debug, LogExpiration = 30, ModuleDirectory = moduleDirectory, ModuleName = "TORDALOR.PAX.S300" };
            DependencyManager.Initialize(settings, new Credentials(), new ApiDictionary());
            return DependencyManager.Resolve<ITerminalFactory>();
        }

        [Fact]
        public void FactoryLoadsTheSignedModuleAndSkipsUnsignedFiles()
        {
            var log = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var terminal = Factory(Path.Combine(Here, "Terminals"), log).GetTerminal("TORDALOR.PAX.S300");

            Assert.Equal("TORDALOR.Terminal.PAX.S300.TerminalService", terminal.GetType().FullName);
            var text = File.ReadAllText(Directory.GetFiles(log).Single());
            Assert.Contains("Assembly POSLink.dll is not signed with a trusted certificate", text);
        }
    }
}
