using System;

namespace QuameLor.Core
{
    /// <summary>
    /// Návratový kód
    /// </summary>
    [Flags]
    public enum RetCodes
    {
        /// <summary>
        /// Operace proběhla v pořádku
        /// </summary>
        OK,

        /// <summary>
        /// Neplatný parametr funkce
        /// </summary>
        InvalidParameter,

        /// <summary>
        /// Není zvolen certifikát
        /// </summary>
        NoCertificateFound,

        /// <summary>
        /// Daný certifikát neobsahuje veřejný klíč
        /// </summary>
        CertificateNotPublic,

        /// <summary>
        /// Chybí popis
        /// </summary>
        NoDescription,

        /// <summary>
        /// Nedůvěryhodná URI
        /// </summary>
        UntrustedURI,

        /// <summary>
        /// Chybný popis
        /// </summary>
        BadDescription,

        /// <summary>
        /// Není podepsaný daný soubor (neplatný jméno, s unsigned atributem za jméno apod.)
        /// </summary>
        TaskNotSigned,

        /// <summary>
        /// Nepodporovaný požadavek
        /// </summary>
        UnsupportedRequest,

        /// <summary>
        /// Certifikát prošel
        /// </summary>
        CertificateExpired,

        /// <summary>
        /// Alias je již použita
        /// </summary>
        AliasExists,

        /// <summary>
        /// Chybné heslo
        /// </summary>
        InvalidPassword,

        /// <summary>
        /// Nelze otevřít certifikát
        /// </summary>
        CertificateOpenError,

        /// <summary>
        /// Nelze uložit certifikát
        /// </summary>
        CertificateSaveError,

        /// <summary>
        /// Nelze otevřít úložiště
        /// </summary>
        StoreOpenError,

        /// <summary>
        /// Nelze uložit úložiště
        /// </summary>
        StoreSaveError,

        /// <summary>
        /// Neexistující alias
        /// </summary>
        NoSuchAlias,

        /// <summary>
        /// Úložiště neexistuje
        /// </summary>
        StoreNotExists,

        /// <summary>
        /// Vyčerpán počet vygenerovaných certifikátů
        /// </summary>
        GenCertsExceeded,

        /// <summary>
        /// Chyba připojení
        /// </summary>
        ConnectionError,

        /// <summary>
        /// Neautorizovaný přístup
        /// </summary>
        Unauthorized,

        /// <summary>
        /// Zakázaný přístup
        /// </summary>
        Forbidden,

        /// <summary>
        /// Nenalezeno
        /// </summary>
        NotFound,

        /// <summary>
        /// Operace selhala
        /// </summary>
        Unsuccessful,

        /// <summary>
        /// Selhání služby
        /// </summary>
        ServerError,

        /// <summary>
        /// Prázdná pásku
        /// </summary>
        EmptyCartridge,

        /// <summary>
        /// Nelze získat veřejný klíč dat. schránky
        /// </summary>
        PublicKeyFetchError,

        /// <summary>
        /// Dokument je zašifrován
        /// </summary>
        DocumentEncrypted,

        /// <summary>
        /// Chyba dešifrování
        /// </summary>
        DecryptionError,

        /// <summary>
        /// Chyba šifrování
        /// </summary>
        EncryptionError,

        /// <summary>
        /// Žádná autentizace
        /// </summary>
        AuthNoAuth,

        /// <summary>
        /// Basic authentication
        /// </summary>
        AuthBasic,

        /// <summary>
        /// Použít certifikát pro SSL autentizaci
        /// </summary>
        AuthCert,

        /// <summary>
        /// Neznámý typ autentizace
        /// </summary>
        AuthUnknown,

        /// <summary>
        /// Chybí parametr
        /// </summary>
        MissingParameter,

        /// <summary>
        /// Žádná akce
        /// </summary>
        NoAction,

        /// <summary>
        /// Akce zrušena
        /// </summary>
        Cancelled,

        /// <summary>
        /// Neplatný formát dat
        /// </summary>
        InvalidFormat,

        /// <summary>
        /// Chyba API při generování podpisu
        /// </summary>
        SigningFailed,

        /// <summary>
        /// Vyjímka
        /// </summary>
        Exception,

        /// <summary>
        /// Chyba testována při kontrole aplikace
        /// </summary>
        InternalError,
    }
}
