namespace QuameLor.Core
{
    /// <summary>
    /// A timestamp server: its URL and, when it asks for a login, the user and password.
    /// </summary>
    public class TSAParams
    {
        public string Url { get; set; }

        public string User { get; set; }

        public string Password { get; set; }
    }
}
