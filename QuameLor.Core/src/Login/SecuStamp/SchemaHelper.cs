namespace QuameLor.Core.Login.SecuStamp
{
    /// <summary>
    /// Element names of the SecuStamp XML reply.
    /// </summary>
    public static class SchemaHelper
    {
        /// <summary>
        /// Element holding the user's details (ID, names, address, state).
        /// </summary>
        public const string NODE_NAME_USER_INFO = "INFO_USER";
    }
}
