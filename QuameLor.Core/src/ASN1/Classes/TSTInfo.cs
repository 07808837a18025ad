/*
 * Reads the time and the general name from a time-stamp token whose [0] node holds an octet string
 * wrapping a sequence. The octet string's children are parsed on demand when it has none. Each
 * item of the inner sequence is then checked by type, and a later match overwrites an earlier one.
 */
using System;
using QuameLor.Core.ASN1.Model;

namespace QuameLor.Core.ASN1.Classes
{
    public class TSTInfo
    {
        public string Version { get; }

        /// <summary>
        /// DateTime.MinValue means that no generalized time was found.
        /// </summary>
        public DateTime Time { get; } = DateTime.MinValue;

        public DN GeneralName { get; }

        public TSTInfo(ASN1A0Attribute a0)
        {
            if (a0 == null || a0.ObjectCount == 0) { return; }

            if (a0.GetFirstChild() is not ASN1OctetString octetString) { return; }

            // ProcessChildren runs only when the octet string has no children yet.
            if (octetString.ObjectCount == 0) { octetString.ProcessChildren(); }

            if (octetString.GetFirstChild() is not ASN1Sequence a0seq) { return; }

            for (int i = 0; i < a0seq.ObjectCount; i++)
            {
                ASN1Object inner = a0seq.GetObjectAt(i);

                if (inner is ASN1GeneralizedTime generalizedTime)
                {
                    // The time is converted to the machine's local zone and stored without its
                    // offset.
                    Time = generalizedTime.Time.ToLocalTime().DateTime;
                } 
                else if (inner is ASN1A0Attribute)
                {
                    ASN1Object firstinner = inner.GetFirstChild();
                    
                    if (firstinner != null)
                    {
                        // The name is accepted either wrapped in an [4] node or as a bare
                        // sequence; any other first child leaves GeneralName unchanged.
                        if (firstinner is ASN1A4Attribute a4Attribute)
                        {
                            GeneralName = new DN(firstinner.GetFirstChild() as ASN1Sequence);
                        }
                        else if (firstinner is ASN1Sequence fiseq)
                        {
                            GeneralName = new DN(firstinner as ASN1Sequence);
                        }
                    }
                }
            }
        }
    }
}
