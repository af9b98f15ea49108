using TalviTix.Core.ViewModels;
using TalviTix.Views;
using Xunit;

namespace TalviTix.Tests
{
    public class StartTests
    {
        [Fact]
        public void AppStartsOnSplashPageWithItsViewModel()
        {
            using var driver = new Driver();

            var splash = Assert.IsType<SplashPage>(driver.Page);
            Assert.IsType<SplashPageViewModel>(splash.BindingContext);
            // No backend runs outside the "app" collection: the splash shows its error state.
            Assert.Contains("TalviTix", driver.Screen);
            Assert.Contains("Button: Retry", driver.Screen);
            driver.Tap("Retry");
            Assert.IsType<SplashPage>(driver.Page);
        }
    }
}
