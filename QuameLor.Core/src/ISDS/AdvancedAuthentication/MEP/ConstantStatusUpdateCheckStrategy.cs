/*
 * Status-check strategy whose delay stays at the constructor value; UpdateDelay only counts
 * requests.
 */
using System;
using System.Linq;

namespace QuameLor.Core.ISDS.AdvancedAuthentication.MEP
{
    public class ConstantStatusUpdateCheckStrategy : StatusUpdateCheckStrategy
    {
        readonly private int maxRequestCount;

        private int currentRequestCount =1;

        public ConstantStatusUpdateCheckStrategy(int delay, int maxRequestCount = 6) : base(delay)
        {
            // Values below 1 are raised to 1.
            this.maxRequestCount = Math.Max(maxRequestCount, 1);
        }

        public override void UpdateDelay()
        {
            currentRequestCount++;
        }

        /// <summary>
        /// Count starts at 1, so with the default max of 6, CanWaitMore stays true through five
        /// UpdateDelay calls and turns false after the sixth.
        /// </summary>
        public override bool CanWaitMore()
        {
            return (currentRequestCount <= maxRequestCount);
        }

        public override string ToString()
        {
            return string.Format("{0}(startDelay : {1}, maxRequestCount : {2})", GetType().Name, mCurrentDelay, maxRequestCount);
        }
    }
}
