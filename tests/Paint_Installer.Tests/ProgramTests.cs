/*
 * These xUnit tests run the installer through its own entry point against files in a per-test
 * temporary directory, capturing what it prints. The merge test checks how sections of an install
 * file end up in aircraft.cfg. The other two check that bad input leaves the directory as it was.
 * Dispose removes the directory recursively.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Paint_Installer.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh, empty directory.
        /// </summary>
        readonly string dir = Directory.CreateTempSubdirectory("paint_installer").FullName;

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        // Runs the program through its real entry point and returns what it printed.
        static string Run(params string[] args)
        {
            // The previous writer is restored in finally so that an exception from the program
            // cannot leave later output going into a discarded buffer.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The entry point is static, so the target is null, and the argument array is
                // wrapped so that it arrives as the single string[] parameter.
                Assembly.Load("Paint_Installer").EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        string Write(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void InstallMergesRenumbersAndKeepsOtherSections()
        {
            // The existing file has Skyhawk as section 0 and Red as section 1. The install file
            // adds Blue plus a Red with texture red2. The expected result keeps Red at 1 with
            // red2, appends Blue as 2, and writes lowercase headers with no section 3.
            string cfg = Write("aircraft.cfg",
                "// Cessna 172\n[FLTSIM.0]\ntitle=Cessna Skyhawk\ntexture=\nisUserSelectable=1\n\n[fltsim.1]\ntitle = Cessna Red\ntexture=red\n\n[General]\natc_type=Cessna\n");
            string install = Write("install.txt",
                "Add these to aircraft.cfg\n[fltsim.x]\ntitle=Cessna Blue\ntexture=blue\ndescription=ratio 1=1\n[FLTSIM.x]\ntitle=Cessna Red\ntexture=red2\n");

            Run(cfg, install);

            string result = File.ReadAllText(cfg);
            int first = result.IndexOf("[fltsim.0]\ntitle=Cessna Skyhawk\n");
            int second = result.IndexOf("[fltsim.1]\ntitle=Cessna Red\n");
            int third = result.IndexOf("[fltsim.2]\ntitle=Cessna Blue\n");
            Assert.StartsWith("// Cessna 172\n[fltsim.0]\n", result);
            // IndexOf returns -1 when the text is missing, so this fails on any absent section or
            // wrong order.
            Assert.True(0 < first && first < second && second < third, result);
            Assert.Contains("isUserSelectable=1\n", result.Substring(first, second - first));
            Assert.Contains("texture=red2\n", result.Substring(second, third - second));
            // The value keeps its second '=' intact.
            Assert.Contains("description=ratio 1=1\n", result.Substring(third));
            Assert.DoesNotContain("texture=red\n", result);
            Assert.EndsWith("\n[General]\natc_type=Cessna\n", result);
            Assert.DoesNotContain("[fltsim.3]", result);
            Assert.False(File.Exists(cfg + ".new"));
        }

        [Fact]
        public void WrongArgumentCountPrintsUsage()
        {
            Assert.Contains("Usage: \"paint installer.exe\" <aircraft.cfg> <install.txt>", Run(Path.Combine(dir, "aircraft.cfg")));
            // The usage path must not create aircraft.cfg or any other file.
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void MissingInstallFileLeavesAircraftCfgUntouched()
        {
            string original = "[fltsim.0]\ntitle=Cessna Skyhawk\n";
            string cfg = Write("aircraft.cfg", original);

            Run(cfg, Path.Combine(dir, "install.txt"));

            Assert.Equal(original, File.ReadAllText(cfg));
            Assert.False(File.Exists(cfg + ".new"));
        }
    }
}
