/*
 * Holds an organization's name and ID, which are set once at construction and read back through
 * properties that pass each stored value through Util.StringOrEmpty.
 */
namespace QuameLor.Core.FormFlow
{
    public class FFOrganization
    {
        public const char CONTAINER_NAME_DELIMITER = '#';

        private readonly string _orgName;
        private readonly string _orgID;

        /// <summary>
        /// Stores both arguments unchanged, null included, and leaves normalization to the property
        /// getters on each read.
        /// </summary>
        public FFOrganization(string name, string id)
        {
            _orgName = name;
            _orgID = id;
        }

        /// <summary>
        /// Get the Org Name
        /// </summary>
        public string Name
        {
            get
            {
                return Util.StringOrEmpty(_orgName);
            }
        }

        /// <summary>
        /// Get the Org ID
        /// </summary>
        public string ID
        {
            get
            {
                return Util.StringOrEmpty(_orgID);
            }
        }
    }
}
