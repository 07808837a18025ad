namespace QuameLor.Core.ISDS.AdvancedAuthentication.MEP
{
    /// <summary>
    /// Numeric status codes of a mobile-key authorization request. IsFinal treats not-found,
    /// cancelled, accepted, denied-or-timed-out and push-sending-failure as final; every other
    /// code means polling goes on.
    /// </summary>
    public static class MEPState
    {
        /*
        32 (Žádost nenalezena) – neexistující requestId
        0 (Zrušeno) – uživatel na podnikovém klientu zrušil odesílání požadavku => 8372 (Autorizace zrušena uživatelem)
        1 (Čeká se na odeslání push) – WS si připravuje odeslání notifikace
        2 (Žádost schválena) – uživatel potvrdil požadavek autorizace v mobilní aplikaci
        3 (Žádost odmítnuta)   – uživatel odmítl požadavek autorizace => 8369 (Autorizace odmítnuta),
                               - nebo vypršel platnost odesílaného požadavku => 8791 (Vypršela platnost žádosti o autorizaci),
                               - nebo došlo k neočekávanému stavu, jako je doručení nesprávného kódu autorizace
    */
        public const int RequestIdNotFound = -1;
        /// <summary>
        /// The Czech notes above give the service's numbering, where an unknown requestId is 32,
        /// but RequestIdNotFound is -1, so a raw 32 does not match it.
        /// </summary>
        public const int Cancelled = 0;
        public const int WaitingForPushSending = 1;
        public const int RequestAccepted = 2;
        public const int RequestDeniedOrTimedOut = 3;

        /*
    11 (Odeslána push) – WS má připravenou a odeslanou notifikaci na zařízení uživatele
    12 (Uživatel upozorněn) – systém vyčkává na potvrzení požadavku v mobilní aplikaci
    13 (Mobilní klíč spuštěn) – uživatel v mobilní aplikaci dokončuje žádost
    */
        public const int PushSentToDevice = 11;
        /// <summary>
        /// 11 to 13 are intermediate progress codes; none of them ends the polling loop.
        /// </summary>
        public const int UserNotified = 12;
        public const int MobileKeyStarted = 13;

        /*
         * 19 (Selhalo odeslání push) – mobilní aplikaci se nepodařilo odeslat data WS MEP => 8792 (Chyba v průběhu přihlášení), 
                                                                                   8792 (Chyba v průběhu přihlášení)
         */
        public const int PushSendingFailure = 19;

        /*
         * Final status means final MEP processing, there is nothing more to do.
         */
        public static bool IsFinal(int state)
        {
            // Cancelled (0) and PushSendingFailure (19) are in this list, so a caller that
            // stops only on IsFinal stops polling on them.
            return ((RequestIdNotFound == state) || (Cancelled == state) || (RequestAccepted == state) || (RequestDeniedOrTimedOut == state) || (PushSendingFailure == state));
        }

    }
}
