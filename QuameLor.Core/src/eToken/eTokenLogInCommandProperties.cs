using QuameLor.Core.Login;

namespace QuameLor.Core.eToken
{
    /// <summary>
    /// Parameters for executino of eToken login command.
    /// </summary>
    public class eTokenLogInCommandProperties
    {
        /// <summary>
        /// The identifier of client that requests eToken login command.
        /// </summary>
        public string ResponseReceiverId { get; private set; }
        /// <summary>
        /// The <see cref="AppLogin"/> credentials object.
        /// </summary>
        public AppLogin Login { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="eTokenLogInCommandProperties"/> class.
        /// </summary>
        /// <param name="login">The login credentials.</param>
        /// <param name="responseReceiverId">The identifier of client that requests eToken login command.</param>
        public eTokenLogInCommandProperties(AppLogin login, string responseReceiverId)
        {
            // A null responseReceiverId or login is stored as given.
            ResponseReceiverId = responseReceiverId;
            Login = login;
        }
    }
}
