/*
 * Checks that the terminal factory loads the configured module only from a file carrying a trusted
 * Authenticode signature. Factory initializes the DependencyManager with settings naming the
 * module folder, log folder and module name, then resolves the factory. One test loads from the
 * built Terminals folder. The other uses a temp folder holding a copy of the module with its
 * signature cleared, plus a 64-byte file that is no assembly.
 */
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
            // Initialize runs before Resolve on each call, so the factory is built from these
            // folders rather than from an earlier test's.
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
            // The built Terminals folder also holds an unsigned dependency. The factory logs it
            // and still returns the signed module.
            Assert.Contains("Assembly POSLink.dll is not signed with a trusted certificate", text);
        }
    
        [Fact]
        public void FactoryRefusesAnUnsignedCopyOfTheModule()
        {
            var modules = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            var copy = Path.Combine(modules, "TORDALOR.Terminal.PAX.S300.dll");
            File.Copy(Path.Combine(Here, "Terminals", "TORDALOR.Terminal.PAX.S300.dll"), copy);
            using (var file = new FileStream(copy, FileMode.Open))
            {
                // Clear the PE security directory, which holds the Authenticode signature.
                var reader = new BinaryReader(file);
                // Offset 0x3C holds e_lfanew, the offset of the PE signature. Adding 24 skips the
                // 4-byte signature and the 20-byte COFF header to reach the optional header.
                file.Position = 0x3C;
                file.Position = reader.ReadInt32() + 24;
                // Magic 0x10B means PE32, whose data directories start 96 bytes into the optional
                // header; otherwise PE32+, where they start at 112. The security directory is
                // entry 4 of 8 bytes each, and 2 is subtracted because reading the magic already
                // advanced the position.
                file.Position += reader.ReadUInt16() == 0x10B ? 96 + 4 * 8 - 2 : 112 + 4 * 8 - 2;
                // Zeroing the directory's RVA and size leaves the file unsigned while the
                // assembly's code stays the same.
                file.Write(new byte[8], 0, 8);
            }
            // An unsigned file that is no .Net assembly, such as a native dependency, is skipped unloaded.
            File.WriteAllBytes(Path.Combine(modules, "native.dll"), new byte[64]);

            // Null means the factory refused the module rather than throwing.
            Assert.Null(Factory(modules, modules).GetTerminal("TORDALOR.PAX.S300"));
            var text = File.ReadAllText(Directory.GetFiles(modules, "*.log").Single());
            Assert.Contains("Assembly TORDALOR.Terminal.PAX.S300.dll is not signed with a trusted certificate", text);
        }
    }
}
