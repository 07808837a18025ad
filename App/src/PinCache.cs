/*
 * Reads and writes the PIN cache container (tag 0x10) in two layouts chosen by LegacyFormat: a
 * flat legacy byte stream, or version 2 nested records dispatched through ReadRecord. FromBytes
 * runs the private constructor, which fills the mode, version, settings, LifeTime and
 * CachedSessions. Every expiry check uses CacheConfigObject.LifeTime when that record exists, else
 * LifeTime. Serialize removes expired sessions from this instance before writing.
 * DisableReadableSCardSessions merges the live entries of another parsed cache whose container is
 * not yet present.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuameLor.Core;
using QuameLor.Core.Logging;

namespace App
{
    internal class PinCache : CacheRecord
    {
        /// <summary>
        /// config.LifeTime is multiplied by 60000, so 5 gives 300000 ms, the same as the parse
        /// default; the value goes into both the settings record and LifeTime.
        /// </summary>
        internal PinCache(QuameLor.Core.CustomUrlScheme.WebAPI.ePinCacheMode mode, PinCacheConfig config, bool legacyFormat)
        {
            LegacyFormat = legacyFormat;
            ModeObject = new CacheModeRecord(mode);
            VersionObject = new VersionRecord(2);
            CacheConfigObject = new CacheSettings()
            {
                IsActive = true,
                LifeTime = (ulong)(config.LifeTime * 60 * 1000),
                CheckCertType = false
            };
            CachedSessions = new List<PinCacheEntry>();
            LifeTime = (ulong)(config.LifeTime * 60 * 1000);
        }
        /// <summary>
        /// Originalni konstruktor. Zpracuje data nactena z Credential Manageru.
        /// </summary>
        private PinCache(ref byte[] data, int offset, bool legacyFormat)
        {
            // Default cache time. 5 minut, pokud neni dalsi nastaveni = neprislusna verze.
            LifeTime = 300000;
            // These defaults stay when the data has no mode or lifetime record; VersionObject and
            // CacheConfigObject then stay null.
            ModeObject = new CacheModeRecord(QuameLor.Core.CustomUrlScheme.WebAPI.ePinCacheMode.Password);

            LegacyFormat = legacyFormat;
            if (legacyFormat)
            {
                Logger.Log("Creating CspBackupData for legacy format", Logger.Verbosity.ALL);
            }

            // Exceptions while parsing are only logged, not rethrown, so the instance keeps the
            // defaults plus whatever records were read before the failure.
            try
            {
                int available = Math.Max(0, data.Length - offset);
                
                // Nejdriv precist tag a velikost samotneho objektu.
                int headerLength, valueLength;
                int position = offset;
                // The loops below treat le as the full object length with the header included, and
                // headerLength as the bytes before the value.
                bool success = CacheRecord.TryReadHeader(ref data, position, out headerLength, out valueLength, out int le);
                // Nace delku cele ocekavam "parent" casti - pro Cred Man = CspBackup
                ObjectLength = le;
                int jaz = offset + headerLength;
                // akt is the end of the object, cut at the end of the array. Example: offset 0,
                // header 2 and le 20 in a 15-byte array give jaz 2 and akt 15.
                int akt = offset + Math.Min(available, le);
                if (LegacyFormat)
                {
                    // zpracovat podle stareho formatu. Sahat rovnou na bajty
                    while (jaz < akt)
                    {
                        // Bytes are scanned one at a time; a byte that matches no case is passed
                        // over by the jaz++ at the bottom.
                        switch (data[jaz])
                        {
                            case CacheModeRecord.ObjectTag: // typ | PC tag
                            {
                                // A legacy mode is the tag followed directly by its value byte,
                                // with no length byte, as BuildLegacyTlv writes it; an undefined
                                // value keeps the previous mode.
                                if (Enum.IsDefined(typeof(QuameLor.Core.CustomUrlScheme.WebAPI.ePinCacheMode), (int)data[jaz + 1]))
                                {
                                    ModeObject = new CacheModeRecord((QuameLor.Core.CustomUrlScheme.WebAPI.ePinCacheMode)data[jaz + 1]);
                                }
                                jaz++;
                                break;
                            }
                            case PinCacheEntry.ObjectTag: // sub-CSP
                            {
                                PinCacheEntry cspRecord = PinCacheEntry.FromBytes(ref data, jaz, true);
                                Logger.DebugLog("CspBackupData constructor: Processing CspEntry for label = " + Util.StringValueOrNullStr(cspRecord.Container) + " in legacy format.");
                                AddToCachedSessions(cspRecord);
                                // The minus one is there because the jaz++ at the bottom completes
                                // the move over the whole entry.
                                jaz += cspRecord.ObjectLength - 1; // -1 protoze dole se +1
                                break;
                            }
                            case LifeTimeTag: // PC timestamp
                            {
                                // The layout is tag, one length byte, then the value; the length
                                // is capped to the bytes left before akt and floored at zero.
                                // Example: 0x11 0x08 plus eight bytes gives length 8, and jaz
                                // advances 1 + 8 here plus 1 below, 10 in all.
                                int lifeTimeLength = Math.Max(0, Math.Min((int)data[jaz + 1], akt - jaz - 2));
                                LifeTime = (Util.BytesToULong(ref data, jaz + 2, lifeTimeLength));
                                jaz += 1 + lifeTimeLength;
                                break;
                            }
                        }
                        jaz++;
                    }
                }
                else
                {
                    // zpracovat podle noveho prchziho
                    while (jaz < akt)
                    {
                        // Records may come in any order, and a later one of the same type replaces
                        // an earlier one. Unknown tags come back as UnknownRecord, which carries
                        // only a length and is stepped over below.
                        CacheRecord acf = ReadRecord(ref data, jaz);
                        if (acf is CacheModeRecord)
                        {
                            ModeObject = (CacheModeRecord)acf;
                        }
                        else if (acf is VersionRecord)
                        {
                            VersionObject = (VersionRecord)acf;
                        }
                        else if (acf is CacheSettings)
                        {
                            CacheConfigObject = (CacheSettings)acf;
                            // A settings record replaces the 300000 default lifetime.
                            LifeTime = CacheConfigObject.LifeTime;
                        }
                        else if (acf is PinCacheEntry)
                        {
                            PinCacheEntry cspRecord = acf as PinCacheEntry;
                            AddToCachedSessions(cspRecord);
                        }
                        jaz += acf.ObjectLength;
                    }
                }
            }
            catch (Exception EEE)
            {
                Logger.Log("CspBackupData: Exception " + EEE, Logger.Verbosity.ALL);
            }
        }

        /// <summary>
        /// Parsovani formatu ze starsi verze CSP
        /// </summary>
        [Obsolete("Uchovavam pro zpracovani legacy formatu ze starsi verze CSP. Ve verzi 2 se prenasi v PinCacheSettings.")]
        public const byte LifeTimeTag = 0x11;

        /// <summary>
        /// Je podklad ve starem formatu?
        /// </summary>
        public bool LegacyFormat { get; private set; }

        /// <summary>
        /// Verzovana nadrazena triede. Mela by obsahovat subtagy 0x12 ModeObject, 0x13 VersionObject, 0x30 ConfigObject a pole objektu 0x20.
        /// </summary>
        public const byte ObjectTag = 0x10;

        private ulong lifeTime = 300000; // Default value pro legacy format.
        [Obsolete("Uchovavam pro zpracovani legacy formatu ze starsi verze CSP. Ve verzi 2 se prenasi v PinCacheSettings.")]
        public ulong LifeTime
        {
            get { return lifeTime; }
            private set { lifeTime = value; }
        }

        private CacheModeRecord modeObject = new CacheModeRecord(QuameLor.Core.CustomUrlScheme.WebAPI.ePinCacheMode.Password);
        public CacheModeRecord ModeObject
        {
            get { return modeObject; }
            private set { modeObject = value; }
        }

        /// <summary>
        /// This is null unless it was parsed from a 0x13 record or set by the public constructor;
        /// when null, BuildTlv writes no version and Description shows 1.
        /// </summary>
        private VersionRecord versionObject;
        public VersionRecord VersionObject
        {
            get { return versionObject; }
            private set { versionObject = value; }
        }

        /// <summary>
        /// Zaznamy jednotlivych session v cache
        /// </summary>
        public List<PinCacheEntry> CachedSessions;
        /// <summary>
        /// A parsed instance creates the list only when its first entry is added, so with no
        /// entries the list is null and this returns 0.
        /// </summary>
        public int CachedSessionCount
        {
            get
            {
                return CachedSessions?.Count() ?? 0;
            }
        }

        /// <summary>
        /// This is null for legacy data and for version 2 data without a 0x30 record.
        /// </summary>
        public CacheSettings CacheConfigObject;

        /// <summary>
        /// Short text for the log: mode, format version, layout, lifetime and session count.
        /// </summary>
        public string Description
        {
            get
            {
                return string.Format("mode {0}, version {1}, {2} format, lifetime {3} ms, {4} session(s)",
                    ModeObject?.Mode, VersionObject?.Version ?? 1, LegacyFormat ? "legacy" : "current",
                    CacheConfigObject?.LifeTime ?? LifeTime, CachedSessionCount);
            }
        }

        public static PinCache FromBytes(ref byte[] data, int offset, bool legacyFormat)
        {
            return new PinCache(ref data, offset, legacyFormat);
        }

        private CacheRecord ReadRecord(ref byte[] data, int position)
        {
            if (data[position] == CacheModeRecord.ObjectTag)
            {
                return CacheModeRecord.FromBytes(ref data, position);
            }
            else if (data[position] == VersionRecord.ObjectTag)
            {
                return VersionRecord.FromBytes(ref data, position);
            }
            else if (data[position] == CacheSettings.ObjectTag)
            {
                return CacheSettings.FromBytes(ref data, position);
            }
            else if (data[position] == PinCacheEntry.ObjectTag)
            {
                return PinCacheEntry.FromBytes(ref data, position, LegacyFormat);
            }
            else
            {
                return UnknownRecord.FromBytes(ref data, position);
            }
        }

        private void AddToCachedSessions(PinCacheEntry entry)
        {
            if (entry == null)
            {
                return;
            }
            if (CachedSessions == null)
            {
                CachedSessions = new List<PinCacheEntry>();
            }
            CachedSessions.Add(entry);
        }
        private void MergeCachedSessions(List<PinCacheEntry> sessions)
        {
            if (sessions == null)
            {
                return;
            }
            if (CachedSessions == null)
            {
                CachedSessions = new List<PinCacheEntry>();
            }

            // An entry is kept when its age, now minus UpdatedAtTicks, is at most the lifetime.
            // Example: with lifetime 300000 and now 1000000, an entry updated at 750000 is kept
            // and one updated at 600000 is dropped.
            ulong lifeTime = CacheConfigObject?.LifeTime ?? LifeTime;
            ulong tc = Native.GetTickCount64();
            foreach (PinCacheEntry entry in sessions)
            {
                if (tc - entry.UpdatedAtTicks <= lifeTime)
                {
                    CachedSessions.Add(entry);
                }
            }
        }
        /// <summary>
        /// Nacte zalohu a prevezme z ni platne zaznamy, ktere tu jeste nejsou.
        /// </summary>
        internal void DisableReadableSCardSessions(ref byte[] data, int offset, bool legacyFormat)
        {
            PinCache backup = FromBytes(ref data, offset, legacyFormat);
            // Null means the backup held no session entries, or parsing stopped before the first
            // one.
            if (backup.CachedSessions == null)
            {
                Logger.Log("Empty CspBackupData passed Disable method: Skipping", Logger.Verbosity.ALL);
                return;
            }
            Int32 removed = 0;
            // The loop runs backward so that RemoveAt does not shift the entries still to visit. A
            // backup entry with a null container never matches and is kept.
            for (Int32 i = backup.CachedSessions.Count - 1; i >= 0; i--)
            {
                if (FindByContainer(backup.CachedSessions[i].Container) != null)
                {
                    backup.CachedSessions.RemoveAt(i);
                    removed++;
                }
            }
            Logger.Log(string.Format("CspBackupData::DisableReadableSCardSessions: Until to {0} entries removed, now left {1}", removed, backup.CachedSessions.Count), Logger.Verbosity.ALL);
 
            MergeCachedSessions(backup.CachedSessions);
        }

        /// <summary>
        /// Entries here whose container is null are skipped.
        /// </summary>
        private PinCacheEntry FindByContainer(string container)
        {
            if (CachedSessions == null)
            {
                return null;
            }
            foreach (PinCacheEntry entry in CachedSessions)
            {
                if (entry.Container != null && entry.Container.Equals(container))
                {
                    return entry;
                }
            }
            return null;
        }

        public override Byte[] Serialize()
        {
            // Both paths wrap the content in tag 0x10 through Close, and both remove expired
            // sessions from this instance.
            if (LegacyFormat)
            {
                return BuildLegacyTlv().Close();
            }
            else
            {
                return BuildTlv().Close();
            }
        }

        /// <summary>
        /// Vrati TLV strukturu starsi verze. Je jina. PinCache a (resp. nebo) CSP nemaji TLV pro sebe-obalku
        /// </summary>
        private TlvWriter BuildLegacyTlv()
        {
            TlvWriter writer = new TlvWriter(ObjectTag);

            ulong lifetime = CacheConfigObject?.LifeTime ?? LifeTime;

            UInt64 actualTC = Native.GetTickCount64();
            // Live entries are written last-first, while the parser appends them in byte order, so
            // saving and reloading reverses the list. An entry whose age equals the lifetime is
            // kept, as in MergeCachedSessions.
            for (Int32 i = (CachedSessions?.Count ?? 0) - 1; i >= 0; i--)
            {
                if (actualTC - CachedSessions[i].UpdatedAtTicks > lifetime)
                {
                    this.CachedSessions.RemoveAt(i);
                }
                else
                {
                    writer.AddBytes(CachedSessions[i].Serialize());
                }
            }

            // LifeTime goes out as eight BitConverter bytes behind a one-byte length, then the
            // mode as a bare tag and value byte; these are the forms the legacy parser reads.
            writer.AddShortTaggedBytes(0x11, BitConverter.GetBytes(LifeTime));
            writer.AddTagByte(0x12, (byte)ModeObject.Mode);

            return writer;
        }

        /// <summary>
        /// Vrati TLV strukturu nasi 2. verze.
        /// - 0x13 verze formatu
        /// - 0x12 PIN cache mode
        /// - 0x20 zaznamy session
        /// - 0x30 nastaveni cache
        /// </summary>
        private TlvWriter BuildTlv()
        {
            // The order is the version when present, the mode, the live sessions, then the
            // settings when present.
            TlvWriter writer = new TlvWriter(ObjectTag);

            if (VersionObject != null)
            {
                writer.AddBytes(VersionObject.Serialize());
            }
            writer.AddBytes(ModeObject.Serialize());

            ulong lifetime = CacheConfigObject?.LifeTime ?? LifeTime;

            UInt64 actualTC = Native.GetTickCount64();
            for (Int32 i = (CachedSessions?.Count ?? 0) - 1; i >= 0; i--)
            {
                if (actualTC - CachedSessions[i].UpdatedAtTicks > lifetime)
                {
                    this.CachedSessions.RemoveAt(i);
                }
                else
                {
                    writer.AddBytes(CachedSessions[i].Serialize());
                }
            }
            // Uloz parametry cache
            if (CacheConfigObject != null) writer.AddBytes(CacheConfigObject.Serialize());

            return writer;
        }

        /// <summary>
        /// Odstrani z tohodle backupu cache otevrenych smartcard session
        /// </summary>
        public void ClearCachedSessions()
        {
            // A null list stays null, and the log line appears only when something is removed.
            if (CachedSessions != null)
            {
                if (CachedSessions.Count > 0)
                {
                    Logger.Log("Removing prepared new session cache structures from this backup record", Logger.Verbosity.ALL);
                    CachedSessions.Clear();
                }
            }
        }

        /// <summary>
        /// Prepise hodnotu Mode v tomhle objektu. Nevytvari novou instanci.
        /// </summary>
        public void SetMode(QuameLor.Core.CustomUrlScheme.WebAPI.ePinCacheMode mode)
        {
            // Serialize writes the new record in both layouts.
            ModeObject = new CacheModeRecord(mode);
        }
    }
}
