/*
 * Wraps the command-line parser for the converter. It turns arguments into Options, prints usage
 * when asked for it, and writes errors to standard error. Printing usage also writes a text table
 * of the supported subtitle formats into the working directory.
 */
using System;
using System.IO;
using CommandLine;
using SAConv.Resources;
using static SAConv.Format;

namespace SAConv.CommandLine
{
    public static class CommandLine
    {
        /// <summary>
        /// Program.Main casts these to int as the exit code, so their order fixes the values: OK is
        /// 0 and InteropError is 4.
        /// </summary>
        public enum ReturnCode
        {
            OK,
            InvalidArg,
            NoArgs,
            ConvError,
            InteropError
        }

        public static Options Parse(string[] args)
        {
            return Parser.Parse<Options>(args, Parser.ApplicationName);
        }

        public static bool IsUsageDisplayed<T>(string[] args)
        {
            if (Parser.IsUsageRequested(args))
            {
                System.Console.WriteLine(Parser.GetUsageString<T>());
                CreateSupportedFormatsFile();
                return true;
            }

            return false;
        }

        public static void CreateSupportedFormatsFile()
        {
            // The file name comes from replacing the extension of the application name, so
            // "App.exe" gives "App.Formats.txt".
            string file = Path.Combine(Environment.CurrentDirectory, Path.ChangeExtension(Parser.ApplicationName, "Formats.txt"));

            // Clearing attributes such as read-only lets the StreamWriter below overwrite an
            // existing file.
            if (File.Exists(file))
                File.SetAttributes(file, FileAttributes.Normal);

            using (var sw = new StreamWriter(file, false))
                sw.WriteLine(string.Format(Strings.Info_AvailSubFormats, Environment.NewLine, Environment.NewLine, SubtitleAPI.NET.Subtitles.Formats.ToStringsTable().AsTextTable('|')));
        }

        public static void DisplayError(string message)
        {
            System.Console.Error.WriteLine(string.Format(Strings.Info_Error, message));
        }
    }
}
