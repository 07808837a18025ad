/*
 * Base class for algorithm-specific signature parameters, which share a hash algorithm OID.
 */
namespace QuameLor.Core.ASN1.Classes
{
    public abstract class _SignatureAlgorithmParameters
    {
        protected _SignatureAlgorithmParameters() { }

        public string HashAlgOIDStr { get; protected set; }
    }
}
