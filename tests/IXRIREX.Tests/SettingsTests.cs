/*
 * Tests settings, contact, feedback, push notifications and the sleep and resume lifecycle against
 * the running app, checking the fixture's server and the records kept by the platform plugins
 * (FormsHost.OpenedUris, CrossMessaging.Sent, UserDialogs.Shown). Where an action adds to such a
 * record, the count is taken first and Skip keeps only what the action added. OpenSettings reaches
 * Settings through the Profile tab's gear, and Row finds a settings row by its label. BackToHome
 * pops modals and pushed pages, waits for the own user, clears REMOTE_USER_ID and selects the Home
 * tab.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Badge.Plugin;
using Newtonsoft.Json.Linq;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;
using Plugin.Messaging;
using PushNotification.Plugin;
using TwinTechs.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using XLabs.Forms.Controls;
using Xunit;

namespace IXRIREX.Tests
{
    /// <summary>Settings, support, feedback, push notifications, the app's lifecycle.</summary>
    [Collection("app")]
    public class SettingsTests
    {
        /// <summary>
        /// The shared "app" collection fixture, used to seed users and tracks, read server
        /// documents and drive the app's sleep and resume.
        /// </summary>
        readonly AppFixture app;

        public SettingsTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public async Task SettingsOpenPrivacyPolicyAndTermsInAWebView()
        {
            await AppFixture.UntilMainPage();
            try
            {
                var settings = await OpenSettings();
                // The first ExtendedLabel on the settings page must show IxrirexConstants.VERSION.
                Assert.Equal(IxrirexConstants.VERSION, AppFixture.Find<ExtendedLabel>(settings).Text);

                AppFixture.Tap(Row(settings, "Privacy Policy"));
                await AppFixture.Until(() => AppFixture.Shown is PrivacyPage, "the privacy policy");
                var web = AppFixture.Find<WebView>(AppFixture.Shown);
                Assert.Equal(IxrirexConstants.PRIVACY_URL, ((UrlWebViewSource)web.Source).Url);
                // Checking the renderer's native control confirms the phone's web view itself
                // loaded the URL, not only the Forms source.
                Assert.Equal(IxrirexConstants.PRIVACY_URL, ((IXRIREX.Droid.IxrirexWebViewRenderer)Xamarin.Forms.Platform.Android.Platform.GetRenderer(web)).Control?.Url);   // the phone's web view loads it
                Assert.False(AppFixture.Find<CustomButton>(AppFixture.Shown).ParentView.IsVisible);   // from Settings the title bar (and its X) is hidden
                await AppFixture.Nav.PopAsync();

                AppFixture.Tap(Row(settings, "Terms and Conditions"));
                await AppFixture.Until(() => AppFixture.Shown is TermsPage, "the terms");
                Assert.Equal(IxrirexConstants.TERMS_URL, ((UrlWebViewSource)AppFixture.Find<WebView>(AppFixture.Shown).Source).Url);
                await AppFixture.Nav.PopAsync();

                // The ContentViewButton is the settings page's back control.
                AppFixture.Tap(AppFixture.Find<ContentViewButton>(settings));   // back
                await AppFixture.UntilMainPage();
            }
            finally
            {
                await BackToHome();
            }
        }

        [Fact]
        public async Task ContactUsOpensMailAndPhoneAndHomeTextsSupport()
        {
            await AppFixture.UntilMainPage();
            try
            {
                var settings = await OpenSettings();
                AppFixture.Tap(Row(settings, "Contact Us"));
                await AppFixture.Until(() => AppFixture.Shown is ContactUsPage, "Contact Us");
                var contact = AppFixture.Shown;
                // Taking the count first lets Skip keep only the two URIs these clicks open, in
                // click order.
                var opened = FormsHost.OpenedUris.Count;
                AppFixture.Find<ExtendedButton>(contact, b => b.Text == "support@feedback.example").SendClicked();
                AppFixture.Find<ExtendedButton>(contact, b => b.Text == "(555) 010-0199").SendClicked();
                Assert.Equal(new[] { "mailto:support@feedback.example?bcc=noreply@feedback.example&subject=App%20Feedback", "telprompt://5550100199/" },
                    FormsHost.OpenedUris.Skip(opened).Select(u => u.AbsoluteUri));

                // The close control is the only icon button with a Command bound.
                AppFixture.Find<IxrirexIconButton>(contact, b => b.Command != null).SendClicked();   // close
                await AppFixture.Until(() => AppFixture.Shown is SettingsPage, "Settings again");
                await AppFixture.Nav.PopAsync();
                await AppFixture.UntilMainPage();

                // BackToHome selects the Home tab, which holds the text-us button.
                await BackToHome();
                var sent = CrossMessaging.Sent.Count;
                var home = (NewHomePage)Tab;
                home.TextUsButton.SendClicked();
                var sms = CrossMessaging.Sent.Skip(sent).Single();
                Assert.Equal(("Sms", "support@music-app.example", "Hi, I have a question"), (sms.Kind, sms.To, sms.Text));
                // The text-us button must sit among the Home toolbar's left icons.
                Assert.Contains(home.TextUsButton, AppFixture.Find<TopToolbar>(home).LeftIcons.Children);
            }
            finally
            {
                await BackToHome();
            }
        }

        [Fact]
        public async Task FeedbackPagesThroughQuestionsAndSendsTheAnswers()
        {
            await AppFixture.UntilMainPage();
            try
            {
                // Pushed on Nav directly; the page reads its questions after appearing, so the
                // counter and arrows are awaited below.
                await AppFixture.Nav.PushAsync(XLabs.Forms.Mvvm.ViewFactory.CreatePage<FeedbackViewModel, Page>() as Page);
                var page = (FeedbackPage)AppFixture.Shown;
                var counter = AppFixture.Find<ExtendedLabel>(page, l => l.Text.Contains(" of "));
                var question = AppFixture.Find<ExtendedLabel>(page, l => l.FontSize == 18);
                var answer = AppFixture.Find<IxrirexEditor>(page);
                // Arrows are the icon buttons of size 50, found in page order: previous, then
                // next.
                var arrows = page.Descendants().OfType<IxrirexIconButton>().Where(b => b.IconSize == 50).ToArray();   // previous, next
                await AppFixture.Until(() => counter.Text == "1 of 3" && question.Text != null && arrows[1].IsVisible, "the first of three questions");
                Assert.Equal("How did you hear about Instrumental.ly?", question.Text);
                Assert.False(arrows[0].IsVisible);

                var unique = Guid.NewGuid().ToString("N");
                Answer(answer, "A friend " + unique);
                arrows[1].SendClicked();
                // On moving to question two, the editor shows the prompt "Answer goes here..."
                // instead of an answer.
                Assert.Equal(("2 of 3", "What do you like most about the app?", "Answer goes here..."), (counter.Text, question.Text, answer.Text));
                Answer(answer, "The beats " + unique);
                arrows[1].SendClicked();
                Answer(answer, "");   // the last question looked at and left empty: its prompt is no answer
                // On the last of three questions, previous is shown and next is hidden.
                Assert.Equal(new[] { true, false }, arrows.Select(b => b.IsVisible));
                arrows[0].SendClicked();
                // Going back brings back the answer kept for question two.
                Assert.Equal(("2 of 3", "The beats " + unique), (counter.Text, answer.Text));

                var toasts = Acr.UserDialogs.UserDialogs.Shown.Count;
                AppFixture.Find<IxrirexIconButton>(page, b => b.Text == "Send").SendClicked();
                await AppFixture.Until(() => Acr.UserDialogs.UserDialogs.Shown.Skip(toasts).Any(d => d.Kind == "Toast" && d.Message == "Thank you for your feedback!"), "the thanks");
                await AppFixture.UntilMainPage();
                // Only the two answered questions may reach the server; the empty third and its
                // prompt must not be saved.
                var sent = app.Server.Documents("feedback").Where(f => ((string)f["answer"]).EndsWith(unique)).Select(f => ((string)f["question"], (string)f["answer"]));
                Assert.Equal(new[] { ("How did you hear about Instrumental.ly?", "A friend " + unique), ("What do you like most about the app?", "The beats " + unique) }, sent);
                Assert.DoesNotContain("Answer goes here...", app.Server.Documents("feedback").Select(f => (string)f["answer"]));
            }
            finally
            {
                await BackToHome();
            }
        }

        [Fact]
        public async Task PushTokenSavesTheDeviceAndANotificationOpensItsProfileAndPlaysItsTrack()
        {
            await AppFixture.UntilMainPage();
            try
            {
                // Clearing the cached registration makes the next delivered token register the
                // device again.
                await BlobCache.UserAccount.InvalidateObject<string>("-device-registered-");   // as on a fresh install
                var unique = Guid.NewGuid().ToString("N").Substring(0, 12);
                CrossPushNotification.DeliverToken("token-" + unique);
                JObject device = null;
                // The device document is assigned inside the condition so that it can be checked
                // once found.
                await AppFixture.Until(() => (device = app.Server.Documents("devices").FirstOrDefault(d => (string)d["devicetoken"] == "token-" + unique)) != null, "the device saved");
                // The saved device must carry this device's Id, the current user and status true.
                Assert.Equal((IxrirexConstants.DEVICE.Id, IxrirexConstants.USER_ID, true), ((string)device["deviceid"], (string)device["userid"], (bool)device["status"]));

                var producer = await app.Post("/users", new JObject { ["username"] = "push" + unique, ["password"] = "secret", ["nickname"] = "Pusher " + unique });
                var track = await app.CreateTrack((string)producer["_id"], "Pushed " + unique);
                await CrossMediaManager.Current.Stop();   // nothing playing (else the notification only shows its alert)
                // The message names a user and a media item, which the app opens as that user's
                // profile while it plays the track.
                CrossPushNotification.DeliverMessage(new JObject { ["userid"] = producer["_id"], ["mediaid"] = track["_id"], ["alert"] = "Pusher liked your beat" });
                await AppFixture.Until(() => AppFixture.Shown is ProfileRemotePage && AppFixture.Find<IxrirexListView>(AppFixture.Shown).TemplatedItems.Any(c => ((Media)c.BindingContext).Title == "Pushed " + unique), "the notification's profile and its track");
                Assert.NotNull(AppFixture.Find<Label>(AppFixture.Shown, l => l.Text == "pusher" + unique));   // the nickname as the app shows nicknames
                var player = CrossMediaManager.Current;
                await AppFixture.Until(() => player.Status == MediaPlayerStatus.Playing && IxrirexConstants.NOW_PLAYING?.TrackTitle == "Pushed " + unique, "the notification's track playing");
            }
            finally
            {
                await CrossMediaManager.Current.Stop();
                await BackToHome();
            }
        }

        [Fact]
        public async Task SleepAndResumeSendTheirMixEventsAndClearTheBadge()
        {
            await AppFixture.UntilMainPage();
            // Only events whose type name starts with Sleep or Wake are collected, so other mix
            // events do not upset the exact sequence below.
            var events = new List<IxrirexMixEventType>();
            MessagingCenter.Subscribe<ApplicationMessagingPage, IxrirexMixEvent>(this, "mix-event", (sender, e) =>
            {
                if (e.EventType.ToString().StartsWith("Sleep") || e.EventType.ToString().StartsWith("Wake"))
                    events.Add(e.EventType);
            });
            try
            {
                await CrossMediaManager.Current.Stop();
                // A nonzero badge gives resume something to clear.
                CrossBadge.Current.SetBadge(3);   // a notification came while the app was away
                app.App.SendSleep();
                app.App.SendResume();
                // Playback was stopped beforehand, so both events are the paused-or-stopped
                // variants.
                Assert.Equal(new[] { IxrirexMixEventType.SleepWhilePausedOrStopped, IxrirexMixEventType.WakeWhilePausedOrStopped }, events);
                Assert.Equal(0, CrossBadge.Current.Count);
                await AppFixture.UntilMainPage();
            }
            finally
            {
                // The subscription on this test instance is removed even when an assert fails.
                MessagingCenter.Unsubscribe<ApplicationMessagingPage, IxrirexMixEvent>(this, "mix-event");
            }
        }

        /// <summary>Types an answer into the editor as a user does: focus, type, leave.</summary>
        static void Answer(Editor editor, string text)
        {
            // Setting Text between Focus and Unfocus lets the editor's focus handlers run as they
            // would for typing.
            editor.Focus();
            editor.Text = text;
            editor.Unfocus();
        }

        /// <summary>The page of the tab shown in the main page.</summary>
        static Page Tab => AppFixture.Find<PageViewContainer>(AppFixture.Nav.CurrentPage).Content;

        /// <summary>
        /// Taps the icon button of the bottom bar entry whose Order matches the given tab; First
        /// throws if there is none.
        /// </summary>
        static void TapTab(Pages tab) =>
            AppFixture.Tap(AppFixture.Find<BottomBar>(AppFixture.Nav.CurrentPage).Buttons.First(b => b.Order == tab).BarIxrirexIconButton);

        /// <summary>Profile tab, then its gear.</summary>
        static async Task<SettingsPage> OpenSettings()
        {
            TapTab(Pages.PROFILE);
            SvgCachedImageButton gear = null;
            // The gear is the first visible SvgCachedImageButton among the Profile toolbar's right
            // icons; the "?." lets a missing toolbar count as not ready yet.
            await AppFixture.Until(() => Tab is ProfilePage && (gear = AppFixture.Find<TopToolbar>(Tab)?.RightIcons.Children.OfType<SvgCachedImageButton>().FirstOrDefault(b => b.IsVisible)) != null, "the profile's gear");
            AppFixture.Tap(gear);
            await AppFixture.Until(() => AppFixture.Shown is SettingsPage, "Settings");
            return (SettingsPage)AppFixture.Shown;
        }

        /// <summary>
        /// Finds the first StackLayoutButton that holds a Label with exactly this text.
        /// </summary>
        static StackLayoutButton Row(Page page, string text) =>
            AppFixture.Find<StackLayoutButton>(page, b => b.Children.OfType<Label>().Any(l => l.Text == text));

        /// <summary>Pops what a test left above the main page and shows the Home tab.</summary>
        static async Task BackToHome()
        {
            // Modals are popped before pushed pages, since the navigation stack sits underneath
            // them.
            while (AppFixture.Nav.Navigation.ModalStack.Count > 0)
                await AppFixture.Nav.Navigation.PopModalAsync();
            if (AppFixture.Nav.Navigation.NavigationStack.Count > 1)
                await AppFixture.Nav.PopToRootAsync();
            await AppFixture.UntilMainPage();
            await AppFixture.Until(() => IxrirexConstants.CURRENT_USER?.Id == IxrirexConstants.USER_ID, "the own user loaded again");   // a remote profile loads its user into CURRENT_USER
            IxrirexConstants.REMOTE_USER_ID = "";   // as the avatar button leaves it (a remote profile, or a notification, sets it)
            // The Home tab is tapped only when another tab is showing.
            if (!(Tab is NewHomePage))
                TapTab(Pages.HOME);
        }
    }
}
