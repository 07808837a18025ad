using System;
using System.IO;
using System.Text;

namespace QuameLor.Core
{
    /// <summary>
    /// Consume whatever data comes in and read stuff XML that is data, not just text
    /// </summary>
    /// <remarks>
    /// This is a forward only XML Datastream reader with NO DOM
    /// </remarks>
    public class MyXMLReader
    {
        StreamReader mStream;

        /// <summary>
        /// Determine if we're processing information inside an XML packet or not
        /// </summary>
        bool mIsXMLData;

        /// <summary>
        /// Counts the reads performed
        /// </summary>
        int mTagCounter;

        /// <summary>
        /// Buffer up the tags read
        /// </summary>
        StringBuilder mPacketBuffer;

        /// <summary>
        /// Specify the incoming stream
        /// </summary>
        /// <param name="stream"></param>
        public MyXMLReader(Stream stream)
        {
            mStream = new StreamReader(stream);
            mIsXMLData = false;// Assume we're NOT in a packet
            mTagCounter = 0;
            mPacketBuffer = new StringBuilder();//New packet
        }

        public void Read()
        {
            // Each call reads a single character, or a whole '<'…'>' run when that character is
            // '<'.
            if (mStream == null)
                return;
            int iVal = mStream.Read();
            if (iVal == -1)
            {
                // At end of stream the reader is closed, so a later Read call returns without
                // reading.
                mStream.Close();
                mStream.Dispose();
                mStream = null;
                return;
            }
            if (((char)iVal) == '<')
            {
                mIsXMLData = true;
                //Begin buffering that packet
                mPacketBuffer.Append((char) iVal);
                // Continue buffering the packet
                while ((iVal = mStream.Read()) >= 0)
                {
                    // The tag is added to the buffer without limit; an unterminated '<' consumes
                    // everything up to the end of the stream.
                    mPacketBuffer.Append((char) iVal);
                    // '>' ends the packet
                    if (((char) iVal) == '>')
                    {
                        mIsXMLData = false;
                        break;
                    }

                }
            }
            // After any read that does not hit end of stream, the flag ends as true and the
            // counter goes up, whatever was read.
            mIsXMLData = true;
            mTagCounter++;
        }
    }
}
