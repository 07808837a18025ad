/*
 * Base for delay strategies: subclasses may change the protected mCurrentDelay in UpdateDelay and
 * decide in CanWaitMore when to stop; CurrentDelay reads it.
 */
namespace QuameLor.Core.ISDS.AdvancedAuthentication.MEP
{
    public abstract class StatusUpdateCheckStrategy
    {
        protected int mCurrentDelay;

        public abstract void UpdateDelay();
        public abstract bool CanWaitMore();

        public StatusUpdateCheckStrategy(int param)
        {
            mCurrentDelay = param;
        }

        public int CurrentDelay {
            get {
                return mCurrentDelay;
            }
        }
    }
}
