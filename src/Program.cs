/*
 * The program entry point. It handles a usage request, parses arguments, runs Options.Adjust,
 * prints progress and converts through SubtitleAPI.NET Convert.SaveAs. Any exception is reported
 * on standard error and mapped to an exit code from ReturnCode.
 */
using System;
using System.IO;
using CommandLine;
using SAConv.CommandLine;
namespace SAConv
{
    using Resources;
    class Program
    {
        private static void ShowProgress(Options options)
        {
            if (options.Silent)
                return;

            // For frame-based formats, Info_FileFps is the inner format string, so the FPS is
            // shown. Otherwise "{0}" keeps only the description and drops the FPS argument.
            var fileDescriptionFps = new Func<string, SubtitleAPI.NET.Subtitles.FormatInfo, SubtitleAPI.NET.FPS, string>(
                (file, formatInfo, fps) =>
                {
                    var _format = formatInfo.IsFrameBased ? Strings.Info_FileFps : "{0}";
                    return string.Format(Strings.Info_FileInfo, Path.GetFileName(file), string.Format(_format, formatInfo.Description, fps));
                });

            System.Console.WriteLine(string.Format(Strings.Info_Converting, fileDescriptionFps(options.Src, options.SrcSubtitlesInfo.FormatInfo, options.SrcFps), fileDescriptionFps(options.Dst, options.DstSubtitlesInfo.FormatInfo, options.DstFps)));
        }

        [STAThread]
        static int Main(string[] args)
        {
            try
            {
                if (CommandLine.CommandLine.IsUsageDisplayed<Options>(args))
                    return (int)CommandLine.CommandLine.ReturnCode.NoArgs;

                Options options = CommandLine.CommandLine.Parse(args);

                // Parse returns null when the arguments are invalid.
                if (options == null)
                    return (int)CommandLine.CommandLine.ReturnCode.InvalidArg;

                options.Adjust();
                ShowProgress(options);

                // The source SubtitlesInfo is disposed when saving ends, including when it throws.
                using (var src = options.SrcSubtitlesInfo)
                    SubtitleAPI.NET.Convert.SaveAs(src, options.SrcFps, options.Dst, options.DstFps, options.DstSubtitlesInfo);
            }
            catch (Exception ex)
            {
                // Exceptions derived from ExternalException, such as SEHException, get a fixed
                // message and the InteropError code. Every other exception shows its own message
                // and returns ConvError.
                bool bSehException = ex is System.Runtime.InteropServices.ExternalException;
                CommandLine.CommandLine.DisplayError(bSehException ? Strings.Error_SEH : ex.Message);
                return (int)(bSehException ? CommandLine.CommandLine.ReturnCode.InteropError : CommandLine.CommandLine.ReturnCode.ConvError);
            }

            return (int)CommandLine.CommandLine.ReturnCode.OK;
        }
    }
}
