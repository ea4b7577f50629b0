/*
 * Runs the built SAConv through `dotnet` in a fresh temporary folder per test and checks its exit
 * code, standard output, standard error and the files it writes. `Run` is the single path into the
 * program. The tests cover usage text, the formats table file, conversions between time-based and
 * frame-based formats, each failure's exit code and message, and the silent switch. A last test
 * calls the `AsTextTable` string extension directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace SAConv.Tests
{
    /// <summary>
    /// Runs the built SAConv as its users do, each test in a working folder of its own.
    /// </summary>
    public class ProgramTests
    {
        /// <summary>
        /// Uses '\n' line ends, so comparisons with written files first swap in
        /// `Environment.NewLine`.
        /// </summary>
        private const string SubRip = "1\n00:00:01,000 --> 00:00:02,400\nHello\nWorld\n\n2\n00:00:03,000 --> 00:00:04,000\nBye\n";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder and
        /// relative file names resolve inside it.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("saconv").FullName;

        private (int Code, string Output, string Error) Run(string args)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                WorkingDirectory = folder,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.ArgumentList.Add(typeof(CommandLine.Options).Assembly.Location);

            // Splitting on spaces means no single argument may contain a space; an empty string
            // gives no arguments at all.
            foreach (var arg in args.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                start.ArgumentList.Add(arg);

            using var process = Process.Start(start);
            // Standard output is drained asynchronously while standard error is read, so neither
            // redirected pipe can fill and block the child.
            var output = process.StandardOutput.ReadToEndAsync();
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output.Result, error);
        }

        private string PathOf(string file) => Path.Combine(folder, file);

        [Fact]
        public void NoArgumentsPrintsUsageAndWritesFormatsTable()
        {
            var (code, output, _) = Run("");

            Assert.Equal(2, code);
            Assert.Contains("Usage: SAConv <Src> <Format> [<Dst>] [options]", output);
            Assert.Contains("-i, --SrcFps", output);
            Assert.Contains("--Silent", output);
            Assert.Contains("Convert SRT to ASS: SAConv.exe AlphaDog.srt 2", output);
            // The program writes the formats table into the working folder, with '|' cells turned
            // into tab-aligned columns.
            var lines = File.ReadAllLines(PathOf("SAConv.Formats.txt"));
            Assert.Contains("Here are the supported formats:", lines);
            Assert.Contains("Index\tName\t\t\t\tExtension\tFrame based", lines);
            Assert.Contains("2\tAdvanced SubStation Alpha\tass\t\t", lines);
        }

        [Fact]
        public void ConvertsBetweenTimeBasedFormats()
        {
            File.WriteAllText(PathOf("AlphaDog.srt"), SubRip);

            var (code, output, _) = Run("AlphaDog.srt 2");

            Assert.Equal(0, code);
            Assert.Contains("Converting AlphaDog.srt (SubRip) to AlphaDog.ass (Advanced SubStation Alpha). Please wait.", output);
            var ass = File.ReadAllText(PathOf("AlphaDog.ass"));
            Assert.Contains("Dialogue: 0,0:00:01.00,0:00:02.40,Default,,0,0,0,,Hello\\NWorld", ass);
            Assert.Contains("Dialogue: 0,0:00:03.00,0:00:04.00,Default,,0,0,0,,Bye", ass);

            // The `&nbsp;` syncs carry no text, so they only set the end times 2400 and 4000 of
            // the subtitles before them.
            File.WriteAllText(PathOf("AlphaDog.smi"), "<SAMI><BODY>\n<SYNC Start=1000><P Class=ENCC>Hello<br>World\n<SYNC Start=2400><P Class=ENCC>&nbsp;\n"
                + "<SYNC Start=3000><P Class=ENCC>Bye\n<SYNC Start=4000><P Class=ENCC>&nbsp;\n</BODY></SAMI>");

            Assert.Equal(0, Run("AlphaDog.smi SubRip BetaCat").Code);
            // The SubRip writer ends with a blank line, so the file is trimmed and one line end
            // added back before comparing.
            Assert.Equal(SubRip.Replace("\n", Environment.NewLine), File.ReadAllText(PathOf("BetaCat.srt")).TrimEnd() + Environment.NewLine);
        }

        [Fact]
        public void ConvertsToAndFromFrameBasedFormat()
        {
            File.WriteAllText(PathOf("AlphaDog.srt"), SubRip);

            var (code, output, _) = Run("AlphaDog.srt MicroDVD -o 25");

            Assert.Equal(0, code);
            Assert.Contains("to AlphaDog.sub (MicroDVD, 25fps)", output);
            // At 25 fps the scale is 25/1000, so 1000 ms becomes frame 25, 2400 ms frame 60, 3000
            // ms frame 75 and 4000 ms frame 100.
            Assert.Equal(new[] { "{25}{60}Hello|World", "{75}{100}Bye" }, File.ReadAllLines(PathOf("AlphaDog.sub")));

            // Reading back multiplies by 1000/25, so frame 60 returns to 2400 ms.
            Assert.Equal(0, Run("AlphaDog.sub SubRip Back.srt -i 25").Code);
            Assert.Contains("00:00:01,000 --> 00:00:02,400", File.ReadAllText(PathOf("Back.srt")));
        }

        [Theory]
        [InlineData("AlphaDog.srt 2 -i 0", 1, "SAConv: invalid value '0' for option '-i'")]
        [InlineData("AlphaDog.srt SubRip", 3, "Error: Destination file must be different from the source.")]
        [InlineData("AlphaDog.srt 2 nowhere/Out", 4, "Error: API operation failed. Check parameters.")]
        [InlineData("AlphaDog.sub SubRip", 3, "Error: AlphaDog.sub: MicroDVD is frame-based and needs an FPS.")]
        [InlineData("AlphaDog.srt Foo", 3, "Error: Unknown subtitle format: Foo")]
        [InlineData("AlphaDog.srt 9", 3, "Error: Unknown subtitle format: 9")]
        public void FailuresEndInTheirExitCodes(string args, int expectedCode, string expectedError)
        {
            File.WriteAllText(PathOf("AlphaDog.srt"), SubRip);
            // A single MicroDVD line is enough for content detection to recognise the .sub file.
            File.WriteAllText(PathOf("AlphaDog.sub"), "{25}{60}Hello\n");

            // Failures are expected as a single line on standard error.
            var (code, _, error) = Run(args);

            Assert.Equal(expectedCode, code);
            Assert.Equal(expectedError, error.TrimEnd());
        }

        [Fact]
        public void FpsForTimeBasedFormatWarnsUnlessSilent()
        {
            File.WriteAllText(PathOf("AlphaDog.srt"), SubRip);

            var (code, output, error) = Run("AlphaDog.srt 2 -i 25");

            Assert.Equal(0, code);
            Assert.Contains("The source subtitles are not rendered at a certain frame rate, but use actual time (ms).", error);
            Assert.Contains("Please wait.", output);

            // The lowercase `--silent` still matches because long option names are compared
            // ignoring case.
            Assert.Equal((0, "", ""), Run("AlphaDog.srt 2 -i 25 --silent"));
        }

        [Fact]
        public void TextTableKeepsEmptyCellInItsColumn()
        {
            // The Name cell of the second row is empty.
            var lines = new[] { "Index|Name|Frame based", "1||yes" }.AsTextTable('|').Split(Environment.NewLine);

            Assert.Equal("1\t\tyes", lines[2]);
        }
    }
}
