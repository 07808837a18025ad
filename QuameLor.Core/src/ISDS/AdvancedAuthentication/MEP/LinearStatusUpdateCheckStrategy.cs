/*
 * Linear strategy: the delay starts at initialDelay and grows by increment (at least 1) on each
 * UpdateDelay, while CanWaitMore holds as long as it stays at or below the cap (at least 2).
 */
using System;
using System.Linq;

namespace QuameLor.Core.ISDS.AdvancedAuthentication.MEP
{
    public class LinearStatusUpdateCheckStrategy : StatusUpdateCheckStrategy
    {
        private int initialDelay;
        private int increment;
        private int maxRequestDelay;


        public LinearStatusUpdateCheckStrategy(int initialDelay, int increment, int maxRequestDelay) : base(initialDelay)
        {
            this.initialDelay = initialDelay;
            this.increment =Math.Max(increment, 1);
            this.maxRequestDelay = Math.Max(maxRequestDelay, 2);
        }

        public override void UpdateDelay()
        {
            mCurrentDelay += increment;
        }

        public override bool CanWaitMore()
        {
            // Example: start 2, increment 3, cap 10 gives delays 2, 5, 8, then 11 ends waiting.
            return (mCurrentDelay <= maxRequestDelay);
        }

        public override string ToString()
        {
            return GetType().Name + "(startDelay : " + initialDelay + ", increment : " + increment + ", Max delay : " + maxRequestDelay +")";
        }
    }
}
