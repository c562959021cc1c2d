/*
 * Accumulators that are fed successive TCP read buffers until a read rule is met. Add returns true
 * when the read is complete; any bytes past the end are kept in Excess for the next reader.
 * Collected segments and their total length go out through InvokeCallback, while InvokeEndOfStream
 * passes null and 0. The subclasses collect header lines up to a blank line, exactly N bytes, at
 * most N bytes from one buffer, or bytes up to a separator.
 */
using System;
using System.Collections.Generic;

namespace CyreTro.Tcp
{
    internal abstract class Receiver
    {
        protected Receiver(Action<IEnumerable<byte[]>, int> aCallback)
        {
            iCallback = aCallback;
            iSegments = new List<byte[]>();
            iTotal = 0;
        }

        /// <summary>
        /// Returns true once this receiver needs no more data. The caller must then take Excess and
        /// invoke the callback.
        /// </summary>
        public abstract bool Add(byte[] aBuffer);

        /// <summary>
        /// The array is stored as given, without a copy, so the caller must not reuse it.
        /// </summary>
        protected void AddSegment(byte[] aSegment)
        {
            iSegments.Add(aSegment);
            iTotal += aSegment.Length;
        }

        protected void AddSegment(byte[] aBuffer, int aOffset, int aCount)
        {
            var segment = new byte[aCount];
            Array.Copy(aBuffer, aOffset, segment, 0, aCount);
            iSegments.Add(segment);
            iTotal += aCount;
        }

        /// <summary>
        /// Only the last call's bytes are kept; each subclass calls this at most once, when Add
        /// completes.
        /// </summary>
        protected void SetExcess(byte[] aBuffer, int aOffset, int aCount)
        {
            iExcess = new byte[aCount];
            Array.Copy(aBuffer, aOffset, iExcess, 0, aCount);
        }

        public void InvokeCallback()
        {
            iCallback(iSegments, iTotal);
        }

        /// <summary>
        /// Null segments with a zero count mark end of stream rather than an empty read.
        /// </summary>
        public void InvokeEndOfStream()
        {
            iCallback(null, 0);
        }

        public byte[] Excess
        {
            get
            {
                return iExcess;
            }
        }

        private readonly Action<IEnumerable<byte[]>, int> iCallback;
        private readonly List<byte[]> iSegments;
        private int iTotal;
        private byte[] iExcess;
    }

    /// <summary>
    /// Each segment it produces is one header line without its CR and LF; the blank line that ends
    /// the headers is not stored.
    /// </summary>
    internal class ReceiverHeaders : Receiver
    {
        private const byte kCarriageReturn = 0x0d;
        private const byte kLineFeed = 0x0a;

        public ReceiverHeaders(Action<IEnumerable<byte[]>, int> aCallback)
            : base(aCallback)
        {
            iHeader = new List<byte[]>();
            iBytes = 0;
        }

