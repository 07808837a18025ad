// Stand-in for SecureBlackbox's SBWinCertStorage.TElWinCertStorage: the certificates of the current user's system stores
// named in SystemStores, read and removed through the framework's X509Store.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Security.Cryptography.X509Certificates;
using SBCustomCertStorage;
using SBX509;

namespace SBWinCertStorage
{
    /// <summary>The names of the system stores; each name added is read into the storage at once.</summary>
    public class TElSystemStoreNames : Collection<string>
    {
        private readonly TElWinCertStorage m_owner;

        internal TElSystemStoreNames(TElWinCertStorage owner)
        {
            m_owner = owner;
        }

        protected override void InsertItem(int index, string item)
        {
            base.InsertItem(index, item);
            m_owner.LoadStore(item);
        }
    }

    public class TElWinCertStorage : TElCustomCertStorage
    {
        // The store each certificate was read from, at the certificate's index.
        private readonly List<X509Store> m_storeOf = new List<X509Store>();
        private readonly List<X509Store> m_stores = new List<X509Store>();

        public TElWinCertStorage()
        {
            SystemStores = new TElSystemStoreNames(this);
        }

        /// <summary>Whether the stores are opened read-only; set it before adding store names.</summary>
        public bool ReadOnly { get; set; } = true;

        public TElSystemStoreNames SystemStores { get; }

        /// <summary>Reads all the stores named in SystemStores again.</summary>
        public void LoadFromSystemStores()
        {
            CloseStores();
            foreach (var name in SystemStores)
                LoadStore(name);
        }

        internal void LoadStore(string name)
        {
            // Windows reads system store names in any case ("MY", "My"); Mono's store folders have one case each.
            var store = new X509Store(Array.Find(new[] { "My", "CA", "Root", "Trust", "AddressBook", "Disallowed", "TrustedPeople", "TrustedPublisher", "AuthRoot" },
                n => n.Equals(name, StringComparison.OrdinalIgnoreCase)) ?? name, StoreLocation.CurrentUser);
            store.Open(ReadOnly ? OpenFlags.ReadOnly : OpenFlags.ReadWrite);
            m_stores.Add(store);
            foreach (var cert in store.Certificates)
            {
                m_list.Add(new TElX509Certificate(cert, name));
                m_storeOf.Add(store);
            }
        }

        /// <summary>Adds the certificate to the first system store named.</summary>
        public override void Add(TElX509Certificate certificate, bool copyPrivateKey)
        {
            if (ReadOnly)
                throw new InvalidOperationException("The storage is read-only");
            var copy = certificate.Clone(copyPrivateKey);
            copy.StorageName = SystemStores[0];
            m_stores[0].Add(copy.Certificate);
            m_list.Add(copy);
            m_storeOf.Add(m_stores[0]);
        }

        /// <summary>Removes the certificate from the system store it was read from.</summary>
        public override void Remove(int index)
        {
            if (ReadOnly)
                throw new InvalidOperationException("The storage is read-only");
            m_storeOf[index].Remove(m_list[index].Certificate);
            m_storeOf.RemoveAt(index);
            m_list.RemoveAt(index);
        }

        private void CloseStores()
        {
            foreach (var store in m_stores)
                store.Close();
            m_stores.Clear();
            m_storeOf.Clear();
            m_list.Clear();
        }

        public override void Dispose()
        {
            CloseStores();
        }
    }
}
