/*
 * Covers the settings, information, privacy and store pages, and how settings, language, licence
 * and ads hold across restarts of the app in the Phone host. Tests drive the UI with Phone text
 * commands. They read controls by their XAML names through Find, the app bar menu texts through
 * Menu, and private fields through reflection. Several tests change process-wide state, such as
 * MessageBox.Handler, the UI culture, LicenseInformation.trial and stored settings, and reset it
 * in finally so later tests start from defaults. Persistence is checked by quitting and calling
 * TestPhone.Start again, which clears in-memory settings, so values must come back from isolated
 * storage.
 */
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using PhoneHost;
using SOMAWP7;
using traffic4all.Dorvadex.Common;
using traffic4all.Dorvadex.Requests;
using traffic4all.Pages;
using Xunit;

namespace traffic4all.Tests
{
    public class SettingsPagesTests
    {
        /// <summary>
        /// Upper bound for each PumpUntil that waits on a server reply.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The cast takes whatever FindName returns, so a missing name yields null for reference
        /// types.
        /// </summary>
        private static T Find<T>(Phone phone, string name)
        {
            return (T)phone.Page.FindName(name);
        }

        private static string[] Menu(Phone phone)
        {
            // Texts in app bar order, so tests can compare the whole menu, including which items a
            // licence state removes.
            return phone.Page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>().Select(m => m.Text).ToArray();
        }

