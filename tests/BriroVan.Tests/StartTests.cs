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

            // The kept server and remembered credentials sign in again by themselves (J4).
            Restart();
            Assert.Contains("Tabs:", Screen);
        }
    }
}
