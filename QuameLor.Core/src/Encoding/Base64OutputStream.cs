/*
 * Buffers written bytes in a queue and Base64-encodes them in 3-byte groups, writing each
 * 4-character block to the wrapped stream as soon as a full group is present. Write keeps any 1 or
 * 2 leftover bytes queued for the next call. Flush must follow the last Write to encode that
 * remainder with padding. Dispose only disposes the wrapped stream and does not flush.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using QuameLor.Core.ClassExtensions;

namespace QuameLor.Core.Encodings
{
    public class Base64OutputStream : IDisposable
    {
        public Base64OutputStream(Stream outStream)
        {
            mOutStream = outStream;
            mQueue = new Queue<byte>();
            mTransform = new ToBase64Transform();
            mInBuf = new byte[3];
        }

        /// <summary>
        /// Write bytes to Base 64 encoded output stream.
        /// </summary>
        public int Write(byte[] buffer, int offset, int count)
        {
            mQueue.Enqueue(buffer, offset, count);
            // One full 3-byte group always encodes to 4 characters, so 4 bytes hold each block.
            // Example: 7 bytes queued give two groups and 8 characters written, with 1 byte left
            // queued.
            byte[] outBuf = new byte[4];
            int dqCount = 0;
            int encCount = 0;
            int numWritten = 0;
            while (mQueue.Count >= mInBuf.Length)
            {
                dqCount = mQueue.Dequeue(mInBuf, 0, mInBuf.Length);
                if (dqCount == mInBuf.Length)
                {
                    encCount = mTransform.TransformBlock(mInBuf, 0, dqCount, outBuf, 0);
                    mOutStream.Write(outBuf, 0, encCount);
                    numWritten += encCount;
                }
            }
        
            // The count is encoded bytes written, not input bytes consumed.
            return numWritten;
        }

        public void Flush()
        {
            // Write leaves fewer than 3 bytes queued, so one dequeue takes the whole remainder,
            // which TransformFinalBlock pads to 4 characters.
            int dqCount = mQueue.Dequeue(mInBuf, 0, mInBuf.Length);
            if (dqCount > 0)
            {
                byte[] outBuf = mTransform.TransformFinalBlock(mInBuf, 0, dqCount);
                mOutStream.Write(outBuf, 0, outBuf.Length);
            }
        }

        public void Dispose()
        {
            mOutStream?.Dispose();
        }

        Stream mOutStream;
        ToBase64Transform mTransform;
        readonly byte[] mInBuf;
        Queue<byte> mQueue;
    }
}
