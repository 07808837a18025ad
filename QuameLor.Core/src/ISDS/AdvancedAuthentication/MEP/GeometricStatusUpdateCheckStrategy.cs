/*
 * Doubling-delay strategy starting at 1: each UpdateDelay doubles the delay, and CanWaitMore holds
 * while it stays at or below the cap; caps below 2 are raised to 2.
 */
using System;
using System.Linq;

namespace QuameLor.Core.ISDS.AdvancedAuthentication.MEP
{
    public class GeometricStatusUpdateCheckStrategy: StatusUpdateCheckStrategy
    {
        readonly private int maxRequestDelay;

        public GeometricStatusUpdateCheckStrategy(int maxRequestDelay = 64) : base(1)
        {
            //initial delay for geometric will always be 1 and cannot be 0 otherwise it will not move at all
            this.maxRequestDelay = Math.Max(maxRequestDelay, 2);
        }

        public override void UpdateDelay()
        {
            if (mCurrentDelay == 0)
            {
                mCurrentDelay = 1;
                return;
            }
            mCurrentDelay *= 2;

        }

        public override bool CanWaitMore()
        {
            // With the default cap 64 the delays run 1, 2, 4, ... 64, then 128 makes this false,
            // giving seven allowed delays.
            return (mCurrentDelay <= maxRequestDelay);
        }

        public override string ToString()
        {
            return GetType().Name + "(Max delay : " + maxRequestDelay +")";
        }
    }
}
