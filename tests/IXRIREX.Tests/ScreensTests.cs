/*
 * UI tests that drive the running app through screens built with ViewFactory, tap and click their
 * controls, and check what the screens show, what the fake server stores and what the media player
 * plays. Every test in the "app" collection shares one AppFixture, and with it the app's static
 * IxrirexConstants state (CURRENT_USER, NOW_PLAYING, PLAY_LIST, REMOTE_USER_ID), the BlobCache
 * user account, MessagingCenter subscriptions and the CrossMediaManager player. Each test first
 * waits for the main page, works through AppFixture.Until polls rather than fixed waits, and in
 * its finally block restores whatever globals it changed before BackToMain pops back to the main
 * page, so the next test starts from the same place. The private helpers push pages, wait for a
 * remote profile to finish loading, wait for Home's reload of the user, and strip out
 * MessagingCenter subscriptions that a test's screens leave behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Akavache;
using Newtonsoft.Json.Linq;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;
using TwinTechs.Controls;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using Xunit;

namespace IXRIREX.Tests
{
    /// <summary>The screens nothing reaches from the start, each opened through its ViewFactory registration and pushed as the app pushes pages.</summary>
    [Collection("app")]
    public class ScreensTests
    {
        /// <summary>
        /// The shared fixture, used here for its fake server (to post users and media and to read
        /// stored documents) and for CreateTrack; the rest of AppFixture is reached through its
        /// static members.
        /// </summary>
        readonly AppFixture app;

        /// <summary>
        /// xUnit passes in the single AppFixture instance of the "app" collection, so every test in
        /// the collection sees the same app and server.
        /// </summary>
        public ScreensTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public async Task CartSaysComingSoonUnderItsTitle()
        {
            await AppFixture.UntilMainPage();
            try
            {
                // The toolbar is built over the current page and handed to the cart's view model,
                // so the test can read the title that the cart sets on it.
                var toolbar = new TopToolbar(AppFixture.Nav.CurrentPage);
                await Push(ViewFactory.CreatePage<CartViewModel, Page>(null, toolbar, new BottomBar()) as Page);
                Assert.IsType<CartPage>(AppFixture.Shown);
                Assert.Equal("CART", toolbar.TitleLabel.Text);
                // The cart page must host the very toolbar that was passed in, not a copy of it.
                Assert.Same(toolbar, AppFixture.Find<TopToolbar>(AppFixture.Shown));
                Assert.NotNull(AppFixture.Find<Label>(AppFixture.Shown, l => l.Text == "Coming Soon..."));
            }
            finally
            {
                await BackToMain();
            }
        }

        [Fact]
        public async Task FirstTimePicksFavouriteTagsAndSavesThemOnTheUser()
        {
            await AppFixture.UntilMainPage();
            try
            {
                await Push(ViewFactory.CreatePage<FirstTimePageViewModel, Page>() as Page);
                var page = (FirstTimePage)AppFixture.Shown;
                var grid = AppFixture.Find<GridViewExtended>(page);
                // The tags load asynchronously, so the taps below wait until at least two grid
                // cells exist.
                await AppFixture.Until(() => grid.Children.Count >= 2, "the tags");
                var titles = page.Descendants().OfType<Label>().Where(l => l.Text?.StartsWith("#") == true).Select(l => l.Text).ToArray();
                // Each shown label is "#" plus a tag id, in the same order as the view model's
                // Tags.
                Assert.Equal(((FirstTimePageViewModel)page.BindingContext).Tags.Select(t => "#" + t.Id), titles);

                AppFixture.Tap(grid.Children[0]);
                AppFixture.Tap(grid.Children[1]);
                // Tapping the second tag twice leaves it unselected, so the test expects the saved
                // tag list to be exactly { first tag's id }.
                AppFixture.Tap(grid.Children[1]);   // changed their mind
                var chosen = ((Tag)grid.Children[0].BindingContext).Id;
                AppFixture.Find<Button>(page, b => b.Text == "Done").SendClicked();
                await AppFixture.UntilMainPage();
                // Both the server's user document and the in-memory CURRENT_USER must end up
                // holding that one-element tag array, compared in order with SequenceEqual.
                await AppFixture.Until(() => app.Server.Documents("users").Any(u => (string)u["username"] == AppFixture.Username && u["tags"]?.ToObject<string[]>().SequenceEqual(new[] { chosen }) == true)
                    && IxrirexConstants.CURRENT_USER.Tags?.SequenceEqual(new[] { chosen }) == true, "the tag saved on the user");
            }
            finally
            {
                await BackToMain();
            }
        }

        [Fact]
        public async Task DrawerMenuOpensContactUsAndTheOwnProfile()
        {
            await AppFixture.UntilMainPage();
            var main = (IxrirexMainPage)AppFixture.Nav.CurrentPage;
            try
            {
                // eleven tracks of my own, dated back (everyone's newest stay as they were)
                for (var i = 0; i < 11; i++)
                    await app.Post("/media", new JObject { ["_id"] = (await app.CreateTrack(IxrirexConstants.USER_ID, "Mine " + i + Guid.NewGuid().ToString("N")))["_id"], ["createdDate"] = 946684800000 + i });
                // The 11th newest of all the user's own tracks (index 10), including any made by
                // earlier tests; the profile loads ten, so this one falls just past its last
                // loaded row.
                var eleventh = app.Server.Documents("media").Where(m => (string)m["createdBy"] == IxrirexConstants.USER_ID).OrderByDescending(m => (long)m["createdDate"]).ElementAt(10);
                main.IsPresented = true;
                var menu = (MenuPage)main.Master;
                Assert.Equal(new[] { "Profile", "Contact Us", "Sign-Out" }, menu.MenuFooter.ItemsSource.Cast<IxrirexMenuItem>().Select(m => m.Title));

                // Index 1 of the footer is "Contact Us", given the order asserted just above.
                menu.MenuFooter.SelectedItem = menu.MenuFooter.ItemsSource.Cast<IxrirexMenuItem>().ElementAt(1);
                await AppFixture.Until(() => AppFixture.Shown is ContactUsPage, "Contact Us");
                // Choosing an item must also close the drawer and clear the selection, so the same
                // item can be chosen again later.
                Assert.False(main.IsPresented);
                Assert.Null(menu.MenuFooter.SelectedItem);
                await AppFixture.Nav.PopAsync();

                main.IsPresented = true;
                // Tapping the user's name in the menu opens the profile, and UntilProfileLoaded
                // waits for its load event so that no late load reaches a later test.
                await UntilProfileLoaded(() => AppFixture.Tap(AppFixture.Find<LabelButton>(menu)));   // the user's name
                Assert.NotNull(AppFixture.Find<Button>(AppFixture.Shown, b => b.Text == "Edit Profile"));
                // Opening the own profile leaves REMOTE_USER_ID empty; an empty value is what
                // marks the profile as the own one, with its Edit Profile button.
                Assert.Equal("", IxrirexConstants.REMOTE_USER_ID);

                // my profile shows my ten newest: from the ninth, NEXT on the player plays the tenth, then (past the last loaded) the eleventh
                var profile = AppFixture.Shown;
                var tracks = AppFixture.Find<IxrirexListView>(profile);
                await AppFixture.Until(() => tracks.TemplatedItems.Count == 10, "my ten newest tracks");
                tracks.NotifyRowTapped(8);
                // Row 8 is the ninth track, so its title must become the playing one.
                await AppFixture.Until(() => AppFixture.Playing(((Media)tracks.TemplatedItems[8].BindingContext).Title), "the ninth playing");
                var tenth = ((Media)tracks.TemplatedItems[9].BindingContext).Title;
                // The now-playing banner on the profile opens the full player page.
                AppFixture.Tap(AppFixture.Find<StackLayoutButton>(AppFixture.Find<NowPlayingBanner>(profile)));
                await AppFixture.Until(() => AppFixture.Nav.CurrentPage is NowPlayingPage, "the player");
                // The fast-forward image is matched by its file name, and the button is further
                // filtered to zero rotation.
                var next = AppFixture.Find<SvgCachedImageButton>(AppFixture.Nav.CurrentPage, b => b.Rotation == 0 && AppFixture.File(b.Source) == IxrirexConstants.REWIND_FAST_FORWARD_TRACK);
                AppFixture.Tap(next);
                // Going from row 8 to row 9 leaves rows 0 to 8 behind, which is why the history
                // must hold exactly nine items.
                await AppFixture.Until(() => AppFixture.Playing(tenth) && IxrirexConstants.HISTORY_SECTION.Count == 9, "the tenth playing, the nine before it in the queue's history");
                AppFixture.Tap(next);
                // The second NEXT goes past the ten loaded rows, so the queue has to fetch the
                // 11th newest track chosen above.
                await AppFixture.Until(() => AppFixture.Playing((string)eleventh["title"]), "the eleventh playing");
            }
            finally
            {
                main.IsPresented = false;
                await CrossMediaManager.Current.Stop();
                await BackToMain();
            }
        }

        [Fact]
        public async Task PhoneSignUpTextsACodeAndVerifiesIt()
        {
            await AppFixture.UntilMainPage();
            await UntilHomeLoadedTheUser();
            var user = IxrirexConstants.CURRENT_USER;
            var phone = user.Phone;
            // Reads the verification code that the server stored on the current user's document,
            // that is, the code that would have been texted.
            string Texted() => (string)app.Server.Documents("users").Single(u => (string)u["_id"] == IxrirexConstants.USER_ID)["code"];
            try
            {
                // Clearing the cached "phone-validated" flag makes the sign-up flow treat the
                // phone as not yet validated.
                await BlobCache.UserAccount.InvalidateObject<bool>("phone-validated");
                await Push(ViewFactory.CreatePage<SignUpPhoneNoPageViewModel, Page>() as Page);
                var page = AppFixture.Shown;
                var send = AppFixture.Find<CustomButton>(page, b => b.Text == "Send Code");
                AppFixture.Find<CustomEntry>(page).Text = "";
                await AppFixture.Until(() => !((SignUpPhoneNoPageViewModel)page.BindingContext).IsNexButtontActive, "no number");
                // Counting the dialogs first lets Skip(dialogs).Single() check that exactly one
                // new dialog appeared after the click.
                var dialogs = Acr.UserDialogs.UserDialogs.Shown.Count;
                send.SendClicked();
                Assert.Equal("Phone Number is required", Acr.UserDialogs.UserDialogs.Shown.Skip(dialogs).Single().Message);

                // Random.Next has an exclusive upper bound, so the suffix runs from 1000000 to
                // 9999998, always seven digits, giving a ten-digit number that starts with 555.
                var number = "555" + new Random().Next(1000000, 9999999);
                AppFixture.Find<CustomEntry>(page).Text = number;
                await AppFixture.Until(() => ((SignUpPhoneNoPageViewModel)page.BindingContext).IsNexButtontActive, "the number accepted");
                send.SendClicked();
                await AppFixture.Until(() => AppFixture.Shown is SignUpPhonoNoVerificationPage, "the verification step");

                var verify = AppFixture.Shown;
                var code = AppFixture.Find<CustomEntry>(verify);
                // The code is only known once the view model's user holds one, so the test waits
                // for that before typing anything.
                await AppFixture.Until(() => ((SignUpPhonoNoVerificationPageViewModel)verify.BindingContext).CurrentUser?.Code != null, "the texted code kept on the user");
                // The wrong code is picked to differ from the stored one: "111111" if the stored
                // code is "000000", otherwise "000000".
                var wrong = Texted() == "000000" ? "111111" : "000000";
                code.Text = wrong;
                // The Verify button is enabled only once six digits are entered, so the test waits
                // for the flag before clicking.
                await AppFixture.Until(() => ((SignUpPhonoNoVerificationPageViewModel)verify.BindingContext).IsNexButtontActive, "six digits accepted");
                dialogs = Acr.UserDialogs.UserDialogs.Shown.Count;
                AppFixture.Find<CustomButton>(verify, b => b.Text == "Verify").SendClicked();
                Assert.Equal("Invalid Code", Acr.UserDialogs.UserDialogs.Shown.Skip(dialogs).Single().Message);

                AppFixture.Find<XLabs.Forms.Controls.ExtendedButton>(verify, b => b.Text == "Resend Code").SendClicked();
                // Last() is used here because the re-send reports its result asynchronously.
                await AppFixture.Until(() => Acr.UserDialogs.UserDialogs.Shown.Last().Message == "Code has been re-sent", "the code re-sent");
                code.Text = Texted();
                AppFixture.Find<CustomButton>(verify, b => b.Text == "Verify").SendClicked();
                await AppFixture.Until(() => AppFixture.Shown is SignUpProfileImagePage, "the profile photo step");

                // the photo step done, the validated phone is remembered: QuickLunch shows its own tabs, not the sign-up step
                AppFixture.Tap(((SignUpProfileImagePage)AppFixture.Shown).DoneLabel);
                await AppFixture.Until(() => AppFixture.Shown is SignUpFollowProducersPage, "the producers step");
                // QuickLunch is pushed inside the wrapper, so the MessagingCenter subscriptions
                // its pages add are taken out again after the block.
                await WithoutTheSubscriptionsItLeaves(async () =>
                {
                    // Removing the "mylikes" key lets the wait below detect when QuickLunch has
                    // written it again.
                    await BlobCache.UserAccount.InvalidateObject<bool>("mylikes");
                    var quick = ViewFactory.CreatePage<QuickLunchViewModel, Page>(null, new TopToolbar(AppFixture.Nav.CurrentPage), new BottomBar()) as Page;
                    await Push(quick);
                    await AppFixture.Until(() => BlobCache.UserAccount.GetAllKeys().Wait().Contains("mylikes"), "QuickLunch's check of the playlists");
                    await Task.Delay(300);   // then its check of the phone (a read of the user)
                    // QuickLunch must still be on top, which means it did not send the
                    // now-validated phone back to the sign-up step.
                    Assert.Same(quick, AppFixture.Shown);
                });
            }
            finally
            {
                // The sign-up steps change the shared CURRENT_USER, so the phone number saved at
                // the start is put back.
                user.Phone = phone;
                await BackToMain();
            }
        }

        [Fact]
        public async Task SignUpCompleteStartsOverAtTheUsername()
        {
            await AppFixture.UntilMainPage();
            try
            {
                await Push(ViewFactory.CreatePage<SignUpCompletePageViewModel, Page>() as Page);
                Assert.NotNull(AppFixture.Find<Label>(AppFixture.Shown, l => l.Text == "Sign-up complete"));
                AppFixture.Tap(((SignUpCompletePage)AppFixture.Shown).StartOverCompleteLabel);
                // A stack of two (the main page plus the username step) means the complete page
                // was taken off rather than left underneath.
                await AppFixture.Until(() => AppFixture.Shown is SignUpUserNamePage && AppFixture.Nav.Navigation.NavigationStack.Count == 2, "the username step over the main page");
            }
            finally
            {
                await BackToMain();
            }
        }

        [Fact]
        public async Task OldHomeFeedListsTheNewestTracksAndPlaysATappedOne()
        {
            await AppFixture.UntilMainPage();
            // The bar is created outside the try block so the finally block can reset its page
            // index.
            var bar = new BottomBar();
            await WithoutTheSubscriptionsItLeaves(async () =>
            {
                try
                {
                    // Ten hex characters of a fresh GUID keep these titles apart from tracks made
                    // by other runs on the same server.
                    var unique = Guid.NewGuid().ToString("N").Substring(0, 10);
                    var older = await app.CreateTrack(IxrirexConstants.USER_ID, "Older " + unique);
                    await app.CreateTrack(IxrirexConstants.USER_ID, "Newer " + unique);
                    var toolbar = new TopToolbar(AppFixture.Nav.CurrentPage);
                    await Push(ViewFactory.CreatePage<HomeViewModel, Page>(null, toolbar, bar) as Page);
                    Assert.Equal("Instrumental.ly", toolbar.TitleLabel.Text);
                    var feed = AppFixture.Find<IxrirexListView>(AppFixture.Shown);
                    string[] Titles() => feed.TemplatedItems.Select(c => ((FeedItem)c.BindingContext).TrackTitle).ToArray();
                    // Only the first two rows are compared, and "Newer" must come before "Older"
                    // because it was created second.
                    await AppFixture.Until(() => Titles().Take(2).SequenceEqual(new[] { "Newer " + unique, "Older " + unique }), "the two tracks, newest first");
                    // Row 1's buttons must include one whose text is the older track's title.
                    Assert.Contains("Older " + unique, feed.TemplatedItems[1].Descendants().OfType<Button>().Select(b => b.Text));
                    Assert.True(AppFixture.Collected(() => feed.ItemTemplate.CreateContent()), "a feed cell let go is collected");

                    // Stopping first means that a Playing status seen later can only come from the
                    // tap.
                    await CrossMediaManager.Current.Stop();
                    feed.NotifyRowTapped(1);
                    await AppFixture.Until(() => CrossMediaManager.Current.Status == MediaPlayerStatus.Playing && IxrirexConstants.NOW_PLAYING?.TrackTitle == "Older " + unique, "the tapped track playing");
                    // The play is recorded as a "plays" document whose mediaid is the tapped
                    // track's id.
                    await AppFixture.Until(() => app.Server.Documents("plays").Any(p => (string)p["mediaid"] == (string)older["_id"]), "the play counted");
                }
                finally
                {
                    // Restored before leaving the wrapper, together with stopping the player.
                    bar.CurrentPageIndex = Pages.SEARCH;
                    await CrossMediaManager.Current.Stop();
                    await BackToMain();
                }
            });
        }

        [Fact]
        public async Task QuickLaunchSendsAnUnvalidatedPhoneToSignUpThenOffersTagsAndProducers()
        {
            await AppFixture.UntilMainPage();
            await WithoutTheSubscriptionsItLeaves(async () =>
            {
                try
                {
                    await BlobCache.UserAccount.InvalidateObject<bool>("phone-validated");
                    var unique = Guid.NewGuid().ToString("N").Substring(0, 10);
                    // The user is posted before QuickLunch loads its producers, so the producer
                    // list has at least one entry besides the current user.
                    await app.Post("/users", new JObject { ["username"] = "quick" + unique, ["password"] = "secret", ["nickname"] = "quick" + unique });   // a producer to list

                    var page = ViewFactory.CreatePage<QuickLunchViewModel, Page>(null, new TopToolbar(AppFixture.Nav.CurrentPage), new BottomBar()) as Page;
                    // Pushed directly rather than through Push, because the next wait expects the
                    // sign-up step to be on top instead of this page.
                    await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(page);
                    await AppFixture.Until(() => AppFixture.Shown is SignUpUserNamePage, "the sign-up step");
                    // QuickLunch also saves the user with "welcome" set to true, and the test
                    // waits for that document on the server.
                    await AppFixture.Until(() => app.Server.Documents("users").Any(u => (string)u["_id"] == IxrirexConstants.USER_ID && (bool?)u["welcome"] == true), "the user saved as welcomed");
                    await BlobCache.UserAccount.InsertObject("phone-validated", true);   // the phone step done meanwhile
                    await AppFixture.Nav.PopAsync();
                    Assert.Same(page, AppFixture.Shown);

                    // The tab buttons are keyed by their trimmed text; ToDictionary throws if two
                    // buttons share a text.
                    var tabs = page.Descendants().OfType<XLabs.Forms.Controls.ExtendedButton>().ToDictionary(b => b.Text.Trim());
                    Assert.Equal(IxrirexConstants.IXRIREX_GREEN, tabs["CHANNELS"].TextColor);
                    tabs["TAGS"].SendClicked();
                    Assert.Equal(IxrirexConstants.IXRIREX_GREEN, tabs["TAGS"].TextColor);
                    // The selected tab's content is a CarouselPage, and the tags list is on its
                    // current page.
                    var tagsPage = AppFixture.Find<PageViewContainer>(page).Content is CarouselPage c ? c.CurrentPage : null;
                    var tags = AppFixture.Find<IxrirexListView>(tagsPage);
                    await AppFixture.Until(() => tags.TemplatedItems.Count >= 2, "the tags");
                    Tag sent = null;
                    // The handler is subscribed just around the tap, and the assertion runs right
                    // after it, so the message must be sent while NotifyRowTapped runs.
                    MessagingCenter.Subscribe<MessagingPage, Tag>(this, "ixrirex-tag-item", (sender, tag) => sent = tag);
                    tags.NotifyRowTapped(1);
                    MessagingCenter.Unsubscribe<MessagingPage, Tag>(this, "ixrirex-tag-item");
                    Assert.Equal(((Tag)tags.TemplatedItems[1].BindingContext).Id, sent?.Id);
                    // Tapping a tag also switches what is playing to a tag playlist.
                    Assert.Equal(NowPlayingType.Tag, IxrirexConstants.CURRENT_PLAYING_TYPE);

                    tabs["PRODUCERS"].SendClicked();
                    var users = AppFixture.Find<IxrirexListView>(((CarouselPage)AppFixture.Find<PageViewContainer>(page).Content).CurrentPage);
                    // The index of the first listed user who is not the current user, or -1 while
                    // the list holds none.
                    int Other() => users.TemplatedItems.ToList().FindIndex(cell => ((User)cell.BindingContext).Id != IxrirexConstants.USER_ID);
                    await AppFixture.Until(() => Other() >= 0, "the producers listed (the list is cached for 10 minutes)");
                    // The cell is read before the tap, so the nickname checked below belongs to
                    // the same row that was opened.
                    var other = (User)users.TemplatedItems[Other()].BindingContext;
                    await UntilProfileLoaded(() => users.NotifyRowTapped(Other()));
                    Assert.NotNull(AppFixture.Find<Label>(AppFixture.Shown, l => l.Text == other.NickName));
                }
                finally
                {
                    await BackToMain();
                }
            });
        }

        [Fact]
        public async Task OldRecorderCountsDownPlaysTheTrackWhileRecordingAndStops()
        {
            await AppFixture.UntilMainPage();
            // NOW_PLAYING and PLAY_LIST are saved here and restored in finally, since the test
            // replaces both globals.
            var playing = IxrirexConstants.NOW_PLAYING;
            var list = IxrirexConstants.PLAY_LIST;
            try
            {
                var track = await app.CreateTrack(IxrirexConstants.USER_ID, "Recorded over " + Guid.NewGuid().ToString("N"));
                var media = await DependencyService.Get<IIxrirexRestClient>().GetMedia(new Media { Id = (string)track["_id"] });
                IxrirexConstants.NOW_PLAYING = media.ToFeedItem();   // the track last played
                // A one-item playlist holding just that track, so what the recorder plays can only
                // be this track.
                IxrirexConstants.PLAY_LIST = new System.Collections.ObjectModel.ObservableCollection<FeedItem> { IxrirexConstants.NOW_PLAYING };
                await CrossMediaManager.Current.Stop();

                var ui = SynchronizationContext.Current;   // pages are made on Android's UI thread, which has a context (this view model asks for it)
                // A plain context is installed only while the page is made and is restored
                // straight after, even if creation throws.
                SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
                Page page;
                try
                {
                    page = ViewFactory.CreatePage<RecordPageViewModel, Page>() as Page;
                }
                finally
                {
                    SynchronizationContext.SetSynchronizationContext(ui);
                }
                await Push(page);
                var camera = AppFixture.Find<IxrirexCameraView>(page);
                var record = AppFixture.Find<XLabs.Forms.Controls.ExtendedButton>(page, b => b.Text == "Record");
                record.SendClicked();
                // The 120-point label is the countdown, and it reads "3" straight after the click.
                Assert.Equal("3", AppFixture.Find<Label>(page, l => l.FontSize == 120).Text);
                await AppFixture.Until(() => camera.Recording && record.Text == "Save", "recording after the count down");
                await AppFixture.Until(() => CrossMediaManager.Current.Status == MediaPlayerStatus.Playing, "the track playing");
                // The player's current queue item must be the absolute streaming URL of
                // NOW_PLAYING, resolved the same way the app resolves it.
                Assert.Equal(await IxrirexConstants.ToAbsoluteStreamingUrl(IxrirexConstants.NOW_PLAYING.TrackStreamingUrl, DependencyService.Get<IIxrirexRestClient>()), CrossMediaManager.Current.MediaQueue.Current.Url);

                record.SendClicked();
                // Clicking "Save" stops recording at once and resets the button text, while
                // pausing the track is waited for.
                Assert.False(camera.Recording);
                Assert.Equal("Record", record.Text);
                await AppFixture.Until(() => CrossMediaManager.Current.Status == MediaPlayerStatus.Paused, "the track paused");
                record.SendClicked();   // recording again, then back while recording
                await AppFixture.Until(() => camera.Recording && record.Text == "Save", "recording again after the count down");
                AppFixture.Find<IxrirexIconButton>(page, b => b.Icon == "\uf129").SendClicked();   // back
                await AppFixture.UntilMainPage();
                // Leaving through back while recording must also stop the camera.
                Assert.False(camera.Recording);
            }
            finally
            {
                IxrirexConstants.NOW_PLAYING = playing;
                IxrirexConstants.PLAY_LIST = list;
                await CrossMediaManager.Current.Stop();
                await BackToMain();
            }
        }

        [Fact]
        public async Task RemoteProfileShowsTheUsersTracksFollowsAndPlaysThemShuffled()
        {
            await AppFixture.UntilMainPage();
            try
            {
                var unique = Guid.NewGuid().ToString("N").Substring(0, 10);
                // The new user's id comes from the server's reply to the post.
                var producer = (string)(await app.Post("/users", new JObject { ["username"] = "remote" + unique, ["password"] = "secret", ["nickname"] = "remote" + unique }))["_id"];
                await app.CreateTrack(producer, "Beta " + unique);
                // Alpha is created after Beta, so newest first gives Alpha then Beta, and A to Z
                // happens to give the same order.
                await app.CreateTrack(producer, "Alpha " + unique);
                // Set before the page is created, so the page loads this producer and not the
                // current user.
                IxrirexConstants.REMOTE_USER_ID = producer;
                await UntilProfileLoaded(() => IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(ViewFactory.CreatePage<ProfileRemotePageViewModel, Page>() as Page));
                var page = AppFixture.Shown;
                var tracks = AppFixture.Find<IxrirexListView>(page);
                string[] Titles() => tracks.TemplatedItems.Select(c => ((Media)c.BindingContext).Title).ToArray();
                await AppFixture.Until(() => Titles().SequenceEqual(new[] { "Alpha " + unique, "Beta " + unique }), "the user's tracks, newest first");
                Assert.NotNull(AppFixture.Find<Label>(page, l => l.Text == "remote" + unique));
                // The track count label shows "2", for the two tracks created above.
                Assert.NotNull(AppFixture.Find<Label>(page, l => l.Text == "2"));   // tracks

                var follow = AppFixture.Find<Button>(page, b => b.Text == "follow");
                follow.SendClicked();
                await AppFixture.Until(() => follow.Text == "following", "following");
                // Following stores a "follows" document from the current user to the producer with
                // status true.
                Assert.Contains(app.Server.Documents("follows"), f => (string)f["following"] == producer && (string)f["createdBy"] == IxrirexConstants.USER_ID && (bool)f["status"]);
                follow.SendClicked();   // the alert "Un-Follow?" answered OK
                await AppFixture.Until(() => follow.Text == "follow", "not following");
                // Unfollowing leaves a document with status false rather than removing it.
                Assert.Contains(app.Server.Documents("follows"), f => (string)f["following"] == producer && !(bool)f["status"]);

                AppFixture.Find<SegmentControl>(page).SendTapped(0);   // A - Z
                await AppFixture.Until(() => Titles().SequenceEqual(new[] { "Alpha " + unique, "Beta " + unique }), "the tracks again, A - Z");

                await CrossMediaManager.Current.Stop();
                AppFixture.Find<XLabs.Forms.Controls.ExtendedButton>(page, b => b.Text == "PLAY SHUFFLE").SendClicked();
                // Shuffle may pick either track, so only the shared suffix is checked.
                await AppFixture.Until(() => CrossMediaManager.Current.Status == MediaPlayerStatus.Playing && IxrirexConstants.NOW_PLAYING?.TrackTitle?.EndsWith(unique) == true, "one of the user's tracks playing");

                AppFixture.Find<IxrirexIconButton>(page, b => b.Icon == "\uf2ca").SendClicked();   // back
                await AppFixture.UntilMainPage();
            }
            finally
            {
                await CrossMediaManager.Current.Stop();
                await BackToMain();
            }
        }

        /// <summary>Opens ProfileRemotePage and waits until it has loaded its user's tracks: its appearing ends with its "remote-profile"
        /// screen event. (The page is cached: a load landing after the test would show in the next one.)</summary>
        static async Task UntilProfileLoaded(Action open)
        {
            var loaded = false;
            // A private object serves as the subscriber key, so only this subscription is removed
            // in finally.
            var watcher = new object();
            MessagingCenter.Subscribe<ApplicationMessagingPage, IxrirexMixEvent>(watcher, "mix-event", (sender, e) =>
                loaded |= e.Properties != null && e.Properties.TryGetValue("page", out var page) && (string)page == "remote-profile");
            try
            {
                open();
                await AppFixture.Until(() => loaded && AppFixture.Shown is ProfileRemotePage, "the profile loaded");
            }
            finally
            {
                // The subscription is removed even when the wait times out.
                MessagingCenter.Unsubscribe<ApplicationMessagingPage, IxrirexMixEvent>(watcher, "mix-event");
            }
        }

        /// <summary>The old HomePage (and the cells of its feed) subscribe, for as long as the app runs, to messages NewHomePage also handles
        /// ("goto-profile", "page-change", "player-event", ...). The app never creates them; after their test the subscriptions they added are
        /// taken out again, so that the other jobs find the app as it runs.</summary>
        static async Task WithoutTheSubscriptionsItLeaves(Func<Task> test)
        {
            // The private static subscription table of MessagingCenter, read by reflection; each
            // value is an IList of subscriptions.
            var all = (IDictionary)typeof(MessagingCenter).GetField("s_subscriptions", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Dictionary<object, object[]> before;
            lock (all)
                before = all.Keys.Cast<object>().ToDictionary(k => k, k => ((IList)all[k]).Cast<object>().ToArray());
            try
            {
                await test();
            }
            finally
            {
                lock (all)
                    foreach (var key in all.Keys.Cast<object>().ToList())
                        foreach (var added in ((IList)all[key]).Cast<object>().Except(before.TryGetValue(key, out var kept) ? kept : new object[0]).ToList())
                            ((IList)all[key]).Remove(added);
            }
        }

        /// <summary>Home loads the user again whenever it appears (NewHomePage.OnAppearing waits 100 ms, then ends with GetUser, which
        /// replaces CURRENT_USER); the sign-up steps share CURRENT_USER, so let Home appear and finish that load first (a change seen
        /// sooner than 100 ms after it appeared is an earlier load finishing).</summary>
        static async Task UntilHomeLoadedTheUser()
        {
            // Pushing and then popping a blank page makes Home appear again, which starts its
            // reload of the user.
            await Push(new ContentPage());
            // Timed from just before the pop, so it roughly marks when Home reappeared.
            var appeared = System.Diagnostics.Stopwatch.StartNew();
            await AppFixture.Nav.PopAsync();
            do
            {
                var seen = IxrirexConstants.CURRENT_USER;
                // Waits until CURRENT_USER points to a different object than the one seen at the
                // start of this pass.
                await AppFixture.Until(() => IxrirexConstants.CURRENT_USER != seen, "Home's load of the user");
            }
            while (appeared.ElapsedMilliseconds < 100);
        }

        /// <summary>Pushes a page on the app's navigation page, as the app's own code does.</summary>
        static async Task Push(Page page)
        {
            await IxrirexConstants.IXRIREX_NAV_PAGE.PushAsync(page);
            // Waits until the pushed page is the one shown, using the page's type name as the
            // wait's description.
            await AppFixture.Until(() => AppFixture.Shown == page, page.GetType().Name);
        }

        /// <summary>Pops popups, modals and pushed pages, back to the main page.</summary>
        static async Task BackToMain()
        {
            // Closes all popups, modals and pushed pages before waiting for the main page.
            await AppFixture.CloseAll();
            await AppFixture.UntilMainPage();
            // The wait needs the own user back in CURRENT_USER, not just any user.
            await AppFixture.Until(() => IxrirexConstants.CURRENT_USER?.Id == IxrirexConstants.USER_ID, "the own user loaded again");   // a remote profile loads its user into CURRENT_USER
            IxrirexConstants.REMOTE_USER_ID = "";   // as the avatar button leaves it (a remote profile, or a notification, sets it)
        }
    }
}