        /// <summary>Opens the settings and waits until the page shows its own summary reply and the top list.</summary>
        private static void OpenSettingsAndWaitForServer(Phone phone)
        {
            phone.Command("tap " + StringResource.TXT_SETTINGS);
            // Reading the page's own private request means the wait needs that request's reply to
            // be what AppStates holds, not a UserInfo left over from an earlier visit.
            UserSummaryRequest summary = (UserSummaryRequest)typeof(SettingsPage).GetField("m_userSummaryRequest", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(phone.Page);
            Assert.True(phone.PumpUntil(() => summary.UserInfo != null && App.AppStates.lastUserInfo == summary.UserInfo && Find<ListBox>(phone, "ReportersListBox").Containers.Count > 0, Wait));
        }

        private static bool ListsIncidents(Phone phone)
        {
            // Only items with a non-null obj count, so a list without incident entries does not
            // pass.
            IEnumerable<IncidentListItem> items = Find<ListBox>(phone, "MainListBox").ItemsSource as IEnumerable<IncidentListItem>;
            return items != null && items.Any(i => i.obj != null);
        }

        [Fact]
        public void SettingsShowServerSummaryKeepNameUnitAndLocationToggle()
        {
            List<string> messages = new List<string>();
            Func<string, string, MessageBoxButton, MessageBoxResult> shown = MessageBox.Handler;
            // Message boxes are collected instead of shown, so the refusal below can be awaited.
            MessageBox.Handler = (text, caption, button) => { messages.Add(text); return MessageBoxResult.OK; };
            Phone phone = TestPhone.Start();
            try
            {
                OpenSettingsAndWaitForServer(phone);
                // A name containing &, = and + must reach the server unchanged, so it has to
                // survive encoding in the request.
                phone.Command("type UserNameTextBox Anna & Ben=1+2");
                phone.Command("enter UserNameTextBox");
                Assert.True(phone.PumpUntil(() => TestPhone.Server.Users.Any(u => u.DisplayName == "Anna & Ben=1+2"), Wait));
                phone.Command("type UserNameTextBox SettingsTester");
                phone.Command("enter UserNameTextBox");
                Assert.True(phone.PumpUntil(() => TestPhone.Server.Users.Any(u => u.DisplayName == "SettingsTester"), Wait));
                phone.Command("back");
                // Reopening sends a new summary request, so the fields below show what the server
                // now stores.
                OpenSettingsAndWaitForServer(phone);
                // Single also fails the test unless exactly one server user has a DeviceId; that
                // user is this phone.
                TrafficServer.UserRecord me = TestPhone.Server.Users.Single(u => u.DeviceId != null);
                Assert.Equal(StringResource.TXT_REPORTER_ID + " : SettingsTester", Find<TextBlock>(phone, "ReporterIdTextBlock").Text);
                Assert.Equal(string.Format(StringResource.TXT_INCIDENTS_REPORTED, me.Submissions), Find<TextBlock>(phone, "IncidentsReportedTextBlock").Text);
                // The top list has one row per user with at least one submission.
                Assert.Equal(TestPhone.Server.Users.Count(u => u.Submissions > 0), Find<ListBox>(phone, "ReportersListBox").Containers.Count);
                Assert.Equal("SettingsTester", App.AppStates.lastReporterID);

                // The server refuses this name, and the refusal must surface as the
                // TXT_REPORTER_ID2 message box.
                phone.Command("type UserNameTextBox Kiliansbruecke");
                phone.Command("enter UserNameTextBox");
                Assert.True(phone.PumpUntil(() => messages.Contains(StringResource.TXT_REPORTER_ID2), Wait));

                phone.Command("tap LocationServicesToggle");
                // The static timer is read by reflection; switching location off must stop it
                // along with the watcher, and switching it on must restart both.
                DispatcherTimer probes = (DispatcherTimer)typeof(PointHeadingSpeedManager).GetField("timer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                Assert.Equal(GeoPositionStatus.Disabled, App.LocationServices.Status);
                Assert.False(probes.IsEnabled);
                phone.Command("tap LocationServicesToggle");
                Assert.NotEqual(GeoPositionStatus.Disabled, App.LocationServices.Status);
                Assert.True(probes.IsEnabled);

                // Index 2 of the unit list; the incidents list must then show distances in miles
                // or yards, matched below.
                phone.Command("select ListDistanceUnit 2");
                phone.Command("tap privacyButton");
                Assert.IsType<PrivacyPage>(phone.Page);
                phone.Command("back");
                phone.Command("back");
                phone.Command("tap " + StringResource.TXT_INCIDENTS);
                Assert.True(phone.PumpUntil(() => phone.Page is IncidentsPage && ListsIncidents(phone), Wait));
                Assert.Matches(" (mi|yd) away", phone.Screen());
                phone.Command("quit");
                // A fresh start must read the reporter name back from storage.
                phone = TestPhone.Start();
                Assert.Equal("SettingsTester", App.AppStates.lastReporterID);
            }
            finally
            {
                // Resets the unit chosen above so later tests see the default.
                App.AppStates.SettingsUnit = 0;
                MessageBox.Handler = shown;
                phone.Command("quit");
            }
        }

        [Fact]
        public void ChosenLanguageChangesTextsAndIsKeptAcrossRestart()
        {
            // The UI culture is per thread, so it is saved for restoring in finally.
            CultureInfo before = Thread.CurrentThread.CurrentUICulture;
            CultureInfo de = new CultureInfo("de-DE");
            Phone phone = TestPhone.Start();
            try
            {
                phone.Command("tap " + StringResource.TXT_SETTINGS);
                phone.Command("tap LanguagesNamesList");
                // Index 3 maps to de-DE (see LanguageIndexAndCultureCodeMapBothWays), so texts are
                // compared with the de-DE resources.
                phone.Command("select LanguagesNamesList 3");
                Assert.Equal(StringResource.ResourceManager.GetString("TXT_ON", de), Find<ToggleSwitch>(phone, "LocationServicesToggle").Content);
                phone.Command("back");
                // The expected menu in trial order, with the advertisement item first.
                string[] german = new[] { "TXT_ADVERTISEMENT_HL_SMALL", "TXT_SETTINGS", "TXT_PIN_TO_START", "TXT_APPBAR_DORVARIA_IN_MARKETPLACE", "TXT_OPT_PRODUCT_INFORMATION" }
                    .Select(k => StringResource.ResourceManager.GetString(k, de)).ToArray();
                Assert.Equal(german, Menu(phone));
                Assert.Equal(StringResource.ResourceManager.GetString("TXT_WIDGET_SEARCH", de), ((ApplicationBarIconButton)phone.Page.ApplicationBar.Buttons[0]).Text);
                // german[4] is the product information item, tapped by its German text.
                phone.Command("tap " + german[4]);
                Assert.Equal(StringResource.ResourceManager.GetString("TXT_MAP_SETTINGS", de), Find<TextBlock>(phone, "RES_TEXT_MAP").Text);
                phone.Command("quit");
                // The culture is restored before restarting, so German texts after the restart can
                // come only from the stored language setting.
                Thread.CurrentThread.CurrentUICulture = before;

                phone = TestPhone.Start();
                Assert.Equal(german, Menu(phone));
            }
            finally
            {
                // An assertion may fail after the quit above, leaving no running phone to quit.
                if (phone.Running)
                    phone.Command("quit");
                // Index 0 maps to no culture code; storing it keeps the next launch from reading
                // German back.
                App.AppStates.SelectedLanguageIndex = 0;
                App.AppStates.StoreIsolated();
                Thread.CurrentThread.CurrentUICulture = before;
            }
        }

        [Fact]
        public void InformationAndPrivacyPagesShowTheirTexts()
        {
            Phone phone = TestPhone.Start();
            phone.Command("tap " + StringResource.TXT_OPT_PRODUCT_INFORMATION);
            Assert.Equal(StringResource.TXT_POWERED_BY, Find<TextBlock>(phone, "RES_TEXT_POWEREDBY").Text);
            phone.Command("back");
            phone.Command("tap " + StringResource.TXT_SETTINGS);
            phone.Command("tap privacyButton");

            Assert.Equal(StringResource.TXT_PRIVACY_T4A, Find<TextBlock>(phone, "privacyTextBlock").Text);
            phone.Command("quit");
        }

        [Fact]
        public void StoreLinksOpenTheirEntryOncePerVisitAndBuyOpensThisApp()
        {
            Phone phone = TestPhone.Start();
            // Shown is process-wide; only the entries added from here on are compared.
            int before = MarketplaceDetailTask.Shown.Count;
            phone.Command("tap " + StringResource.TXT_APPBAR_DORVARIA_IN_MARKETPLACE);
            phone.Command("tap USALink");
            phone.Command("tap EULink");
            // Deactivating and activating stays within the same page visit, so the second EULink
            // tap must open nothing.
            phone.Command("deactivate");
            phone.Command("activate");
            phone.Command("tap EULink");
            phone.Command("back");
            phone.Command("tap " + StringResource.TXT_ADVERTISEMENT_HL_SMALL);

            // One entry per link, then the buy item from the main menu, which opens this app's own
            // entry.
            Assert.Equal(new[] { "Applications f7a3b10b-302f-49b2-92ae-b77a7392789e", "Applications da8734ed-666a-4227-81ea-8fc937752d98", "Applications (this app)" },
                MarketplaceDetailTask.Shown.Skip(before));
            // Still a trial, so the buy item stays in the menu after use.
            Assert.Contains(StringResource.TXT_ADVERTISEMENT_HL_SMALL, Menu(phone));
            phone.Command("quit");
        }

        [Fact]
        public void TrialPagesSetUpTheirAdControls()
        {
            Phone phone = TestPhone.Start();
            // In trial mode, each page checked here has the SomaAdViewer running and the AdControl
            // set to auto-collapse.
            Assert.True(Find<SomaAdViewer>(phone, "AdSmaatoControl").Running);
            Assert.True(Find<AdControl>(phone, "adMSControl").IsAutoCollapseEnabled);
            Assert.Equal(Visibility.Visible, Find<StackPanel>(phone, "AdsStackPanel").Visibility);
            // Waits for login before opening incidents, so the list can fill from the server.
            Assert.True(phone.PumpUntil(() => TrafficClient.Instance.IsLoggedIn(), Wait));
            phone.Command("tap " + StringResource.TXT_INCIDENTS);
            Assert.True(phone.PumpUntil(() => ListsIncidents(phone), Wait));
            Assert.True(Find<SomaAdViewer>(phone, "AdSmaatoControl").Running);
            Assert.True(Find<AdControl>(phone, "adMSControl").IsAutoCollapseEnabled);
            // Opens the first incident's detail page, the third page whose ads are checked.
            phone.Command("item MainListBox 0");
            Assert.IsType<IncidentDetailsPage>(phone.Page);
            Assert.True(Find<SomaAdViewer>(phone, "AdSmaatoControl").Running);
            Assert.True(Find<AdControl>(phone, "adMSControl").IsAutoCollapseEnabled);
            phone.Command("quit");
        }

        [Fact]
        public void PaidStoreLicenceRemovesBuyItemOnceAndHidesAds()
        {
            // Makes the store report a full licence for the next start; finally turns trial back
            // on for the other tests.
            LicenseInformation.trial = false;
            try
            {
                Phone phone = TestPhone.Start();
                // The round trip through settings rebuilds the main page; the expected menu below
                // lacks the buy item.
                phone.Command("tap " + StringResource.TXT_SETTINGS);
                phone.Command("back");

                Assert.Equal(new[] { StringResource.TXT_SETTINGS, StringResource.TXT_PIN_TO_START, StringResource.TXT_APPBAR_DORVARIA_IN_MARKETPLACE, StringResource.TXT_OPT_PRODUCT_INFORMATION }, Menu(phone));
                Assert.Equal(Visibility.Collapsed, Find<StackPanel>(phone, "AdsStackPanel").Visibility);
                Assert.False(Find<SomaAdViewer>(phone, "AdSmaatoControl").Running);
                phone.Command("quit");
            }
            finally
            {
                LicenseInformation.trial = true;
            }
        }

        [Fact]
        public void LanguageIndexAndCultureCodeMapBothWays()
        {
            // Indices are 1-based: index i maps to codes[i - 1], and the reverse lookup returns i.
            string[] codes = { "en-US", "en-GB", "de-DE", "fr-FR", "nl-NL" };
            for (int i = 1; i <= codes.Length; i++)
            {
                Assert.Equal(codes[i - 1], Utils.Utils.GetCultureCodeByLanguageIndex(i));
                Assert.Equal(i, Utils.Utils.GetLanguageIndexByCultureCode(codes[i - 1]));
            }
            // Index 0 has no culture code; a regional variant of a listed language and the empty
            // code both give -1.
            Assert.True(string.IsNullOrEmpty(Utils.Utils.GetCultureCodeByLanguageIndex(0)));
            Assert.Equal(-1, Utils.Utils.GetLanguageIndexByCultureCode("de-AT"));
            Assert.Equal(-1, Utils.Utils.GetLanguageIndexByCultureCode(""));
        }
    }
}
