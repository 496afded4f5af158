using System;
using System.Diagnostics;
using System.IO;
using Alpha.UtilidadesCalnonix.GeneralLIb.Util;
using Xunit;

namespace Advanced.Tcp.Tests
{
    public class ProgramTests
    {
        static readonly string Here = AppDomain.CurrentDomain.BaseDirectory;

        // Runs the built exe as a user does: copied alone into an empty folder, its Host set to this machine.
        // Returns the log it wrote beside itself.
        static string Run(string Args)
        {
            var Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // Four levels up from the test output folder to the repository root, so this depends
            // on the build layout.
            var Built = Path.Combine(Here, "../../../../src/bin/Debug/net48/Advanced.Tcp.exe");
            var Exe = Path.Combine(Folder, "Advanced.Tcp.exe");
            File.Copy(Built, Exe);
            // Only the host address is rewritten; every other setting comes from the built config.
            File.WriteAllText(Exe + ".config", File.ReadAllText(Built + ".config").Replace("10.30.200.71", "127.0.0.1"));
            using (var Program = Process.Start(new ProcessStartInfo("mono", $"\"{Exe}\" {Args}") { UseShellExecute = false }))
            {
                Program.WaitForExit();
                // Rejected arguments and refused connections must still exit with 0, since the
                // program logs those cases instead of failing.
                Assert.Equal(0, Program.ExitCode);
            }
            // Every request type is read from this one log name; the Subcuenta test relies on that
            // too.
            return File.ReadAllText(Path.Combine(Folder, "logs", "Advanced.Tcp.Bultos.log"));
        }

        // Runs the exe while the stand-in server listens on 9010 with these data rows.
        static string RunAgainstStandIn(string Args, params string[] Rows)
        {
            var Data = Path.GetTempFileName();
            File.WriteAllLines(Data, Rows);
            var Server = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(Here, "AdvancedServer.exe")}\" \"{Data}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                // Blocks until the server prints its "Listening on" line, so the listener is up
                // before the exe connects.
                Server.StandardOutput.ReadLine();
                return Run(Args);
            }
            finally
            {
                // The server loops forever, so it must be killed; finally does this even when
                // Run's assertions throw.
                Server.Kill();
                Server.WaitForExit();
            }
        }

        // With no server listening, anything sent would log a connection error.
        [Theory]
        [InlineData("1", "Invalid args length.")]
        [InlineData("x y", "Didnt find a valid request type in the args.")]
        [InlineData("0 y", "The parsed request type (0) is not a valid value.")]
        [InlineData("3 y", "The parsed request type (3) is not a valid value.")]
        [InlineData("2 20123456786", "Missing args. Expected 3, got: 2")]
        [InlineData("2 20123456786 20123456780", "Invalid CUIT. Received: 20123456780")]
        public void RejectedArgumentsAreLoggedAndNothingIsSent(string Args, string Expected)
        {
            var Log = Run(Args);
            Assert.Contains(Expected, Log);
            Assert.DoesNotContain("ERROR", Log);
            Assert.DoesNotContain("response", Log);
        }

        [Fact]
        public void BultosLogsTheRowsOfItsCode()
        {
            var Log = RunAgainstStandIn("1 TX1 G100", "BULTOS|G100|B001|Caja", "BULTOS|G200|B002|Pallet", "BULTOS|G100|B003|Sobre");
            // The server answers each G100 row with the sent txId in place of type and key, and
            // the exe joins the lines with ", ".
            Assert.Contains("INFO Bultos response: TX1|B001|Caja, TX1|B003|Sobre" + Environment.NewLine, Log);
        }

        [Fact]
        public void BultosWithoutServerLogsTheErrorAndExitsNormally()
        {
            Assert.Contains("ERROR Connection refused" + Environment.NewLine + "System.Net.Sockets.SocketException", Run("1 TX1 G100"));
        }

        [Fact]
        public void SubcuentaLogsTheMovementsOfTheLastTwoMonthsInPesosAndSubcuenta000()
        {
            // Day(-2, 1) falls just inside the two-month range and Day(-2, -1) just outside it, so
            // only the 100 and 200 rows should match; the USD row, the 001 row and the row under
            // the other key are also left out.
            string Day(int Months, int Days) => DateTime.Today.AddMonths(Months).AddDays(Days).ToString("yyyyMMdd");
            var Log = RunAgainstStandIn("2 27333333339 20123456786",
                $"SUBCUENTA|20123456786|{Day(0, 0)}|PES|000|100",
                $"SUBCUENTA|20123456786|{Day(-2, 1)}|PES|000|200",
                $"SUBCUENTA|20123456786|{Day(-2, -1)}|PES|000|300",
                $"SUBCUENTA|20123456786|{Day(0, 0)}|USD|000|400",
                $"SUBCUENTA|20123456786|{Day(0, 0)}|PES|001|500",
                $"SUBCUENTA|27333333339|{Day(0, 0)}|PES|000|600");
            Assert.Contains($"INFO Subcuenta response: 27333333339|{Day(0, 0)}|PES|000|100, 27333333339|{Day(-2, 1)}|PES|000|200" + Environment.NewLine, Log);
        }

        /// <summary>
        /// For 20123456786 the weighted sum is 148, 148 mod 11 is 5, and 11 - 5 gives 6, the last
        /// digit.
        /// </summary>
        [Theory]
        [InlineData("20123456786", true)]
        [InlineData("20123456700", true)] // 11 gives 0
        [InlineData("20123456780", false)] // wrong check digit
        [InlineData("20123456760", false)] // the check digit would be 10
        [InlineData("2012345678", false)]
        [InlineData("H0123456786", false)] // 'H' weighs as 2 would if taken as a digit
        public void CuitRule(string Cuit, bool Valid)
        {
            Assert.Equal(Valid, StringUtil.IsValidCuit(Cuit));
        }
    }
}
