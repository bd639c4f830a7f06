/*
 * Classifies the cross-reference layout of a PDF by scanning raw bytes, without parsing objects.
 * Each public check first finds the last startxref keyword and reads the byte offset after it.
 * HasXrefStream looks within a fixed window at that offset for the markers of an xref stream.
 * HasSegmentedClassicXref instead expects the xref keyword there and walks the subsection headers
 * until trailer. The private helpers supply the shared primitives: keyword matching bounded by
 * delimiters, whitespace skipping, unsigned integer reading, and line skipping.
 */
using System;
using System.Text;

namespace PdfLib
{
    /// <summary>
    /// Classifies a PDF as containing a PDF 1.5 cross-reference stream or a segmented classic
    /// <c>xref</c> table, using only the section referenced by the last <c>startxref</c>.
    /// </summary>
    public static class PdfXrefLayoutAnalyzer
    {
        // Tokens
        private static readonly byte[] TokenXRef = Encoding.ASCII.GetBytes("xref");
        private static readonly byte[] TokenTrailer = Encoding.ASCII.GetBytes("trailer");
        private static readonly byte[] TokenStream = Encoding.ASCII.GetBytes("stream");
        private static readonly byte[] TokenStartXRef = Encoding.ASCII.GetBytes("startxref");
        /// <summary>
        /// /Type and /XRef are searched for separately and independently of each other, not as one
        /// key and value pair.
        /// </summary>
        private static readonly byte[] TokenType = Encoding.ASCII.GetBytes("/Type");
        private static readonly byte[] TokenXRefType = Encoding.ASCII.GetBytes("/XRef");

        // How many bytes after the startxref target to scan for the xref-stream type-check
        private const int XRefStreamDetectionWindow = 8192;
        // Minimal document size required for layout detection
        private const int MinimalPdfSize = 20;

        /// <summary>
        /// True if the last startxref points to an XRef stream rather than a classic xref table.
        /// Checks for /Type, /XRef and stream within the detection window.
        /// </summary>
        public static bool HasXrefStream(byte[] pdf)
        {
            if (!TryGetLastStartXrefOffset(pdf, out int xrefOffset))
            {
                return false;
            }
            int pos = xrefOffset;
            SkipWs(pdf, ref pos);
            // A classic table begins with the xref keyword, so finding it at the offset rules out
            // a stream.
            if (IsAtToken(pdf, pos, TokenXRef))
            {
                return false;
            }
            if (pos >= pdf.Length)
            {
                return false;
            }
            // Example: offset 100 in a 5000-byte file gives 4900 bytes, since that is less than
            // the 8192 window.
            int avail = Math.Min(XRefStreamDetectionWindow, pdf.Length - pos);
            if (avail <= 0)
            {
                return false;
            }
            // All three markers are plain substring searches from the same start, in any order,
            // without delimiter checks.
            int idxType = IndexOfAscii(pdf, pos, avail, TokenType);
            if (idxType < 0)
            {
                return false;
            }
            int idxXRef = IndexOfAscii(pdf, pos, avail, TokenXRefType);
            if (idxXRef < 0)
            {
                return false;
            }
            int idxStream = IndexOfAscii(pdf, pos, avail, TokenStream);
            return idxStream >= 0;
        }

        /// <summary>
        /// Final section is a classic xref table that contains more than one
        /// <c>start count</c> subsection.
        /// </summary>
        public static bool HasSegmentedClassicXref(byte[] pdf)
        {
            if (!TryGetLastStartXrefOffset(pdf, out int xrefOffset))
            {
                return false;
            }
            int pos = xrefOffset;
            SkipWs(pdf, ref pos);
            // The offset must point at the xref keyword, possibly after whitespace, or the table
            // is not classic.
            if (!IsAtToken(pdf, pos, TokenXRef))
            {
                return false;
            }
            pos += TokenXRef.Length;

            int segmentCount = 0;
            while (pos < pdf.Length)
            {
                int lookahead = pos;
                SkipWsAndEol(pdf, ref lookahead);
                // The lookahead copy lets trailer be detected without moving pos.
                if (IsAtToken(pdf, lookahead, TokenTrailer))
                {
                    // End of xref table
                    break;
                }
                SkipWsAndEol(pdf, ref pos);
                // A header that does not start with a number ends the walk, so malformed tables
                // yield false unless a second header was already read.
                if (!TryReadInt(pdf, ref pos, out int start))
                {
                    break;
                }
                SkipWs(pdf, ref pos);
                if (!TryReadInt(pdf, ref pos, out int count))
                {
                    break;
                }
                segmentCount++;
                if (segmentCount > 1)
                {
                    // Example: "xref 0 1 ... 3 2 ..." reads 0 1 as the first header and 3 2 as the
                    // second, so true is returned there.
                    return true;
                }

                SkipToEol(pdf, ref pos);
                // At most count entry lines are skipped, stopping early at trailer or at the end
                // of the data.
                for (int i = 0; i < count && pos < pdf.Length; i++)
                {
                    int lineLookahead = pos;
                    SkipWsAndEol(pdf, ref lineLookahead);
                    if (IsAtToken(pdf, lineLookahead, TokenTrailer))
                    {
                        break;
                    }
                    if (!ReadNonEmptyLine(pdf, ref pos))
                    {
                        break;
                    }
                }
            }
            return false;
        }

