using Xunit;
namespace DotVVM.Integration.VisualStudio.Configuration.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Runs() => Assert.True(true);
    }
}
