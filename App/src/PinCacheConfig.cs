/*
 * Reads the PIN cache settings once from the registry into read-only values. The machine key is
 * checked first, and the user key only when the machine switch value is absent (-1). Whichever key
 * holds the switch also supplies the lifetime and, when the cache mode is above OnlyEnabled, the
 * extra-lifetime flag that picks the upper bound. Create builds a fresh snapshot on each call.
 */
using System;

using QuameLor.Core;
using static QuameLor.Core.Constants;
using QuameLor.Core.CustomUrlScheme.WebAPI;
using QuameLor.Core.Logging;

namespace App
{
    public class PinCacheConfig
    {
        public bool Active { get; private set; }
        public bool Enabled { get; private set; }
        public bool FromHKLM { get; private set; }

        public int LifeTime { get; private set; }
        public int MinimumLifeTime => 5;
        public int MaximumLifeTime { get; private set; }

        public bool UsingExtraLifeTime { get; private set; }

        private PinCacheConfig()
        {
            ePinCacheMode pinCacheMode = RegistrySettings.GetPinCacheMode();

            int time = 5;
            // A result of -1 means the value is absent. Any other result, including 0, makes the
            // machine key decide, and the user key is not read.
            int inserted = (int) Util.Registry_GetValue_Safe(Registry.Keys.Machine.ETOKEN, StringPool.ReadString(8977), -1);
            if (inserted != -1)
            {
                FromHKLM = true;
                time = (int) Util.Registry_GetValue_Safe(Registry.Keys.Machine.ETOKEN, StringPool.ReadString(9006), 5);
                if (pinCacheMode > ePinCacheMode.OnlyEnabled)
                {
                    int _inserted = (int) Util.Registry_GetValue_Safe(Registry.Keys.Machine.ETOKEN, StringPool.ReadString(38152), -1);
                    UsingExtraLifeTime = _inserted > 0;
                }
                else
                {
                    Logger.Log($"Setting the Eextended mode for specific value `{pinCacheMode}` is not allowed!");
                }
            }
            else
            {
                inserted = (int) Util.Registry_GetValue_Safe(Registry.Keys.User.ETOKEN, StringPool.ReadString(8977), -1);
                if (inserted != -1)
                {
                    time = (int) Util.Registry_GetValue_Safe(Registry.Keys.User.ETOKEN, StringPool.ReadString(9006), 5);
                    if (pinCacheMode > ePinCacheMode.OnlyEnabled)
                    {
                        int _inserted = (int) Util.Registry_GetValue_Safe(Registry.Keys.User.ETOKEN, StringPool.ReadString(38152), -1);
                        UsingExtraLifeTime = _inserted > 0;
                    }
                    else
                    {
                        Logger.Log($"Setting the Eextended mode for specific value `{pinCacheMode}` is not allowed!");
                    }
                }
            }

            // With both keys absent, inserted stays -1 and neither flag is set. A stored 0 gives
            // Active true but Enabled false.
            Active = inserted >= 0;
            Enabled = inserted > 0;

            MaximumLifeTime = UsingExtraLifeTime ? PinCache_Lifetime_Maximum_Extra : PinCache_Lifetime_Maximum_Default;
            // Clamps the lifetime to the range from 5 to MaximumLifeTime. For example, a stored 2
            // becomes 5.
            LifeTime = Math.Max(MinimumLifeTime, Math.Min(time, MaximumLifeTime));
        }

        public static PinCacheConfig Create()
        {
            return new PinCacheConfig();
        }
    }
}
