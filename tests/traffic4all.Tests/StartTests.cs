/*
 * Checks the first launch in the Phone host: the main page with its four app bar buttons and the
 * trial buy item, and a distance unit kept across quit and relaunch.
 */
using System.Linq;
using Microsoft.Phone.Shell;
using PhoneHost;
using traffic4all.Pages;
using Xunit;

namespace traffic4all.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartsOnMainPageWithAppBarAndTrialMenu()
        {
            Phone phone = TestPhone.Start();

            Assert.IsType<MainPage>(phone.Page);
            Assert.Equal(new[] { "search", "incidents", "position", "report" }, phone.Page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Select(b => b.Text));
            Assert.Contains(StringResource.TXT_ADVERTISEMENT_HL_SMALL, phone.Page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>().Select(m => m.Text));
            phone.Command("quit");
        }

        [Fact]
        public void SettingsAreKeptAcrossCloseAndLaunch()
        {
            Phone phone = TestPhone.Start();
            phone.Command("tap " + StringResource.TXT_SETTINGS);
            Assert.IsType<SettingsPage>(phone.Page);
            phone.Command("select ListDistanceUnit 2");
            phone.Command("quit");

            // Start clears in-memory settings, so the 2 must come back from isolated storage.
            phone = TestPhone.Start();

            Assert.Equal(2, App.AppStates.SettingsUnit);
            phone.Command("quit");
        }
    }
}