        /// <summary>
        /// Example: for "Host: a\r\n\r\nBODY", the first LF at index 8 gives the line "Host: a",
        /// and the offset moves to 9. The next LF at 10 encloses only a CR, so CreateLine returns
        /// null, "BODY" becomes Excess, and Add returns true.
        /// </summary>
        public override bool Add(byte[] aBuffer)
        {
            int offset = 0;
            int length = aBuffer.Length;

            while (true)
            {
                int index = Index(aBuffer, length, offset, kLineFeed);

                if (index < length)
                {
                    // found a linefeed in the buffer; use it to form a line

                    var line = CreateLine(aBuffer, offset, index);

                    // allow line to be used as a blank line separator.
                    // increment index to skip past end of line
                    index++;

                    // A null line is the blank separator, so the read is complete.
                    if (line == null)
                    {
                        int remainder = length - index;
                        if (remainder > 0)
                        {
                            SetExcess(aBuffer, index, remainder);
                        }

                        return true;
                    }

                    AddSegment(line);
                    offset = index;
                }
                else
                {
                    // reached the end of the buffer without finding a eol.
                    // create a segment containing remainder of buffer and
                    // add that to the header.

                    if (offset == 0)
                    {
                        // avoid a completely unnecessary copy
                        iHeader.Add(aBuffer);
                        iBytes += length;
                    }
                    else
                    {
                        // The unfinished tail is saved in iHeader and prefixed to the line
                        // completed by a later buffer.
                        int remainder = length - offset;
                        var segment = new byte[remainder];
                        Array.Copy(aBuffer, offset, segment, 0, remainder);
                        iHeader.Add(segment);
                        iBytes += remainder;
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Joins any saved partial-line pieces with aBuffer[aOffset..aIndex), drops a trailing CR,
        /// and returns null when the result would be empty. The saved pieces are cleared so the
        /// next line starts fresh.
        /// </summary>
        private byte[] CreateLine(byte[] aBuffer, int aOffset, int aIndex)
        {
            int length = aIndex - aOffset;

            // This branch only sees a CR that sits in the same buffer, directly before the LF.
            bool cr = length > 0 && aBuffer[aIndex - 1] == kCarriageReturn;

            if (cr)
            {
                length--;
                // If we only have CR+LF (no data before it), return null to indicate end of headers
                int totalLength = iBytes + length;
                if (totalLength == 0)
                {
                    return null;
                }
                var line = new byte[totalLength];

                int offset = 0;
                // add contents of any partial lines
                if (iBytes > 0)
                {
                    foreach (var segment in iHeader)
                    {
                        Array.Copy(segment, 0, line, offset, segment.Length);
                        offset += segment.Length;
                    }

                    iHeader.Clear();
                    iBytes = 0;
                }

                // add contents of buffer
                if (length > 0)
                {
                    Array.Copy(aBuffer, aOffset, line, offset, length);
                }

                return line;
            }
            else
            {
                // Here the CR, if any, ended an earlier buffer. For example, if one buffer ends
                // "ab\r" and the next starts with "\n", the length is 0 and the saved pieces give
                // "ab\r"; the check below then trims the line to "ab".
                int totalLength = iBytes + length;
                // If we only have LF (no data before it), return null to indicate end of headers
                if (totalLength == 0)
                {
                    return null;
                }
                var line = new byte[totalLength];

                int offset = 0;

                // add contents of any partial lines
                if (iBytes > 0)
                {
                    foreach (var segment in iHeader)
                    {
                        Array.Copy(segment, 0, line, offset, segment.Length);
                        offset += segment.Length;
                    }

                    iHeader.Clear();
                    iBytes = 0;
                }

                // add contents of buffer
                if (length > 0)
                {
                    Array.Copy(aBuffer, aOffset, line, offset, length);
                }

                if (line[totalLength -1] == kCarriageReturn)
                {
                    // A saved lone CR followed by an LF in the next buffer is the blank separator
                    // split across reads.
                    if (totalLength == 1)
                    {
                        // a lone CR before the LF => end of headers.
                        return null;
                    }
                    // Last byte is a CR before the LF, so strip it.
                    var shortenedLine = new byte[totalLength -1];
                    Array.Copy(line, 0, shortenedLine, 0, totalLength - 1);
                    return shortenedLine;
                }


                return line;
            }
        }


        /// <summary>
        /// Returns aLength when the byte is not found, which Add treats as no line end in this
        /// buffer.
        /// </summary>
        private int Index(byte[] aBuffer, int aLength, int aOffset, byte aByte)
        {
            int x = aOffset;

            for (; x < aLength; x++)
            {
                if (aBuffer[x] == aByte)
                {
                    break;
                }
            }

            return x;
        }

        #region Private

        private List<byte[]> iHeader;
        private int iBytes;

        #endregion
    }

    /// <summary>
    /// Completes when exactly aBytes bytes have been taken. For example, with 10 remaining and a
    /// 15-byte buffer, 10 bytes become a segment, 5 become Excess, and Add returns true.
    /// </summary>
    internal class ReceiverExact : Receiver
    {
        public ReceiverExact(Action<IEnumerable<byte[]>, int> aCallback, int aBytes)
            : base(aCallback)
        {
            iRemaining = aBytes;
        }

        public override bool Add(byte[] aBuffer)
        {
            if (aBuffer.Length > iRemaining)
            {
                AddSegment(aBuffer, 0, iRemaining);
                SetExcess(aBuffer, iRemaining, aBuffer.Length - iRemaining);
                return true;
            }
            else
            {
                // A buffer no longer than the remainder is stored whole, and the read completes
                // only when it fills the remainder exactly.
                AddSegment(aBuffer);
                iRemaining -= aBuffer.Length;
                return iRemaining == 0;
            }
        }

        private int iRemaining;
    }

    /// <summary>
    /// Completes after the first buffer, keeping at most aBytes of it. For example, with a limit of
    /// 100, a 40-byte buffer is stored whole; with a 150-byte buffer, 100 bytes are stored and 50
    /// go to Excess.
    /// </summary>
    internal class ReceiverAtMost : Receiver
    {
        public ReceiverAtMost(Action<IEnumerable<byte[]>, int> aCallback, int aBytes)
            : base(aCallback)
        {
            iBytes = aBytes;
        }

        public override bool Add(byte[] aBuffer)
        {
            if (aBuffer.Length > iBytes)
            {
                AddSegment(aBuffer, 0, iBytes);
                SetExcess(aBuffer, iBytes, aBuffer.Length - iBytes);
            }
            else
            {
                AddSegment(aBuffer);
                iBytes -= aBuffer.Length;
            }

            return true;
        }

        private int iBytes;
    }

    /// <summary>
    /// Collects bytes up to the first separator byte; the separator itself is dropped. For example,
    /// with ';' and the buffer "ab;cd", "ab" becomes a segment and "cd" becomes Excess.
    /// </summary>
    internal class ReceiverUntil : Receiver
    {
        public ReceiverUntil(Action<IEnumerable<byte[]>, int> aCallback, byte aSeparator)
            : base(aCallback)
        {
            iSeparator = aSeparator;
        }

        public override bool Add(byte[] aBuffer)
        {
            int index = Index(aBuffer, iSeparator);

            if (index < aBuffer.Length)
            {
                // found a terminator; stop reading and store any excess

                if (index > 0)
                {
                    AddSegment(aBuffer, 0, index);
                }

                index++; // increment to skip over terminator

                int remainder = aBuffer.Length - index;

                if (remainder > 0)
                {
                    SetExcess(aBuffer, index, remainder);
                }

                return true;
            }
            else
            {
                AddSegment(aBuffer);
                return false;
            }
        }

        /// <summary>
        /// Returns the buffer length when the separator is absent, which makes Add store the whole
        /// buffer and keep reading.
        /// </summary>
        private int Index(byte[] aBuffer, byte aByte)
        {
            int index = 0;

            foreach (var b in aBuffer)
            {
                if (b == aByte) { break; }
                index++;
            }

            return index;
        }

        private readonly byte iSeparator;
    }
}
