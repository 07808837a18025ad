/*
 * Encodes a whole input stream to Base64, or decodes Base64 back to binary, chunk by chunk into a
 * caller's output stream. Each run makes a new transform, sends every full chunk through
 * TransformBlock and sends the short last chunk, which may be empty, through TransformFinalBlock.
 * ReadChunk fills each chunk across as many reads as needed, so only the end of the stream yields
 * a short chunk. Both methods return the bytes written. Disposing the transformer disposes the
 * input stream.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace QuameLor.Core.Encodings
{
    public class Base64StreamTransformer : IDisposable
    {
        public Base64StreamTransformer(Stream inStream)
        {
            mInStream = inStream;
        }

        /// <summary>
        /// Transform a binary input stream to a Base64-encoded output stream.
        /// </summary>
        public int EncodeTo(Stream outStream, bool disposeStream)
        {
            // A new transform per call means no partial state carries over from an earlier run.
            mTransform = new ToBase64Transform();
            byte[] inBuf = new byte[3];
            byte[] outBuf = new byte[4];
            int numRead = 0;
            int encCount = 0;
            int numWritten = 0;
            // Example: 7 input bytes give two full blocks (8 characters), then a 1-byte final
            // block padded to 4 characters, then a 0-byte read whose empty final block writes
            // nothing and ends the loop.
            do
            {
                numRead = ReadChunk(inBuf);
                if (numRead == inBuf.Length)
                {
                    encCount = mTransform.TransformBlock(inBuf, 0, numRead, outBuf, 0);
                    outStream.Write(outBuf, 0, encCount);
                    numWritten += encCount;
                }
                else
                {
                    byte[] final = mTransform.TransformFinalBlock(inBuf, 0, numRead);
                    if (final.Length > 0)
                    {
                        outStream.Write(final, 0, final.Length);
                        numWritten += final.Length;
                    }
                }
            } while (numRead > 0);

            // Unless disposeStream is set, the caller still owns outStream and must close it.
            if (disposeStream) outStream.Dispose();
            return numWritten;
        }

        /// <summary>
        /// Transform a Base64-encoded input stream to a its binary equivalent.
        /// </summary>
        public int DecodeTo(Stream outStream, bool disposeStream)
        {
            mTransform2 = new FromBase64Transform();
            byte[] inBuf = new byte[4];
            byte[] outBuf = new byte[3];
            int numRead = 0;
            int decCount = 0;
            int numWritten = 0;
            do
            {
                numRead = ReadChunk(inBuf);
                // Input is read in 4-character groups; decCount can be below 3 when a group ends
                // in padding.
                if (numRead == inBuf.Length)
                {
                    decCount = mTransform2.TransformBlock(inBuf, 0, numRead, outBuf, 0);
                    outStream.Write(outBuf, 0, decCount);
                    numWritten += decCount;
                }
                else
                {
                    byte[] final = mTransform2.TransformFinalBlock(inBuf, 0, numRead);
                    if (final.Length > 0)
                    {
                        outStream.Write(final, 0, final.Length);
                        numWritten += final.Length;
                    }
                }
            } while (numRead > 0);

            if (disposeStream) outStream.Dispose();
            return numWritten;
        }

        /// <summary>
        /// Reads until the chunk is full or the stream ends, so a short read, such as from a
        /// network stream, is not treated as the final block.
        /// </summary>
        private int ReadChunk(byte[] chunk)
        {
            int numRead = 0;
            int n;
            // Stops on a full chunk or on a 0-byte read, so 0 comes back only when the stream had
            // already ended.
            while (numRead < chunk.Length && (n = mInStream.Read(chunk, numRead, chunk.Length - numRead)) > 0)
                numRead += n;
            return numRead;
        }

        public void Dispose()
        {
            // The input stream given to the constructor is owned here and closed on Dispose.
            mInStream.Dispose();
        }

        private Stream mInStream;
        ToBase64Transform mTransform;
        FromBase64Transform mTransform2;
    }
}