        /// <summary>Offset of the last <c>startxref</c> followed by an integer.</summary>
        public static bool TryGetLastStartXrefOffset(byte[] pdf, out int offset)
        {
            offset = -1;
            // Data shorter than MinimalPdfSize bytes is rejected before any search.
            if (pdf == null || pdf.Length < MinimalPdfSize)
            {
                return false;
            }

            // The last occurrence is used because it names the newest cross-reference section.
            int idx = LastIndexOfAscii(pdf, TokenStartXRef);
            if (idx < 0)
            {
                return false;
            }

            int pos = idx + TokenStartXRef.Length;
            SkipWsAndEol(pdf, ref pos);
            if (!TryReadInt(pdf, ref pos, out int value))
            {
                return false;
            }
            // An offset outside the data would point past its end, so it is rejected.
            if (value < 0 || value >= pdf.Length)
            {
                return false;
            }

            offset = value;
            return true;
        }

        private static int LastIndexOfAscii(byte[] hay, byte[] needle)
        {
            // Searches backwards from the last position where the needle still fits; a needle
            // longer than the data returns -1.
            for (int i = hay.Length - needle.Length; i >= 0; i--)
            {
                bool match = true;
                for (int j = 0; j < needle.Length; j++)
                {
                    if (hay[i + j] != needle[j])
                    {
                        match = false;
                        break;
                    }
                }
                if (match)
                {
                    return i;
                }
            }
            return -1;
        }

        private static int IndexOfAscii(byte[] hay, int start, int len, byte[] needle)
        {
            // The end is clamped to the data, so a window running past the end only tests
            // positions where the needle fits completely.
            int end = Math.Min(hay.Length, start + len) - needle.Length;
            for (int i = start; i <= end; i++)
            {
                bool match = true;
                for (int j = 0; j < needle.Length; j++)
                {
                    if (hay[i + j] != needle[j])
                    {
                        match = false;
                        break;
                    }
                }
                if (match)
                {
                    return i;
                }
            }
            return -1;
        }

        private static bool IsAtToken(byte[] pdf, int pos, byte[] token)
        {
            if (pos < 0 || pos + token.Length > pdf.Length)
            {
                return false;
            }
            // The byte before and the byte after must be whitespace or a delimiter. So the xref
            // inside startxref does not count, because a t precedes it.
            if (pos > 0 && !IsDelimiterOrWs(pdf[pos - 1]))
            {
                return false;
            }
            for (int i = 0; i < token.Length; i++)
            {
                if (pdf[pos + i] != token[i])
                {
                    return false;
                }
            }
            int after = pos + token.Length;
            if (after < pdf.Length && !IsDelimiterOrWs(pdf[after]))
            {
                return false;
            }
            return true;
        }

        private static bool IsDelimiterOrWs(byte b)
        {
            return b == (byte)' ' || b == (byte)'\t' || b == (byte)'\r' || b == (byte)'\n'
                || b == (byte)'\f' || b == (byte)'\0' || b == (byte)'/' || b == (byte)'(' || b == (byte)')'
                || b == (byte)'<' || b == (byte)'>' || b == (byte)'[' || b == (byte)']';
        }

        private static void SkipWs(byte[] pdf, ref int pos)
        {
            while (pos < pdf.Length && IsWs(pdf[pos]))
            {
                pos++;
            }
        }

        private static void SkipWsAndEol(byte[] pdf, ref int pos)
        {
            while (pos < pdf.Length && IsWs(pdf[pos]))
            {
                pos++;
            }
        }

        private static bool IsWs(byte b)
        {
            return b == (byte)' ' || b == (byte)'\t' || b == (byte)'\r' || b == (byte)'\n' || b == (byte)'\f' || b == (byte)'\0';
        }

        /// <summary>
        /// Skips leading whitespace, then reads decimal digits without a sign into a long so that
        /// overflow is noticed. Example: "  1234x" gives 1234 and leaves pos on the x. A value
        /// above int.MaxValue or no digits at all returns false.
        /// </summary>
        private static bool TryReadInt(byte[] pdf, ref int pos, out int value)
        {
            value = 0;
            SkipWsAndEol(pdf, ref pos);
            if (pos >= pdf.Length)
            {
                return false;
            }
            long v = 0;
            int start = pos;
            while (pos < pdf.Length)
            {
                byte b = pdf[pos];
                if (b < (byte)'0' || b > (byte)'9')
                {
                    break;
                }
                v = v * 10 + (b - (byte)'0');
                if (v > int.MaxValue)
                {
                    return false;
                }
                pos++;
            }
            if (pos == start)
            {
                return false;
            }
            value = (int)v;
            return true;
        }

        /// <summary>Skips to after an end-of-line; handles CR, LF, CRLF.</summary>
        private static void SkipToEol(byte[] pdf, ref int pos)
        {
            while (pos < pdf.Length)
            {
                // Consumes the line break itself, so pos ends on the first byte of the next line;
                // CRLF counts as one line break.
                byte b = pdf[pos++];
                if (b == (byte)'\n')
                {
                    break;
                }
                if (b == (byte)'\r')
                {
                    if (pos < pdf.Length && pdf[pos] == (byte)'\n')
                    {
                        pos++;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Consumes lines (each up to and including its EOL) until one contains a non-whitespace byte.
        /// Returns false if the end of the data is reached without such a line.
        /// </summary>
        private static bool ReadNonEmptyLine(byte[] pdf, ref int pos)
        {
            // Example: with "\r\n  \n0000 00000 n\n", the first two lines hold only whitespace and
            // are passed over, and true is returned after the third line is consumed.
            while (pos < pdf.Length)
            {
                int start = pos;
                SkipToEol(pdf, ref pos);
                for (int i = start; i < pos; i++)
                {
                    if (!IsWs(pdf[i]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
