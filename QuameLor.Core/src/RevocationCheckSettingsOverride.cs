using System.Xml;

namespace QuameLor.Core
{
    /// <summary>
    /// Class reflecting specific profile settings for certificate revocation checks
    /// </summary>
    public class RevocationCheckSettingsOverride
    {

        public RevocationCheckSettingsOverride(bool allow, bool allowFailureWarning)
        {
            Allow = allow;
            AllowFailureWarning = allowFailureWarning;
        }

        public RevocationCheckSettingsOverride(XmlElement el)
        {
            // Missing or unparsable attributes keep the default of true.
            if (bool.TryParse(el.GetAttribute(Constants.CHECK_PROFILE_CERTREVOCATION), out bool allow))
                this.Allow = allow;


            // When Allow is false, AllowFailureWarning keeps its default of true regardless of the
            // XML.
            if (this.Allow)
            {
                // no sense in reading this if the whole section for revocation is not allowed
                if (bool.TryParse(el.GetAttribute(Constants.CHECK_PROFILE_CERTREVOCATION_FAILUREWARNING), out bool failureWarning))
                    this.AllowFailureWarning = failureWarning;
            }
        }

        public bool Allow { get; private set; } = true;

        public bool AllowFailureWarning { get; private set; } = true;
    }
}
