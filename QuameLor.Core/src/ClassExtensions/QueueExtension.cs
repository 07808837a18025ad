/*
 * Moves items in bulk between a Queue and a slice of an array, where the slice is given as an
 * offset and a length.
 */
using System;
using System.Collections.Generic;

namespace QuameLor.Core.ClassExtensions
{
    public static class QueueExtension
    {
        public static void Enqueue<T>(this Queue<T> queue, T[] array, int offset, int length)
        {
            if (length <= 0)
            {
                return;
            }

            // The offset and length are not checked against the array, so a slice outside it
            // throws when the array is indexed.
            for (var i = offset; i < offset + length; i++)
            {
                queue.Enqueue(array[i]);
            }
        }

        public static int Dequeue<T>(this Queue<T> queue, T[] buffer, int offset, int length)
        {
            if (length <= 0)
            {
                return 0;
            }

            // Reads at most what the queue holds. For example, asking for 10 items with 4 queued
            // fills buffer[offset] through buffer[offset+3] and returns 4.
            var numberOfBytesRead = Math.Min(length, queue.Count);

            for (var i = 0; i < numberOfBytesRead; i++)
            {
                buffer[offset + i] = queue.Dequeue();
            }

            return numberOfBytesRead;
        }
    }
}
