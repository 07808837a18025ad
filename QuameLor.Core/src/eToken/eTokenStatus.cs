using System;
using System.Linq;

namespace QuameLor.Core.eToken
{
    /// <summary>
    /// The eToken status.
    /// </summary>
    public class eTokenStatus
    {
        /// <summary>
        /// Snapshot of the token process state. The parameterless constructor leaves TimeStamp at
        /// MinValue, so GetAge for it is very large.
        /// </summary>
        private bool isInstalled = false;
        private bool isRunning = false;
        private bool isConnected = false;

        private string eTokenVersion = string.Empty;
        private DateTime timeStamp = DateTime.MinValue;

        /// <summary>
        /// Indicates whether the eToken middleware is installed.
        /// </summary>
        public bool Installed { get => isInstalled; private set => isInstalled = value; }

        /// <summary>
        /// Indicates whether the eToken is running.
        /// </summary>
        public bool Running { get => isRunning; private set => isRunning = value; }

        /// <summary>
        /// Indicates whether the eToken is connected with the eToken middleware.
        /// </summary>
        public bool Connected { get => isConnected; private set => isConnected = value; }

        /// <summary>
        /// The eToken middleware version. Will be empty string if not known.
        /// </summary>
        public string Version { get => Util.StringOrEmpty(eTokenVersion); }

        /// <summary>
        /// String representation of eToken login data.
        /// </summary>
        public string LoginData { get; private set; }

        /// <summary>
        /// The <see cref="DateTime"/> at the time of status creation assigned to the status.
        /// </summary>
        public DateTime TimeStamp { get => timeStamp; private set => timeStamp = value; }

        public eTokenStatus()
        {
            // These are already false by default; setting them again has no further effect.
            Installed = Running = Connected = false;
        }

        public eTokenStatus(bool installed, bool running, bool connected, string version, string loginData)
        {
            Installed = installed;
            SetRunning(running);
            SetConnected(connected);
            eTokenVersion = version;
            LoginData = loginData;
            // Local time. GetAge also uses local time, so both readings are on the same clock.
            TimeStamp = DateTime.Now;

        }

        /// <summary>
        /// Indicates whether this instance has changes compared to other status that represents a previous state.
        /// NOTE: age of status <see cref="GetAge"/> is not compared.
        /// </summary>
        /// <param name="previous">Other status to compare with.</param>
        /// <returns>
        /// <c>true</c> if states are different; otherwise <c>false</c>.
        /// </returns>
        public bool HasChanges(eTokenStatus previous)
        {
            // A null previous throws. LoginData counts only when this side has a value, so a
            // change to empty or null is not reported.
            return  (Installed != previous.Installed) || 
                    (Running != previous.Running) || 
                    (Connected != previous.Connected) ||
                    ((!string.IsNullOrEmpty(LoginData)) && (!(LoginData.Equals(previous.LoginData))));
        }


        /// <summary>
        /// Returns the current <see cref="TimeSpan"/> from the creation of this status.
        /// </summary>
        /// <returns>The <see cref="TimeSpan"/>.</returns>
        public TimeSpan GetAge()
        {
            DateTime now = DateTime.Now;
            return now.Subtract(TimeStamp);
        }

        public override string ToString()
        {
            // LoginData is left out of the text.
            return string.Format("eToken installed: {0}, eToken running: {1}, eToken connected: {2}, eToken version: {3}", Installed, Running, Connected, eTokenVersion);
        }

        /// <summary>
        /// Public so that a caller can change the connection flag after creation; the other flags
        /// are fixed.
        /// </summary>
        public void SetConnected(bool connected)
        {
            Connected = connected;
        }

        private void SetRunning(bool running)
        {
            Running = running;
        }
    }
}
