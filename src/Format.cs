/*
 * Renders rows of separator-delimited cells as a table aligned with tab characters, for the
 * supported-formats file. The first row is the header and fixes the column count. Column widths
 * are counted in 8-character tab stops, and a blank line follows the header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SAConv
{
    static class Format
    {
        /// <summary>
        /// The rows must not be empty, since First throws on an empty sequence.
        /// </summary>
        public static string AsTextTable(this IEnumerable<string> rows, char chSeparator)
        {
            var totalLen = 0;
            var sublists = new List<IEnumerable<string>>(rows.Count())
            {
                rows.First().Split(new[]
                {
                    chSeparator
                }, StringSplitOptions.RemoveEmptyEntries)
            };
            var columnWidths = new int[sublists[0].Count()];

            for (int i = 0; i < columnWidths.Length; i++)
                columnWidths[i] = (sublists[0].ElementAt(i) ?? "").Length;

            for (int i = 1; i < rows.Count(); i++)
            {
                // Unlike the header, data rows keep empty entries, so an empty cell still holds
                // its column position.
                sublists.Add(rows.ElementAt(i).Split(new[]
                {
                    chSeparator
                }));

                var len = sublists[i].Count();

                // Cells beyond the header's column count are ignored.
                for (int j = 0; j < columnWidths.Length && j < len; j++)
                {
                    var strLen = sublists[i].ElementAt(j).Length;

                    if (columnWidths[j] < strLen)
                        columnWidths[j] = strLen;

                    // totalLen only sizes the StringBuilder; header cells are not counted.
                    totalLen += strLen;
                }
            }

            // Turns each character width into a count of tab stops. If the widest cell has 13
            // characters, the width becomes 13/8+1 = 2. A 5-character cell then gets 2 tabs and a
            // 13-character cell gets 1, so both end at column 16.
            for (int i = 0; i < columnWidths.Length; i++)
                columnWidths[i] = columnWidths[i] / 8 + 1;

            var sb = new StringBuilder((int)(totalLen * 1.2));

            for (int i = 0; i < sublists.Count; i++)
            {
                var sublist = sublists[i];

                for (int j = 0; j < columnWidths.Length && j < sublist.Count(); j++)
                {
                    var cellTabs = sublist.ElementAt(j).Length / 8;
                    sb.Append(sublist.ElementAt(j));

                    // The last column gets no padding tabs.
                    if (j != columnWidths.Length - 1)
                        sb.Append('\t', columnWidths[j] - cellTabs);
                }

                sb.Append(Environment.NewLine);

                if (i == 0)
                    sb.Append(Environment.NewLine);
            }

            return sb.ToString();
        }
    }
}
