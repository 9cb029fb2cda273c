using Xunit;

namespace BriroVan.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void AppStartsOnLoginAndKeepsItsPropertiesAtTheNextStart()
        {
            StartApp();
            Assert.Contains("== [Login] ==", Screen);
            ConnectToServer();
            SignIn(remember: true);
            Assert.Contains("Tabs:", Screen);

            Restart();
            Assert.Contains("== [Login] ==", Screen);
            Assert.Contains($"Entry \"{Mario}\"", Screen);
        }
    }
}
