/*
 * Holds a single settable broadcast listener ID string, which stays null until assigned; the class
 * only stores it.
 */
namespace QuameLor.Core.Login.Agent
{
    public class HandshakeData
    {
        private string _broadcastListenerID;
        #region Constructors

        public HandshakeData() { }

        #endregion Constructors

        #region Public Properties

        public string BroadcastListenerID { get { return _broadcastListenerID; } set { _broadcastListenerID = value; } }
        #endregion Public Properties
    }
}
