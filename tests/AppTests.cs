using System;
using System.Linq;
using System.Text;
using App;
using QuameLor.Core;
using QuameLor.Core.CustomUrlScheme.WebAPI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The App's own classes: the logout interval codes and the PIN cache records the program hands
    /// to the crypto provider and reads back (MainForm.GetPinCacheInfo / SetPinCacheInfo).
    /// </summary>
    public class AppTests
    {
        /// <summary>Every interval the settings dialog offers, and every other code FormatInterval writes, reads back as itself.</summary>
        [Theory]
        [InlineData(IntervalConverter.ALOInterval.SessionLock)]
        [InlineData(IntervalConverter.ALOInterval.PowerSuspended)]
        [InlineData(IntervalConverter.ALOInterval.SignerClosed)]
        [InlineData(IntervalConverter.ALOInterval.TenMinutes)]
        [InlineData(IntervalConverter.ALOInterval.OneHour)]
        [InlineData(IntervalConverter.ALOInterval.OneDay)]
        [InlineData(IntervalConverter.ALOInterval.Never)]
        [InlineData(IntervalConverter.ALOInterval.EightHours)]
        [InlineData(IntervalConverter.ALOInterval.OneWeek)]
        public void IntervalConverter_RoundTripsEveryOfferedInterval(IntervalConverter.ALOInterval interval)
        {
            Assert.Equal(interval, IntervalConverter.GetInterval(IntervalConverter.FormatInterval(interval)));
        }

        [Theory]
        [InlineData("")]
        [InlineData("5m")]
        public void IntervalConverter_RejectsUnknownText(string text)
        {
            Assert.Throws<NotSupportedException>(() => IntervalConverter.GetInterval(text));
        }

        private static byte[] Entry(string container, byte[] pin, ulong updatedAt)
        {
            var writer = new TlvWriter(PinCacheEntry.ObjectTag);
            writer.AddTaggedBytes(PinCacheEntry.ContainerTag, Encoding.UTF8.GetBytes(container));
            writer.AddTaggedByte(PinCacheEntry.CipherVersionTag, 2);
            writer.AddTaggedBytes(PinCacheEntry.EncryptedPinTag, pin);
            writer.AddTaggedBytes(PinCacheEntry.UpdatedAtTag, BitConverter.GetBytes(updatedAt));
            writer.AddTaggedByte(PinCacheEntry.CertTypeTag, 1);
            return writer.Close();
        }

        /// <summary>
        /// A cache with several entries, one of them over 255 bytes (multi-byte lengths), is
        /// serialised and read back; the entry older than the lifetime is dropped on the way.
        /// Entry times count from the system's start, so the lifetime is half the time since then:
        /// an entry written at the start (tick 0) is past it and those written now are well within
        /// it, however long the machine has been up.
        /// </summary>
        [Fact]
        public void PinCache_SerialisedAndReadBack_DropsExpiredEntry()
        {
            byte[] longPin = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            ulong now = Native.GetTickCount64();
            ulong lifeTime = now / 2;
            var cache = new TlvWriter(PinCache.ObjectTag);
            cache.AddBytes(new VersionRecord(2).Serialize());
            cache.AddBytes(new CacheModeRecord(ePinCacheMode.Always).Serialize());
            cache.AddBytes(Entry("short", new byte[] { 1, 2, 3 }, now));
            cache.AddBytes(Entry("long", longPin, now));
            cache.AddBytes(Entry("expired", new byte[] { 9 }, 0));
            cache.AddBytes(new CacheSettings { IsActive = true, LifeTime = lifeTime }.Serialize());
            byte[] data = cache.Close();

            PinCache read = PinCache.FromBytes(ref data, 0, false);
            byte[] saved = read.Serialize();
            PinCache back = PinCache.FromBytes(ref saved, 0, false);

            Assert.True(saved.Length > 255);
            Assert.Equal(new[] { "long", "short" }, back.CachedSessions.Select(e => e.Container).OrderBy(c => c));
            Assert.Equal(longPin, back.CachedSessions.Single(e => e.Container == "long").EncryptedPIN);
            Assert.Equal(ePinCacheMode.Always, back.ModeObject.Mode);
            Assert.Equal(2, back.VersionObject.Version);
            Assert.Equal(lifeTime, back.CacheConfigObject.LifeTime);
        }
    }
}
