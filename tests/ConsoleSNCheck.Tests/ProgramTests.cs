using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace ConsoleSNCheck.Tests
{
    // Runs the built program as a user does: in a folder holding the Fixpack file, with DMI_DIR giving the serial.
    // All tests stay in this one class so that xunit runs them one after another: they share the program's mutex.
    public class ProgramTests
    {
        /// <summary>
        /// Returns the program's exit code. A null serial writes no product_serial file, so the
        /// serial property's Value is null.
        /// </summary>
        static int Run(string serial, string fixpackFile, string fixpackText, params string[] args)
        {
            string sFolder = Directory.CreateTempSubdirectory().FullName;
            string sDmiDir = Directory.CreateDirectory(Path.Combine(sFolder, "dmi")).FullName;
            File.WriteAllText(Path.Combine(sDmiDir, "product_name"), "Test Model\n");
            if (serial != null)
            {
                File.WriteAllText(Path.Combine(sDmiDir, "product_serial"), serial + "\n");
            }
            // The program looks for the Fixpack file in its working directory, which is this
            // folder.
            File.WriteAllText(Path.Combine(sFolder, fixpackFile), fixpackText);

            ProcessStartInfo psi = new ProcessStartInfo("dotnet") { WorkingDirectory = sFolder };
            psi.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "ConsoleSNCheck.dll"));
            foreach (string arg in args)
            {
                psi.ArgumentList.Add(arg);
            }
            // Points the stub at this folder instead of /sys/class/dmi/id.
            psi.Environment["DMI_DIR"] = sDmiDir;
            using Process process = Process.Start(psi);
            process.WaitForExit();
            // The folder is deleted once the program has exited, so each run starts empty.
            Directory.Delete(sFolder, true);
            return process.ExitCode;
        }

        [Theory]
        [InlineData("A100~A200", "A150", 0)]
        [InlineData("A100~A999", "A99", 1)]         // length first: A99 is below A100
        [InlineData("A10~A100", "A99", 0)]
        [InlineData("A100~A200", "A1000", 1)]       // length first: A1000 is above A200
        [InlineData("A200~-", "A1000", 0)]          // open end
        [InlineData("-~A100", "0", 0)]              // open start
        [InlineData("B1~B5;A10~A100", "A99", 0)]    // found in the second range
        [InlineData("A100~A200;", "A250", 1)]       // an empty piece after the last semicolon
        [InlineData("A100~A200\r\n", "A250", 1)]    // the line break is no part of the end
        public void TxtRangesDecideTheSerial(string ranges, string serial, int expected)
        {
            Assert.Equal(expected, Run(serial, "FixpackSN.txt", ranges));
        }

        [Theory]
        [InlineData("A2", 0)]
        [InlineData("B4", 1)]
        public void CsvListsTheSerialsOneALine(string serial, int expected)
        {
            // " A 2 " must match A2, so spaces inside a line are dropped, not only those at its
            // ends.
            Assert.Equal(expected, Run(serial, "FixpackSN.csv", "A1\r\n A 2 \r\nB3\r\n", "csv"));
        }

        [Theory]
        [InlineData("FixpackSN.csv")]
        [InlineData("FixpackSN.txt", "csv")]
        public void MissingFixpackFileGives2(string otherFile, params string[] args)
        {
            // Only the other file is written, so the one the arguments ask for is missing.
            Assert.Equal(2, Run("A150", otherFile, "A150", args));
        }

        [Theory]
        [InlineData("  ")]
        [InlineData(null)]                          // the firmware reports no serial at all
        public void NoSerialGives3(string serial)
        {
            // "-~-" lets any serial through, so 3 can only come from the serial check.
            Assert.Equal(3, Run(serial, "FixpackSN.txt", "-~-"));
        }

        [Fact]
        public void SecondInstanceGives1()
        {
            using Mutex mutex = new Mutex(false, @"Global\ConsoleSNCheck", out bool isCreated);
            // The test holds the mutex, so the 1 comes from the program finding it taken.
            Assert.True(isCreated);
            Assert.Equal(1, Run("A150", "FixpackSN.txt", "A100~A200"));
        }
    }
}
