using Xunit;
namespace CALBETOR.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Resources()
        {
            Assert.Equal("Add", CALBETOR.Integration.App.Globalization.Resources.Add);
            Assert.Equal("Password:", CALBETOR.Integration.App.OnGuard.Globalization.Resources.DataConduITPasswordLabel);
            Assert.Equal("Port:", CALBETOR.Integration.App.XProtect.Globalization.Resources.XProtectServerPortLabel);
        }
    }
}
