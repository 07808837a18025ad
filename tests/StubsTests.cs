using Xunit;

namespace Tests
{
    public class HiddenStringsTests
    {
        [Fact]
        public void HiddenStringsReadAsEmpty()
        {
            Assert.Equal(string.Empty, QuameLor.Core.ProtectedStrings.Get(17279));
        }
    }
}
