/*
 * Runs the program's entry point with chosen argument lists, captures what it prints, and checks
 * the exit code and each printed line. Run swaps Console.Out, which the whole process shares, so
 * every test that calls it sits in this one class.
 */
using System;
using System.IO;
using BBSPI;
using Xunit;

namespace BBSPI.Tests
{
    // One class, so that the tests that redirect the console never run at once.
    public class ProgramTests
    {
        /// <summary>
        /// Matches a clock time with milliseconds after a comma, e.g. 12:34:56,789.
        /// </summary>
        const string Time = @"\d{2}:\d{2}:\d{2},\d{3}";

        /// <summary>
        /// Starts the program through its entry point, as dotnet run does, and returns its exit
        /// code and the lines it printed.
        /// </summary>
        static (int exitCode, string[] lines) Run(params string[] args)
        {
            TextWriter original = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The argument array is wrapped in an object array because Invoke passes it as
                // Main's single parameter; the int cast expects Main to return int.
                object exitCode = typeof(SPIEmulatorViaBitBang).Assembly.EntryPoint.Invoke(null, new object[] { args });
                // RemoveEmptyEntries drops the empty piece after the final newline.
                return ((int)exitCode, output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
            }
            finally
            {
                // Restored in finally so a throwing Main cannot leave later tests writing into a
                // dead buffer.
                Console.SetOut(original);
            }
        }

        [Fact]
        public void OneRoundPrintsEveryTransfersReceivedBytes()
        {
            var (exitCode, lines) = Run("-d", "9F,00,A5", "-d", "3C", "-b", "9600");

            Assert.Equal(0, exitCode);
            Assert.Single(lines);
            // Both -d transfers are expected on one line, in order, with each byte followed by a
            // comma.
            Assert.Matches("^0," + Time + ",9F,00,A5,3C,$", lines[0]);
        }

        [Fact]
        public void RepeatsRoundsAndKeepsOneRoundWhenIntervalIsMissing()
        {
            var (exitCode, lines) = Run("-d", "81,7E", "-r", "3,0");

            Assert.Equal(0, exitCode);
            Assert.Equal(3, lines.Length);
            for (int i = 0; i < 3; i++)
            {
                Assert.Matches("^" + i + "," + Time + ",81,7E,$", lines[i]);
            }

            (exitCode, lines) = Run("-d", "81", "-r", "5");

            // With "-r 5" and no interval, the test expects one round, not five.
            Assert.Equal(0, exitCode);
            Assert.Single(lines);
            Assert.Matches("^0," + Time + ",81,$", lines[0]);
        }

        [Fact]
        public void RejectsTooFewArgumentsAndUnknownOptions()
        {
            var (exitCode, lines) = Run();

            Assert.Equal(1, exitCode);
            Assert.Equal(new[] { "ToFewArgs" }, lines);

            (exitCode, lines) = Run("-x", "1");

            Assert.Equal(1, exitCode);
            Assert.Equal(new[] { "NON supported argument" }, lines);
        }
    }
}
