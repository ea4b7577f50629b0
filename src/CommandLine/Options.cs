/*
 * Holds the parsed arguments: the source file, the target format, an optional destination, two FPS
 * values and a silent flag. Adjust must run after parsing and before conversion. It detects the
 * source format from the file and looks up the destination format by the Format argument. It fills
 * in or completes the destination path and rejects a destination equal to the source. It sets the
 * two SubtitlesInfo properties that Program reads.
 */
using System;
using System.ComponentModel;
using System.IO;
using CommandLine;
using SAConv.Resources;
using SubtitleAPI.NET;
using SubtitleAPI.NET.Subtitles;

namespace SAConv.CommandLine
{
    [Description("\nSubtitles converter.\n\nExamples:\n\nConvert SRT to ASS: SAConv.exe AlphaDog.srt 2\nConvert SMI to SRT: SAConv.exe AlphaDog.smi SubRip BetaCat")]
    public class Options
    {
        [UnnamedOption("Input sub file in any format")]
        public string Src { get; set; }

        [UnnamedOption("Sub format name (skip spaces) or index (see SAConv.Formats.txt)")]
        public string Format { get; set; }

        [UnnamedOption("Output file (extension might be omitted)", false)]
        public string Dst { get; set; }

        [Option("Source FPS" + fpsDescription, 'i', ValidationExpression = fpsValidationExpression)]
        public FPS SrcFps { get; set; }

        [Option("Destination FPS" + fpsDescription, 'o', ValidationExpression = fpsValidationExpression)]
        public FPS DstFps { get; set; }

        [Option("Silent mode")]
        public bool Silent { get; set; }

        public SubtitlesInfo SrcSubtitlesInfo { get; private set; }
        public SubtitlesInfo DstSubtitlesInfo { get; private set; }

        /// <summary>
        /// Allows one to three digits with no leading zero and an optional fraction of one to three
        /// digits whose first digit is not zero. For example, "23.976" and "25" match, while "0.5"
        /// and "25.05" do not.
        /// </summary>
        const string fpsValidationExpression = @"/^[1-9]\d{0,2}(\.[1-9]\d{0,2})?$/";
        const string fpsDescription = "\nValues:"
            + "\n  " + "NTSC:\t\t"  + "23.976"
            + "\n  " + "PAL:\t\t"   + "25"
            + "\n  " + "number:\t"  + "1-999.999";

        public void Adjust()
        {
            // Shared by source and destination. For the source, the format is detected from the
            // Src file. For the destination, the Format argument selects the format, and Dst is
            // used as it stands at this point.
            var subInfo = new Func<bool, SubtitlesInfo>(
                (isSrc) =>
                {
                    var _format = isSrc ? Src : Format;
                    var _subInfo = isSrc ? Formats.GetFileFormat(_format) : new SubtitlesInfo(Dst, Formats.FindFormat(_format));
                    var _fps = isSrc ? SrcFps : DstFps;

                    Formats.Validate(_subInfo.FormatInfo, _format, _fps);

                    // Warns only when an FPS was given for a format that is not frame-based.
                    if (!Silent && !_subInfo.FormatInfo.IsFrameBased && !FPS.IsNullOrEmpty(_fps))
                        Console.Error.WriteLine(string.Format(Strings.Warning_SubsAreNotFrameBased, isSrc ? Strings.Info_Source : Strings.Info_Destination));

                    return _subInfo;
                });

            SrcSubtitlesInfo = subInfo(true);
            DstSubtitlesInfo = subInfo(false);

            // With no destination, the source name gets the destination format's extension, so
            // "AlphaDog.smi" converted to SubRip is written next to the source under the same base
            // name.
            if (string.IsNullOrEmpty(Dst))
                Dst = Path.ChangeExtension(Src, DstSubtitlesInfo.FormatInfo.Ext);

            // Covers a destination given without an extension, such as "BetaCat" in the examples.
            if (string.IsNullOrEmpty(Path.GetExtension(Dst)))
                Dst = Path.ChangeExtension(Dst, DstSubtitlesInfo.FormatInfo.Ext);

            // The comparison ignores case, so "A.SRT" and "a.srt" count as the same file.
            if (string.Compare(Src, Dst, StringComparison.InvariantCultureIgnoreCase) == 0)
                throw new Exception(Strings.ErrorApp_SrcEqDst);
        }
    }
}
