using System.Collections.Generic;

namespace QuameLor.Core.ASN1.Model
{
    /// <summary>
    /// One DER element: its identifier octet, its content octets and, for constructed elements,
    /// the elements inside it in encoding order. Elements of kinds without their own class are
    /// kept as plain ASN1Object.
    /// </summary>
    public class ASN1Object
    {
        private int cursor;

        public ASN1Object(int tag, byte[] value)
        {
            Tag = tag;
            Value = value;
        }

        /// <summary>
        /// Identifier octet (class, constructed bit and tag number), e.g. 0x30 for a sequence.
        /// </summary>
        public int Tag { get; }

        /// <summary>
        /// Content octets, without identifier and length.
        /// </summary>
        public byte[] Value { get; }

        public List<ASN1Object> objects { get; } = new List<ASN1Object>();

        public int ObjectCount => objects.Count;

        public ASN1Object GetFirstChild() => objects.Count > 0 ? objects[0] : null;

        public ASN1Object GetObjectAt(int index) => objects[index];

        /// <summary>
        /// Cursor over the inner elements: the first call returns the first one, each later call
        /// the next; null once all have been returned.
        /// </summary>
        public ASN1Object GetNextInnerObject() => cursor < objects.Count ? objects[cursor++] : null;

        /// <summary>
        /// The inner element that follows the given one, or null when it is the last or not inside.
        /// </summary>
        public ASN1Object GetNextSiblingTo(ASN1Object obj)
        {
            int index = objects.IndexOf(obj);
            return index >= 0 && index + 1 < objects.Count ? objects[index + 1] : null;
        }

        /// <summary>
        /// Searches all levels below this element, in encoding order, for the first object
        /// identifier equal to oid. Returns the element that follows that identifier (the value
        /// the identifier names, null when nothing follows it), or, with returnIdentifier, the
        /// identifier itself. Null when no identifier matches.
        /// </summary>
        public ASN1Object FindInnerObjectByOID(string oid, bool returnIdentifier = false)
        {
            var found = new List<ASN1Object>();
            Find(oid, returnIdentifier, found, true);
            return found.Count > 0 ? found[0] : null;
        }

        /// <summary>
        /// Like FindInnerObjectByOID, for every identifier equal to oid (identifiers with nothing
        /// after them are left out); an empty list when none matches.
        /// </summary>
        public List<ASN1Object> FindInnerObjectsByOID(string oid)
        {
            var found = new List<ASN1Object>();
            Find(oid, false, found, false);
            return found;
        }

        private bool Find(string oid, bool returnIdentifier, List<ASN1Object> found, bool firstOnly)
        {
            foreach (ASN1Object inner in objects)
            {
                if (inner is ASN1ObjectIdentifier id && id.OIDStr == oid)
                {
                    ASN1Object hit = returnIdentifier ? inner : GetNextSiblingTo(inner);
                    if (firstOnly) { found.Add(hit); return true; }
                    if (hit != null) found.Add(hit);
                }
                else if (inner.Find(oid, returnIdentifier, found, firstOnly) && firstOnly)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
