// Stand-in for the outside subtitle API (SubtitleAPI.NET, a .NET layer over a native library)
// that SAConv calls and no registry serves: the formats, read and written as plain text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace SubtitleAPI.NET.Subtitles
{
    /// <summary>
    /// One subtitle: its start and end in frames for a frame-based format, else in milliseconds,
    /// and its text lines separated by '\n'.
    /// </summary>
    internal record Subtitle(long Start, long End, string Text);

    /// <summary>
    /// A subtitle format and how it is read and written.
    /// </summary>
    public class FormatInfo
    {
        internal FormatInfo(string description, string ext, bool isFrameBased, Func<string, List<Subtitle>> read, Func<IEnumerable<Subtitle>, string> write)
        {
            Description = description;
            Ext = ext;
            IsFrameBased = isFrameBased;
            Read = read;
            Write = write;
        }

        /// <summary>
        /// The format's name.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// The extension of its files, without the dot.
        /// </summary>
        public string Ext { get; }

        /// <summary>
        /// Whether its times are frame numbers, which need an FPS.
        /// </summary>
        public bool IsFrameBased { get; }

        internal Func<string, List<Subtitle>> Read { get; }
        internal Func<IEnumerable<Subtitle>, string> Write { get; }
    }

    /// <summary>
    /// A subtitles file in a format; for a source, the subtitles read from it.
    /// </summary>
    public class SubtitlesInfo : IDisposable
    {
        /// <summary>
        /// The file may be null where it is not known yet.
        /// </summary>
        public SubtitlesInfo(string file, FormatInfo formatInfo)
        {
            FormatInfo = formatInfo;
        }

        /// <summary>
        /// The format, or null where the file's content is not recognised.
        /// </summary>
        public FormatInfo FormatInfo { get; }

        internal List<Subtitle> Subtitles { get; set; } = new List<Subtitle>();

        public void Dispose()
        {
            Subtitles = null;
        }
    }

    /// <summary>
    /// The supported formats.
    /// </summary>
    public static class Formats
    {
        private const string time = @"(\d+):(\d\d):(\d\d)[,.](\d+)";

        private static readonly FormatInfo[] all =
        {
            new FormatInfo("MicroDVD", "sub", true, ReadMicroDvd, WriteMicroDvd),
            new FormatInfo("Advanced SubStation Alpha", "ass", false, ReadAss, WriteAss),
            new FormatInfo("SAMI", "smi", false, ReadSami, WriteSami),
            new FormatInfo("SubRip", "srt", false, ReadSubRip, WriteSubRip)
        };

        /// <summary>
        /// Reads the file and detects its format from its content; the FormatInfo is null where
        /// no format recognises it.
        /// </summary>
        public static SubtitlesInfo GetFileFormat(string file)
        {
            var content = File.ReadAllText(file).Replace("\r\n", "\n");

            foreach (var format in all)
            {
                var subtitles = format.Read(content);

                if (subtitles.Count > 0)
                    return new SubtitlesInfo(file, format) { Subtitles = subtitles };
            }

            return new SubtitlesInfo(file, null);
        }

        /// <summary>
        /// A format by its 1-based index, or by its name with spaces skipped and case ignored;
        /// null where none matches.
        /// </summary>
        public static FormatInfo FindFormat(string format)
        {
            if (int.TryParse(format, out var index))
                return index >= 1 && index <= all.Length ? all[index - 1] : null;

            return all.FirstOrDefault(f => string.Equals(f.Description.Replace(" ", ""), format.Replace(" ", ""), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Throws where the format is unknown, or frame-based with no FPS.
        /// </summary>
        public static void Validate(FormatInfo info, string format, FPS fps)
        {
            if (info == null)
                throw new Exception($"Unknown subtitle format: {format}");

            if (info.IsFrameBased && FPS.IsNullOrEmpty(fps))
                throw new Exception($"{format}: {info.Description} is frame-based and needs an FPS.");
        }

        /// <summary>
        /// The formats table as '|'-separated rows, a header row first.
        /// </summary>
        public static string[] ToStringsTable()
        {
            return all.Select((f, i) => $"{i + 1}|{f.Description}|{f.Ext}|{(f.IsFrameBased ? "yes" : "")}")
                .Prepend("Index|Name|Extension|Frame based")
                .ToArray();
        }

        private static List<Subtitle> ReadMicroDvd(string content)
        {
            return Regex.Matches(content, @"^\{(\d+)\}\{(\d+)\}(.*)$", RegexOptions.Multiline)
                .Select(m => new Subtitle(long.Parse(m.Groups[1].Value), long.Parse(m.Groups[2].Value), Plain(m.Groups[3].Value.Replace('|', '\n'))))
                .ToList();
        }

        private static string WriteMicroDvd(IEnumerable<Subtitle> subtitles)
        {
            return string.Concat(subtitles.Select(s => $"{{{s.Start}}}{{{s.End}}}{s.Text.Replace('\n', '|')}{Environment.NewLine}"));
        }

        private static List<Subtitle> ReadAss(string content)
        {
            return Regex.Matches(content, $@"^Dialogue:[^,]*,{time},{time},(?:[^,]*,){{6}}(.*)$", RegexOptions.Multiline)
                .Select(m => new Subtitle(Milliseconds(m, 1), Milliseconds(m, 5), Plain(m.Groups[9].Value.Replace(@"\N", "\n"))))
                .ToList();
        }

        private static string WriteAss(IEnumerable<Subtitle> subtitles)
        {
            var sb = new StringBuilder()
                .AppendLine("[Script Info]")
                .AppendLine("ScriptType: v4.00+")
                .AppendLine()
                .AppendLine("[V4+ Styles]")
                .AppendLine("Format: Name, Fontname, Fontsize, PrimaryColour, SecondaryColour, OutlineColour, BackColour, Bold, Italic, Underline, StrikeOut, ScaleX, ScaleY, Spacing, Angle, BorderStyle, Outline, Shadow, Alignment, MarginL, MarginR, MarginV, Encoding")
                .AppendLine("Style: Default,Arial,20,&H00FFFFFF,&H000000FF,&H00000000,&H00000000,0,0,0,0,100,100,0,0,1,2,2,2,10,10,10,1")
                .AppendLine()
                .AppendLine("[Events]")
                .AppendLine("Format: Layer, Start, End, Style, Name, MarginL, MarginR, MarginV, Effect, Text");

            foreach (var s in subtitles)
                sb.AppendLine($"Dialogue: 0,{Time(s.Start, "0", $".{s.Start % 1000 / 10:00}")},{Time(s.End, "0", $".{s.End % 1000 / 10:00}")},Default,,0,0,0,,{s.Text.Replace("\n", @"\N")}");

            return sb.ToString();
        }

        private static List<Subtitle> ReadSami(string content)
        {
            var syncs = Regex.Matches(content, @"<SYNC\s+Start\s*=\s*""?(\d+)""?[^>]*>(.*?)(?=<SYNC|</BODY|\z)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var subtitles = new List<Subtitle>();

            for (var i = 0; i < syncs.Count; i++)
            {
                var text = WebUtility.HtmlDecode(Plain(Regex.Replace(syncs[i].Groups[2].Value, @"<br\s*/?>", "\n", RegexOptions.IgnoreCase))).Trim();

                // A sync with no text (such as &nbsp;) only ends the subtitle before it.
                if (text.Length > 0)
                    subtitles.Add(new Subtitle(long.Parse(syncs[i].Groups[1].Value), long.Parse(syncs[Math.Min(i + 1, syncs.Count - 1)].Groups[1].Value), text));
            }

            return subtitles;
        }

        private static string WriteSami(IEnumerable<Subtitle> subtitles)
        {
            var sb = new StringBuilder().AppendLine("<SAMI>").AppendLine("<BODY>");

            foreach (var s in subtitles)
            {
                sb.AppendLine($"<SYNC Start={s.Start}><P Class=ENCC>{WebUtility.HtmlEncode(s.Text).Replace("\n", "<br>")}")
                    .AppendLine($"<SYNC Start={s.End}><P Class=ENCC>&nbsp;");
            }

            return sb.AppendLine("</BODY>").AppendLine("</SAMI>").ToString();
        }

        private static List<Subtitle> ReadSubRip(string content)
        {
            return Regex.Matches(content, $@"{time}\s*-->\s*{time}[^\n]*\n(.*?)(?=\n\s*\n|\s*\z)", RegexOptions.Singleline)
                .Select(m => new Subtitle(Milliseconds(m, 1), Milliseconds(m, 5), Plain(m.Groups[9].Value)))
                .ToList();
        }

        private static string WriteSubRip(IEnumerable<Subtitle> subtitles)
        {
            var sb = new StringBuilder();
            var number = 0;

            foreach (var s in subtitles)
            {
                sb.AppendLine((++number).ToString())
                    .AppendLine($"{Time(s.Start, "00", $",{s.Start % 1000:000}")} --> {Time(s.End, "00", $",{s.End % 1000:000}")}")
                    .AppendLine(s.Text.Replace("\n", Environment.NewLine))
                    .AppendLine();
            }

            return sb.ToString();
        }

        /// <summary>
        /// The time matched by the four groups of the time pattern from the given group on.
        /// </summary>
        private static long Milliseconds(Match m, int group)
        {
            var part = new Func<int, long>(i => long.Parse(m.Groups[group + i].Value));
            // The fraction is centiseconds in some formats, milliseconds in others.
            return ((part(0) * 60 + part(1)) * 60 + part(2)) * 1000 + long.Parse(m.Groups[group + 3].Value.PadRight(3, '0').Substring(0, 3));
        }

        private static string Time(long milliseconds, string hoursFormat, string fraction)
        {
            return $"{(milliseconds / 3600000).ToString(hoursFormat)}:{milliseconds / 60000 % 60:00}:{milliseconds / 1000 % 60:00}{fraction}";
        }

        /// <summary>
        /// Drops styling tags, &lt;...&gt; and {...}, and blank lines: only plain text is carried across.
        /// </summary>
        private static string Plain(string text)
        {
            return string.Join("\n", Regex.Replace(text, @"<[^>]*>|\{[^}]*\}", "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
        }
    }
}
