using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ASP.Deperson.Logic.Helpers
{
    /// <summary>
    /// String metódusok
    /// </summary>
    public class StringExtensions
    {
        /// <summary>
        /// Beolvas egy sornyi szöveget a megadott szöveges stream objektumból,
        /// hasonlóan a .NET-be beépített StreamReaders.ReadLine-hoz, azonban ez
        /// ezen kívül egyedi sortörés karakterláncot is vissza ad.
        /// </summary>
        /// <param name="sr">StreamReader típusú objektum</param>
        /// <param name="newLine">string típusú paraméter, amely a beolvasott
        /// sornyi szöveg után lévő sortörés karaktert adja vissza</param>
        /// <returns>Sornyi szöveg</returns>
        public static string CustomReadLine(System.IO.StreamReader sr, ref string newLine)
        {
            // Reads character by character so that it can tell which line break ended the line,
            // which StreamReader.ReadLine does not report.
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            while (!sr.EndOfStream)
            {
                char inputChar = (char)sr.Read();
                if (inputChar == '\n' || inputChar == '\r')
                {
                    // A break with no text before it is skipped, so empty lines are never returned
                    // and "\r\n" counts as one break.
                    if (sb.Length > 0)
                    {
                        // newLine is set only while it is still null, so the first line decides
                        // the break style for the caller; a '\r' is taken to mean "\r\n".
                        if (newLine == null)
                        {
                            if (inputChar == '\r')
                                newLine = "\r\n";
                            else
                                newLine = "\n";
                        }
                        return sb.ToString();
                    }
                }
                else
                    sb.Append(inputChar);
            }

            // At the end of the stream, null signals that there are no more lines, and a last line
            // without a break is still returned.
            if (sb.Length == 0)
                return null;
            else
                return sb.ToString();
        }

        /// <summary>
        /// CustomReadLineTest
        /// </summary>
        /// <param name="sr">string típusú objektum</param>
        /// <param name="newLine">string típusú paraméter, amely a beolvasott
        /// sornyi szöveg után lévő sortörés karaktert adja vissza</param>
        /// <returns>Sornyi szöveg</returns>
        public static string CustomReadLineTest(ref string sr, ref string newLine)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int i = 0;
            while (!string.IsNullOrEmpty(sr) && i < sr.Length)
            {
                char inputChar = (char)sr[i];
                if (inputChar == '\n' || inputChar == '\r')
                {
                    if (sb.Length > 0)
                    {
                        if (newLine == null)
                        {
                            if (inputChar == '\r')
                                newLine = "\r\n";
                            else
                                newLine = "\n";
                        }

                        // Everything read up to and including this break, skipped breaks before
                        // the line too, is cut off the front of sr; the '\n' of a "\r\n" is left
                        // there and skipped by the next call.
                        int Length = i + 1;
                        sr = sr.Remove(0, Length);
                        return sb.ToString();
                    }
                }
                else
                    sb.Append(inputChar);

                i++;
            }

            // With no break left, the rest of the input is used up and sr becomes empty, so the
            // next call returns null.
            if (!string.IsNullOrEmpty(sr))
                sr = string.Empty;

            if (sb.Length == 0)
                return null;
            else
                return sb.ToString();
        }
    }
}
