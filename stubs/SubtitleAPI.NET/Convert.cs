// Stand-in for the outside subtitle API (SubtitleAPI.NET, a .NET layer over a native library)
// that SAConv calls and no registry serves: frame rates and conversion.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SubtitleAPI.NET.Subtitles;

namespace SubtitleAPI.NET
{
    /// <summary>
    /// A frame rate in frames per second.
    /// </summary>
    public class FPS
    {
        /// <summary>
        /// Reads the rate from text such as "25" or "23.976".
        /// </summary>
        public FPS(string value)
        {
            Value = double.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Frames per second.
        /// </summary>
        public double Value { get; }

        /// <summary>
        /// True where no rate is given.
        /// </summary>
        public static bool IsNullOrEmpty(FPS fps)
        {
            return fps == null || fps.Value <= 0;
        }

        public override string ToString()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Writes subtitles in another format.
    /// </summary>
    public static class Convert
    {
        /// <summary>
        /// Writes the subtitles of src to the file dst in dstInfo's format, re-timing frames with
        /// the FPS of a frame-based side. A file that cannot be written throws ExternalException.
        /// </summary>
        public static void SaveAs(SubtitlesInfo src, FPS srcFps, string dst, FPS dstFps, SubtitlesInfo dstInfo)
        {
            // Frame-based formats count in frames, the others in milliseconds.
            var scale = (src.FormatInfo.IsFrameBased ? 1000 / srcFps.Value : 1) * (dstInfo.FormatInfo.IsFrameBased ? dstFps.Value / 1000 : 1);
            var subtitles = src.Subtitles.Select(s => new Subtitle((long)Math.Round(s.Start * scale), (long)Math.Round(s.End * scale), s.Text));

            try
            {
                File.WriteAllText(dst, dstInfo.FormatInfo.Write(subtitles));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // The native library reports a failed call this way.
                throw new ExternalException(ex.Message, ex);
            }
        }
    }
}
