/*
 * End-to-end tests drive the shared running app through its browse, search and playback screens.
 * Each test first waits, through Start, for the main page with Home's first playlist check done.
 * It then seeds users, beats and songs by posting straight to the backend, works the pages by
 * taps, clicks, pulls and typed text, and polls with AppFixture.Until until the screen or the
 * backend's stored documents show the expected state. The app, its caches, the player and the
 * backend data outlive each test, so every test undoes in its finally block what it changed
 * (follows, repeat, playback, search mode, Home's tab) and ends with Reset.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using IXRIREX.Droid;
using Newtonsoft.Json.Linq;
using Plugin.MediaManager;
using Plugin.MediaManager.Abstractions.Enums;
using Rg.Plugins.Popup.Services;
using TwinTechs.Controls;
using Xamarin.Forms;
using XLabs.Forms.Mvvm;
using Xunit;

namespace IXRIREX.Tests
{
    /// <summary>Browse, search and play.</summary>
    [Collection("app")]
    public class BrowseTests
    {
        /// <summary>
        /// The collection's one fixture, the same instance for every test here; it gives direct
        /// posts to the backend and reads of its stored documents.
        /// </summary>
        readonly AppFixture app;

        /// <summary>
        /// xUnit builds a new BrowseTests for each test but passes in the same fixture each time.
        /// </summary>
        public BrowseTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public async Task HomeBeatsFeedShowsTheTenNewestBeatsAndOpensOne()
        {
            // Every test starts from the main page with nothing pushed, so it does not depend on
            // where the last test left the app.
            await Start();
            // Unique is the same for the whole run, so each test uses its own name prefix ("j10",
            // "j11", ...) to keep the usernames apart.
            var producer = await NewUser("j10producer");
            // Eleven titles, "J10 beat 1" to "J10 beat 11", one more than the ten rows the feed is
            // expected to hold.
            var titles = Enumerable.Range(1, 11).Select(i => "J10 beat " + i).ToArray();
            foreach (var title in titles)
                await NewBeat(producer, title);
            // The follow comes before the list is pulled, so the refreshed Home feed includes this
            // producer's beats.
            await Follow(producer, true);
            try
            {
                var list = await HomeBeats();
                // Exactly ten rows, all of them this producer's: which one of the eleven is left
                // out is not checked, since beats made in the same moment have no order.
                await AppFixture.Until(() => Titles(list).Count == 10 && Titles(list).All(titles.Contains), "ten of the eleven newest beats");
                var cell = (BeatsPageViewCell)list.TemplatedItems[0];
                // A fresh beat's cell shows its title, the producer's nickname (name plus Unique,
                // as NewUser sets it) and "0" likes.
                Assert.Equal(new[] { Title(list, 0), "j10producer" + Unique, "0" }, new[] { cell.NameLabel.Text, cell.SubNameLabel.Text, cell.LikesLabel.Text });
                list.NotifyRowTapped(0);
                await AppFixture.Until(() => AppFixture.Nav.CurrentPage is BeatsDetailPage, "the beat's details");
            }
            finally
            {
                // Unfollowed again; otherwise this producer's beats would stay in the fixture
                // user's feed for the tests that run after this one.
                await Follow(producer, false);
                await Reset();
            }
        }

        [Fact]
        public async Task HomeSongsTabListsSongs()
        {
            await Start();
            var artist = await NewUser("j11artist");
            var beat = await NewBeat(await NewUser("j11producer"), "J11 beat");
            await NewSong(artist, beat, "J11 first song");
            await NewSong(artist, beat, "J11 second song");
            try
            {
                // The "Songs" button moves Home's carousel to its songs page, which becomes the
                // carousel's CurrentPage.
                AppFixture.Find<Button>(Home, b => b.Text == "Songs").SendClicked();
                var songs = (NewHomePageUserVideosPage)((CarouselPage)Home.page.Content).CurrentPage;
                var list = AppFixture.Find<IxrirexListView>(songs);
                // The pull waits until the tab's first load has finished.
                await AppFixture.Until(() => !((ViewModel)songs.BindingContext).IsBusy, "the tab's first load");
                AppFixture.Pull(list);
                // Newest compares sorted titles, so the check holds whichever of the two songs
                // lands on top.
                await AppFixture.Until(() => Newest(list, "J11 first song", "J11 second song"), "the newest songs on top");
                var cell = (SongsViewCell)Row(list, "J11 first song");
                // A new song shows its title, "0" plays and a like button whose text is "0".
                Assert.Equal(new[] { "J11 first song", "0", "0" }, new[] { cell.TitleLabel.Text, cell.PlaysLabel.Text, cell.LikeButton.Text });
                // The cell's View Beat button opens the details of the beat the song was recorded
                // over.
                cell.ViewBeatButton.SendClicked();
                await AppFixture.Until(() => AppFixture.Nav.CurrentPage is BeatsDetailPage, "the song's beat");
            }
            finally
            {
                // Home goes back to its Beats page, because HomeBeats and other tests read the
                // carousel's CurrentPage as the beats list.
                AppFixture.Find<Button>(Home, b => b.Text == "Beats").SendClicked();
                await Reset();
            }
        }

        [Fact]
        public async Task WhatsNewPopupUntilGotItAndOneMyLikesPlaylist()
        {
            await Start();
            // the phone last ran an older version
            var myLikes = MyLikes().Length;
            Assert.True(myLikes > 0);
            // Version "0" differs from IxrirexConstants.VERSION, which makes Home show the updates
            // popup again.
            await BlobCache.UserAccount.InsertObject("version", "0");
            // With "mylikes" gone from the cache, its coming back marks Home's next look at the
            // playlists.
            await BlobCache.UserAccount.Invalidate("mylikes");
            try
            {
                // Leaving Home and coming back makes Home appear again, which is when it checks
                // the stored version.
                SwitchTab(Pages.SEARCH);
                SwitchTab(Pages.HOME);
                await AppFixture.Until(() => PopupNavigation.PopupStack.Count == 1, "the updates popup");
                var popup = PopupNavigation.PopupStack[0];
                var updates = AppFixture.Find<ListView>(popup);
                // The popup's list holds Update items; the first row's message is checked.
                Assert.Equal("Record songs and videos over any beat", ((Update)updates.TemplatedItems[0].BindingContext).Message);
                AppFixture.Find<Button>(popup, b => b.Text == "GOT IT").SendClicked();
                await AppFixture.Until(() => PopupNavigation.PopupStack.Count == 0, "the popup closed");
                // GOT IT stores the current version, so the popup will not open again on the next
                // visit to Home.
                Assert.Equal(IxrirexConstants.VERSION, await BlobCache.UserAccount.GetObject<string>("version"));
                await AppFixture.Until(() => Cached("mylikes"), "the playlists checked again");
                // The count is unchanged: the second check found the existing My Likes and made no
                // new one.
                Assert.Equal(myLikes, MyLikes().Length);
            }
            finally
            {
                await Reset();
            }
        }

        [Fact]
        public async Task SearchListsBeatsTagsAndUsersAndOpensABeat()
        {
            await Start();
            // One word shared by the producer's name, both titles and the tag, so a single search
            // returns all four kinds of result.
            var word = "zq" + Unique;
            var producer = await NewUser(word + "maker");
            await NewBeat(producer, word + " night ride", word + "tag");
            await NewBeat(producer, word + " day ride");
            try
            {
                var results = await Searched(word);
                // Typing switches the search page's content to its extended layout.
                Assert.Same(Search.ExtendedSearchLayout, Search.Content);
                // Four rows: the two beats (Media), the producer (User, whose name holds the word)
                // and the tag on the night beat (Tag).
                await AppFixture.Until(() => results.TemplatedItems.Count == 4, "two beats, a user and a tag");
                var shown = results.TemplatedItems.Select(c => c.BindingContext).ToList();
                // Beat titles are sorted before comparing, since the two beats were made in the
                // same moment.
                Assert.Equal(new[] { word + " day ride", word + " night ride" }, shown.OfType<Media>().Select(m => m.Title).OrderBy(t => t));
                Assert.Equal(word + "maker" + Unique, shown.OfType<User>().Single().NickName);
                Assert.Equal(word + "tag", shown.OfType<Tag>().Single().Id);
                // Titles yields null for the user and tag rows, so IndexOf finds the night beat's
                // row wherever it lands.
                results.NotifyRowTapped(Titles(results).IndexOf(word + " night ride"));
                await AppFixture.Until(() => AppFixture.Nav.CurrentPage is BeatsDetailPage, "the beat's details");
                Assert.Equal(word + " night ride", ((BeatsDetailViewModel)AppFixture.Nav.CurrentPage.BindingContext).Item.TrackTitle);
            }
            finally
            {
                // Details popped, then the extended search cancelled, so the Search tab is back in
                // its plain layout for later tests.
                await AppFixture.Nav.PopToRootAsync();
                CancelSearch();
                await Reset();
            }
        }

        [Fact]
        public async Task SearchTilesOpenHotBeatsTopSongsProducersAndArtists()
        {
            await Start();
            var producer = await NewUser("j14producer");
            var hot = await NewBeat(producer, "J14 hottest");
            var warm = await NewBeat(producer, "J14 warm");
            // Three plays of the hot beat and two of the warm one, so Hot Beats is expected to
            // rank the hot beat above the warm.
            foreach (var beat in new[] { hot, hot, hot, warm, warm })
                await app.Post("/play", new JObject { ["mediaid"] = beat, ["userid"] = producer });
            await NewSong(producer, warm, "J14 older song");
            await NewSong(producer, warm, "J14 newest song");
            try
            {
                // these screens load their list once and are kept (ViewFactory's cache): start them empty, as after a fresh start
                ((HotBeatViewModel)((Page)ViewFactory.CreatePage<HotBeatViewModel, Page>()).BindingContext).Beats.Clear();
                ((TopSongViewModel)((Page)ViewFactory.CreatePage<TopSongViewModel, Page>()).BindingContext).Songs.Clear();
                ((ProducerViewModel)((Page)ViewFactory.CreatePage<ProducerViewModel, Page>()).BindingContext).Producers.Clear();
                // The tiles live on the Search tab's plain layout, so any open extended search is
                // cancelled first.
                SwitchTab(Pages.SEARCH);
                CancelSearch();
                var lists = new System.Collections.Generic.Dictionary<string, object[]>();
                foreach (var tile in new[] { "hotbeats", "topsongs", "producers", "artists" })
                {
                    // Each tile is a StackLayout found by its ClassId; tapping it fires its tap
                    // recognizers and pushes that tile's page.
                    AppFixture.Tap(AppFixture.Find<StackLayout>(Search, l => l.ClassId == tile));
                    // A page pushed above the root whose view model is no longer busy means that
                    // tile's list has loaded.
                    await AppFixture.Until(() => AppFixture.Nav.CurrentPage is BaseView page && page != AppFixture.Nav.RootPage && page.BindingContext is ViewModel vm && !vm.IsBusy, tile);
                    var list = AppFixture.Find<IxrirexListView>(AppFixture.Nav.CurrentPage);
                    // The rows are copied out before the page is popped, so later tiles do not
                    // change what is checked.
                    lists[tile] = list.TemplatedItems.Select(c => c.BindingContext).ToArray();
                    // Popped back to Search so the next tile can be tapped.
                    await AppFixture.Nav.PopAsync();
                }
                var beats = lists["hotbeats"].Cast<FeedItem>().Select(b => b.TrackTitle).ToList();
                // If either title were missing, IndexOf would give -1 and the check would fail:
                // the hot beat must be present and above the warm one.
                Assert.True(beats.IndexOf("J14 hottest") >= 0 && beats.IndexOf("J14 hottest") < beats.IndexOf("J14 warm"));
                // The two newest songs lead Top Songs; sorted because they were made in the same
                // moment.
                Assert.Equal(new[] { "J14 newest song", "J14 older song" }, lists["topsongs"].Cast<Song>().Take(2).Select(song => song.Title).OrderBy(t => t));
                Assert.Contains(lists["producers"].Cast<User>(), u => u.Id == producer);
                // The Artists tile is expected to load with no rows.
                Assert.Empty(lists["artists"]);
            }
            finally
            {
                await Reset();
            }
        }

        [Fact]
        public async Task SearchedTagOpensItsBeats()
        {
            await Start();
            // The tag carries Unique, so only beats and songs made in this test have it.
            var tag = "j15tag" + Unique;
            var producer = await NewUser("j15producer");
            // Two beats and one song carry the tag (the second beat also carries "other"); the
            // last beat carries none and must not be listed.
            var tagged = await NewBeat(producer, "J15 tagged one", tag);
            await NewSong(producer, tagged, "J15 tagged song", tag);
            await NewBeat(producer, "J15 tagged two", tag, "other");
            await NewBeat(producer, "J15 untagged");
            try
            {
                var results = await Searched(tag);
                await AppFixture.Until(() => results.TemplatedItems.Any(c => c.BindingContext is Tag), "the tag");
                // The tag's row is found by its binding context, whatever place the search gives
                // it.
                results.NotifyRowTapped(results.TemplatedItems.ToList().FindIndex(c => c.BindingContext is Tag));
                await AppFixture.Until(() => AppFixture.Nav.CurrentPage is HashTagBeatsPage, "the tag's page");
                var page = (HashTagBeatsPage)AppFixture.Nav.CurrentPage;
                // The page shows the tag after a '#', which is trimmed before comparing.
                Assert.Equal(tag, page.NameLabel.Text.TrimStart('#'));
                // The tag page keeps a carousel inside a PageViewContainer; its current page
                // starts on the beats list.
                var beats = AppFixture.Find<IxrirexListView>(((CarouselPage)AppFixture.Find<PageViewContainer>(page).Content).CurrentPage);
                // Exactly two rows: the untagged beat is left out.
                await AppFixture.Until(() => beats.TemplatedItems.Count == 2, "the tag's two beats");
                Assert.True(Newest(beats, "J15 tagged one", "J15 tagged two"));

                beats.NotifyRowTapped(0);   // a beat's details, then back to the tag's Songs
                await AppFixture.Until(() => AppFixture.Nav.CurrentPage is BeatsDetailPage, "the beat's details");
                await AppFixture.Nav.PopAsync();
                AppFixture.Find<Button>(page, b => b.Text == "Songs").SendClicked();
                // The list is looked up again, since after the Songs button the carousel's current
                // page is a different one.
                var songs = AppFixture.Find<IxrirexListView>(((CarouselPage)AppFixture.Find<PageViewContainer>(page).Content).CurrentPage);
                await AppFixture.Until(() => Titles(songs).SequenceEqual(new[] { "J15 tagged song" }), "the tag's song");
            }
            finally
            {
                await AppFixture.Nav.PopToRootAsync();
                CancelSearch();
                await Reset();
            }
        }

        [Fact]
        public async Task ChannelOpensItsGenreBeats()
        {
            await Start();
            var producer = await NewUser("j16producer");
            foreach (var title in new[] { "J16 hip hop one", "J16 hip hop two" })
                await Set(await NewBeat(producer, title), new JObject { ["channels"] = new JArray("Hip Hop") });
            await NewBeat(producer, "J16 no channel");
            try
            {
                SwitchTab(Pages.SEARCH);
                CancelSearch();
                // Three channels are expected from the backend.
                await AppFixture.Until(() => Search.ChannelsListLayout.Children.Count == 3, "the channels");
                var hipHop = Search.ChannelsListLayout.Children.First(v => ((Channel)v.BindingContext).Master == "Hip Hop");
                // The tap recognizer sits on the CustomFrame inside the channel's view, not on the
                // view itself.
                AppFixture.Tap(AppFixture.Find<CustomFrame>(hipHop));
                await AppFixture.Until(() => AppFixture.Nav.CurrentPage is GenrePage, "the genre page");
                var genre = AppFixture.Nav.CurrentPage;
                Assert.NotNull(AppFixture.Find<Label>(genre, l => l.Text == "Hip Hop"));
                var beats = AppFixture.Find<IxrirexListView>(((CarouselPage)AppFixture.Find<PageViewContainer>(genre).Content).CurrentPage);
                // At least two, since other Hip Hop beats can be in the list as well.
                await AppFixture.Until(() => beats.TemplatedItems.Count >= 2, "the channel's beats");
                Assert.True(Newest(beats, "J16 hip hop one", "J16 hip hop two"));
                Assert.DoesNotContain("J16 no channel", Titles(beats));
                // the channels page, which nothing navigates to, lists the same channels
                await AppFixture.Nav.PushAsync(ViewFactory.CreatePage<ChannelViewModel, Page>() as Page);
                var channels = AppFixture.Find<ListView>(AppFixture.Nav.CurrentPage);
                await AppFixture.Until(() => channels.TemplatedItems.Count == 3, "the channels page");
                Assert.Equal("Hip Hop", ((ChannelListViewCell)channels.TemplatedItems[0]).NameLabel.Text);
            }
            finally
            {
                // Reset pops the channels and genre pages.
                await Reset();
            }
        }

        [Fact]
        public async Task BeatDetailsShowItsSongsPlayAndBuyNow()
        {
            await Start();
            var word = "j17" + Unique;
            var producer = await NewUser("j17producer");
            var beat = await NewBeat(producer, word);
            // Set posts with the beat's _id, giving it a store link that has a scheme.
            await Set(beat, new JObject { ["buyiturl"] = "https://shop.example/" + word });
            await NewSong(producer, beat, "J17 first song");
            await NewSong(producer, beat, "J17 second song");
            var bare = "j17bare" + Unique;
            await Set(await NewBeat(producer, bare), new JObject { ["buyiturl"] = "shop.example/" + bare });   // its producer typed no scheme
            // The shared player; it is paused in finally so playback does not carry into the next
            // test.
            var player = CrossMediaManager.Current;
            try
            {
                var results = await Searched(word);
                await AppFixture.Until(() => results.TemplatedItems.Any(c => c.BindingContext is Media), "the beat");
                results.NotifyRowTapped(0);
                await AppFixture.Until(() => AppFixture.Nav.CurrentPage is BeatsDetailPage, "the beat's details");
                var details = (BeatsDetailPage)AppFixture.Nav.CurrentPage;
                // The sub label shows the producer's nickname after an '@'.
                Assert.Equal(new[] { word, "@j17producer" + Unique }, new[] { details.NameLabel.Text, details.NameSubLabel.Text });
                var songs = AppFixture.Find<IxrirexListView>(((CarouselPage)AppFixture.Find<PageViewContainer>(details).Content).CurrentPage);
                await AppFixture.Until(() => songs.TemplatedItems.Count == 2, "the beat's songs");
                Assert.True(Newest(songs, "J17 first song", "J17 second song"));
                AppFixture.Find<Button>(details, b => b.Text == "Buy Now").SendClicked();
                // OpenedUris records each link the app opens; the stored link is opened as it was
                // saved.
                Assert.Equal("https://shop.example/" + word, Xamarin.Forms.Internals.FormsHost.OpenedUris.Last().ToString());
                AppFixture.Tap(details.PlayPauseImage);
                // ToOriginalStreamingUrl turns the player's current URL back into the track's
                // streaming URL, so the two can be compared.
                await AppFixture.Until(() => player.Status == MediaPlayerStatus.Playing && IxrirexConstants.ToOriginalStreamingUrl(player.MediaQueue.Current.Url) == ((BeatsDetailViewModel)details.BindingContext).Item.TrackStreamingUrl, "the beat playing");

                await AppFixture.Nav.PopAsync();
                AppFixture.Find<Button>(await OpenedBeat(bare), b => b.Text == "Buy Now").SendClicked();   // a link without a scheme: no page to open, and no crash
            }
            finally
            {
                await player.Pause();
                await Reset();
            }
        }

        [Fact]
        public async Task SongDetailsShowTheSongAndViewBeat()
        {
            await Start();
            var beat = "j18" + Unique;
            await NewBeat(await NewUser("j18producer"), beat);
            var player = CrossMediaManager.Current;
            try
            {
                // nothing navigates to the song details: pushed as the app pushes its pages
                await AppFixture.Nav.PushAsync(ViewFactory.CreatePage<SongDetailViewModel, Page>() as Page);
                var details = (SongsDetailPage)AppFixture.Nav.CurrentPage;
                // Given no song, the page shows these fixed title and artist texts.
                Assert.Equal(new[] { "CHIRPIN", "@sample_artist" }, new[] { details.NameLabel.Text, details.NameSubLabel.Text });
                AppFixture.Find<Button>(details, b => b.Text == "View Beat").SendClicked();
                // View Beat pushes a beat's details above the song details.
                await AppFixture.Until(() => AppFixture.Nav.CurrentPage is BeatsDetailPage, "the beat's details");
                // the song details left behind: the mini player pauses a beat and plays it again
                await Reset();
                // The beat is found by its unique title, its details opened, and its play image
                // tapped.
                AppFixture.Tap((await OpenedBeat(beat)).PlayPauseImage);
                await AppFixture.Until(() => AppFixture.Playing(beat), "the beat playing");
                // Back on the main page, where the mini player banner sits on the tab page.
                await Reset();
                var banner = AppFixture.Find<NowPlayingBanner>(Tabs);
                // The banner's button is found by the image file it shows: the pause icon while a
                // track plays.
                AppFixture.Tap(AppFixture.Find<SvgCachedImageButton>(banner, b => AppFixture.File(b.Source) == IxrirexConstants.PAUSE_FILL_CIRCLE));
                await AppFixture.Until(() => player.Status == MediaPlayerStatus.Paused, "the beat paused from the mini player");
                // Once paused, the same control shows the play icon.
                AppFixture.Tap(AppFixture.Find<SvgCachedImageButton>(banner, b => AppFixture.File(b.Source) == IxrirexConstants.PLAY_FILL_CIRCLE));
                await AppFixture.Until(() => player.Status == MediaPlayerStatus.Playing, "the beat played from the mini player");
            }
            finally
            {
                await player.Pause();
                await Reset();
            }
        }

        [Fact]
        public async Task PlayOnAHomeBeatPlaysItAndTheBannerOpensThePlayer()
        {
            await Start();
            var producer = await NewUser("j19producer");
            await NewBeat(producer, "J19 first");
            await NewBeat(producer, "J19 second");
            await Follow(producer, true);
            var player = CrossMediaManager.Current;
            try
            {
                // HomeBeats pulls the list until these two beats are its top two rows, in either
                // order.
                var list = await HomeBeats("J19 first", "J19 second");
                // Row 1 is played, so "previous" has row 0 above it to go to.
                var cell = (BeatsPageViewCell)list.TemplatedItems[1];
                string played = Title(list, 1), above = Title(list, 0);
                AppFixture.Tap(cell.PlayImage);
                await AppFixture.Until(() => AppFixture.Playing(played), "the beat playing");
                // The playing beat's cell shows its record button.
                Assert.True(cell.RecordButton.IsVisible);
                var banner = AppFixture.Find<NowPlayingBanner>(Tabs);
                await AppFixture.Until(() => AppFixture.Find<Label>(banner, l => l.Text == played) != null, "the beat in the mini player");
                // The backend stores one play document for this beat and the fixture user.
                await AppFixture.Until(() => Plays((FeedItem)cell.BindingContext) == 1, "the play counted");
                // Tapping the banner opens the full player page.
                AppFixture.Tap(AppFixture.Find<StackLayoutButton>(banner));
                await AppFixture.Until(() => AppFixture.Nav.CurrentPage is NowPlayingPage, "the player");
                var nowPlaying = AppFixture.Nav.CurrentPage;
                Assert.NotNull(AppFixture.Find<Label>(nowPlaying, l => l.Text == played));
                // previous: the beat above it in the list
                AppFixture.Tap(AppFixture.Find<SvgCachedImageButton>(nowPlaying, b => b.Rotation == 180 && AppFixture.File(b.Source) == IxrirexConstants.REWIND_FAST_FORWARD_TRACK));
                await AppFixture.Until(() => AppFixture.Playing(above), "the previous beat playing");
                // the beat plays to its end: the next of the list plays
                player.Finish();
                await AppFixture.Until(() => AppFixture.Playing(played), "the next beat playing at the end");
                // the page rebound to other tracks: one tap on the poster in the middle pauses the beat, and it stays paused
                AppFixture.Tap(AppFixture.Find<SlideImage>(nowPlaying, i => i.ImagePosition == 2));
                await Task.Delay(300);   // the time a play takes
                // Paused 300 ms after the tap: a single tap did not pause and then play again.
                Assert.Equal(MediaPlayerStatus.Paused, player.Status);
            }
            finally
            {
                await player.Pause();
                await Follow(producer, false);
                await Reset();
            }
        }

        [Fact]
        public async Task WithNoOneFollowedHomeOffersToDiscoverTopProducers()
        {
            await Start();
            // Every user the fixture user follows with status true, read from the backend's
            // follows documents, so each can be unfollowed now and followed again in finally.
            var follows = app.Server.Documents("follows").Where(f => (string)f["createdBy"] == IxrirexConstants.USER_ID && (bool?)f["status"] == true).Select(f => (string)f["following"]).ToList();
            foreach (var user in follows)
                await Follow(user, false);
            try
            {
                SwitchTab(Pages.SEARCH);
                SwitchTab(Pages.HOME);
                // After Home is shown again, its carousel's current page is the beats page.
                var beats = ((CarouselPage)Home.page.Content).CurrentPage;
                var discover = AppFixture.Find<Button>(beats, b => b.Text == "Discover Top Producers");
                // The invitation's StackLayout, two levels above the button, is shown and the
                // beats list is hidden.
                await AppFixture.Until(() => ((StackLayout)discover.Parent.Parent).IsVisible && !AppFixture.Find<IxrirexListView>(beats).IsVisible,
                    "the invitation to discover producers instead of the list");
                discover.SendClicked();
                await AppFixture.Until(() => AppFixture.Nav.CurrentPage is ProducersPage, "the top producers");
            }
            finally
            {
                // Each follow is made again; Follow with true posts a new follow with no _id.
                foreach (var user in follows)
                    await Follow(user, true);
                await Reset();
            }
        }

        [Fact]
        public async Task BlankSearchIsNotSentAndASearchNothingMatchesShowsNoResults()
        {
            await Start();
            var word = "zb" + Unique;
            await NewBeat(await NewUser("j13blank"), word + " only");
            try
            {
                var results = await Searched(word);
                await AppFixture.Until(() => Titles(results).Contains(word + " only"), "the beat found");
                // Whitespace only: the results are checked at once and still hold the earlier
                // beat, since a blank search is not sent.
                AppFixture.Find<SearchPageExtendedVine>(Search).SearchBarB.Text = "   ";
                Assert.Equal(new[] { word + " only" }, Titles(results));
                // A word nothing matches empties the list.
                AppFixture.Find<SearchPageExtendedVine>(Search).SearchBarB.Text = word + "nothing";
                await AppFixture.Until(() => results.TemplatedItems.Count == 0, "no results");
            }
            finally
            {
                CancelSearch();
                await Reset();
            }
        }

        [Fact]
        public async Task FeaturedBeatOpensItsDetails()
        {
            await Start();
            await NewBeat(await NewUser("j13featured"), "J13 featured");
            try
            {
                SwitchTab(Pages.SEARCH);
                var vm = (SearchSongViewModel)Search.BindingContext;
                // The trigger count before the search is cancelled, the base for the wait that
                // follows.
                var loads = vm.Triggers.Count;
                CancelSearch();
                // the page has loaded the featured beat, channels and tags (then it adds its five search triggers)
                await AppFixture.Until(() => vm.Triggers.Count >= loads + 5, "the featured beat");
                // The featured beat the view model loaded, whichever beat the backend chose.
                var featured = vm.Featured;
                // The tap recognizer is on the title label's parent, not on the label.
                AppFixture.Tap((View)AppFixture.Find<Label>(Search, l => l.Text == featured.TrackTitle).Parent);
                await AppFixture.Until(() => AppFixture.Nav.CurrentPage is BeatsDetailPage, "the featured beat's details");
                // Compared by id, since titles need not be unique.
                Assert.Equal(featured.FeedItemId, ((BeatsDetailViewModel)AppFixture.Nav.CurrentPage.BindingContext).Item.FeedItemId);
            }
            finally
            {
                await Reset();
            }
        }

        [Fact]
        public async Task OnRepeatNextPlaysTheSameBeatAgain()
        {
            await Start();
            var producer = await NewUser("j19repeat");
            await NewBeat(producer, "J19 repeat one");
            await NewBeat(producer, "J19 repeat two");
            await Follow(producer, true);
            var player = CrossMediaManager.Current;
            try
            {
                var list = await HomeBeats("J19 repeat one", "J19 repeat two");
                var beat = (FeedItem)list.TemplatedItems[0].BindingContext;
                // Row 0's beat is played, whichever of the two beats that is.
                AppFixture.Tap(((BeatsPageViewCell)list.TemplatedItems[0]).PlayImage);
                // One stored play means playback started.
                await AppFixture.Until(() => Plays(beat) == 1, "the beat played");
                AppFixture.Tap(AppFixture.Find<StackLayoutButton>(AppFixture.Find<NowPlayingBanner>(Tabs)));
                await AppFixture.Until(() => AppFixture.Nav.CurrentPage is NowPlayingPage, "the player");
                var nowPlaying = AppFixture.Nav.CurrentPage;
                // The loop button turns repeat on.
                AppFixture.Tap(AppFixture.Find<SvgCachedImageButton>(nowPlaying, b => AppFixture.File(b.Source) == IxrirexConstants.LOOP));
                // Next, the track-skip icon at rotation 0; with repeat on, it plays the same beat
                // again, which stores a second play.
                AppFixture.Tap(AppFixture.Find<SvgCachedImageButton>(nowPlaying, b => b.Rotation == 0 && AppFixture.File(b.Source) == IxrirexConstants.REWIND_FAST_FORWARD_TRACK));
                await AppFixture.Until(() => Plays(beat) == 2, "the same beat played again");
                Assert.True(AppFixture.Playing(beat.TrackTitle));
            }
            finally
            {
                // The loop button toggles, so it is tapped only while repeat is on; a tap with
                // repeat off would turn it on for later tests.
                if (IxrirexConstants.IsRepeating)
                    AppFixture.Tap(AppFixture.Find<SvgCachedImageButton>(AppFixture.Nav.CurrentPage, b => AppFixture.File(b.Source) == IxrirexConstants.LOOP));
                await player.Pause();
                await Follow(producer, false);
                await Reset();
            }
        }

        #region helpers

        /// <summary>
        /// Six hex characters from a new Guid, made once per run and added to usernames, nicknames,
        /// search words and tags.
        /// </summary>
        static readonly string Unique = Guid.NewGuid().ToString("N").Substring(0, 6);

        /// <summary>
        /// The tabs' PageViewContainer holds the selected tab's page, so this cast only works while
        /// Home is the selected tab.
        /// </summary>
        static NewHomePage Home => (NewHomePage)AppFixture.Find<PageViewContainer>(Tabs).Content;

        /// <summary>On the Search tab, taps into the search bar and types: the extended search's results list.</summary>
        static async Task<IxrirexListView> Searched(string text)
        {
            // Switching to Search and waiting for it to appear, so the bar below exists and can
            // take the focus.
            SwitchTab(Pages.SEARCH);
            await AppFixture.Until(() => Search.HasAppeared, "the search page");
            Search.SearchBar.Unfocus(); // the extended search's bar took the focus the last time
            // Focusing the plain search bar brings up the extended search.
            Search.SearchBar.Focus();
            var extended = AppFixture.Find<SearchPageExtendedVine>(Search);
            // Typing into the extended search's bar sends the search.
            extended.SearchBarB.Text = text;
            // The results list is inside the extended search's own PageViewContainer.
            return AppFixture.Find<IxrirexListView>(AppFixture.Find<PageViewContainer>(extended).Content);
        }

        /// <summary>The only beat of that title searched for, and its details opened.</summary>
        static async Task<BeatsDetailPage> OpenedBeat(string title)
        {
            var results = await Searched(title);
            // Waits until the search shows only that title, so row 0 is the beat.
            await AppFixture.Until(() => Titles(results).SequenceEqual(new[] { title }), "the beat " + title);
            results.NotifyRowTapped(0);
            // The name label is checked too, so details left open from an earlier beat are not
            // mistaken for this one.
            await AppFixture.Until(() => AppFixture.Nav.CurrentPage is BeatsDetailPage page && page.NameLabel.Text == title, "its details");
            return (BeatsDetailPage)AppFixture.Nav.CurrentPage;
        }

        /// <summary>Leaves the extended search with its Cancel button, if it is shown.</summary>
        static void CancelSearch()
        {
            // Does nothing unless the extended layout is shown.
            if (Search.Content == Search.ExtendedSearchLayout)
                AppFixture.Find<Button>(AppFixture.Find<PageViewContainer>(AppFixture.Find<SearchPageExtendedVine>(Search)).Content, b => b.Text == "Cancel").SendClicked();
        }

        /// <summary>
        /// Like Home, this cast only works while the Search tab is the selected one.
        /// </summary>
        static SearchSongPage Search => (SearchSongPage)AppFixture.Find<PageViewContainer>(Tabs).Content;

        /// <summary>
        /// The first page on the navigation stack is the drawer page; its Detail is the tab page
        /// with the bottom bar.
        /// </summary>
        static MainTabbedPage Tabs => (MainTabbedPage)((IxrirexMainPage)AppFixture.Nav.Navigation.NavigationStack[0]).Detail;

        /// <summary>The plays of a beat the backend has counted for the fixture user.</summary>
        int Plays(FeedItem beat) => app.Server.Documents("plays").Count(p => (string)p["mediaid"] == beat.FeedItemId && (string)p["userid"] == IxrirexConstants.USER_ID);

        /// <summary>
        /// GetAllKeys is an observable; Wait blocks until it yields the cache's keys.
        /// </summary>
        static bool Cached(string key) => BlobCache.UserAccount.GetAllKeys().Wait().Contains(key);

        /// <summary>
        /// The backend's playlists named "My Likes" that belong to the fixture user.
        /// </summary>
        JObject[] MyLikes() => app.Server.Documents("playlists").Where(p => (string)p["userid"] == IxrirexConstants.USER_ID && (string)p["name"] == "My Likes").ToArray();

        /// <summary>
        /// The title at that row; null for a row that is neither beat, song nor media.
        /// </summary>
        static string Title(ListView list, int row) => Titles(list)[row];

        /// <summary>The titles of a list's beats, songs or search results, top to bottom.</summary>
        static System.Collections.Generic.List<string> Titles(ListView list) =>
            list.TemplatedItems.Select(c => (c.BindingContext as FeedItem)?.TrackTitle ?? (c.BindingContext as Project)?.Title ?? (c.BindingContext as Media)?.Title).ToList();

        /// <summary>
        /// Row by title; a title not in the list gives index -1, which throws.
        /// </summary>
        static Cell Row(ListView list, string title) => list.TemplatedItems[Titles(list).IndexOf(title)];

        /// <summary>Whether the list starts with these titles, in any order (made in the same moment, they have no order among them).</summary>
        static bool Newest(ListView list, params string[] titles) => Titles(list).Take(titles.Length).OrderBy(t => t).SequenceEqual(titles.OrderBy(t => t));

        /// <summary>Taps a button of the bottom bar.</summary>
        static void SwitchTab(Pages tab) => AppFixture.Tap(AppFixture.Find<BarButton>(Tabs, b => b.Order == tab).BarIxrirexIconButton);

        /// <summary>
        /// Name, nickname and email all carry Unique; returns the new user's _id.
        /// </summary>
        async Task<string> NewUser(string name) =>
            (string)(await app.Post("/users", new JObject { ["username"] = name + Unique, ["password"] = "pw", ["email"] = name + Unique + "@example.com", ["nickname"] = name + Unique }))["_id"];

        /// <summary>
        /// A beat with a fresh random stream filename, 90 of duration and 1000 of size; with no
        /// tags passed, tags is an empty array. Returns the beat's _id.
        /// </summary>
        async Task<string> NewBeat(string owner, string title, params string[] tags) =>
            (string)(await app.Post("/media", new JObject { ["title"] = title, ["description"] = title, ["createdBy"] = owner, ["tags"] = new JArray(tags),
                ["stream"] = new JObject { ["filename"] = Guid.NewGuid().ToString("N") + ".mp3", ["duration"] = 90, ["size"] = 1000 } }))["_id"];

        /// <summary>
        /// Posting to /media with an existing _id changes that beat's fields; the given JObject
        /// gets the _id added to it.
        /// </summary>
        Task Set(string beat, JObject fields)
        {
            fields["_id"] = beat;
            return app.Post("/media", fields);
        }

        /// <summary>
        /// Posted to /project as published with status true, tied to the beat through mediaid;
        /// returns the song's _id.
        /// </summary>
        async Task<string> NewSong(string artist, string beat, string title, params string[] tags) =>
            (string)(await app.Post("/project", new JObject { ["title"] = title, ["createdBy"] = artist, ["mediaid"] = beat, ["published"] = true, ["status"] = true, ["tags"] = new JArray(tags),
                ["song"] = new JObject { ["filename"] = Guid.NewGuid().ToString("N") + ".mp3", ["duration"] = 90, ["size"] = 1000 } }))["_id"];

        /// <summary>Back on Home (after another tab), the beats list pulled at its top until the newest beats are the ones given.</summary>
        static async Task<IxrirexListView> HomeBeats(params string[] newest)
        {
            // Leaving Home and coming back makes it appear again before the pull.
            SwitchTab(Pages.SEARCH);
            SwitchTab(Pages.HOME);
            // The carousel's current page must be the beats page here; the Songs test switches
            // back to Beats for this reason.
            var list = AppFixture.Find<IxrirexListView>(((CarouselPage)Home.page.Content).CurrentPage);
            await AppFixture.Until(() => list.IsVisible, "the beats list");
            AppFixture.Pull(list);
            // With no titles given, Newest compares two empty lists and is true at once, so
            // HomeBeats() only pulls the list.
            await AppFixture.Until(() => Newest(list, newest), "the newest beats on top");
            return list;
        }

        /// <summary>The fixture user follows (a new follow) or stops following (the follow saved with its id) a user.</summary>
        Task Follow(string user, bool on) =>
            app.Post("/follow", new JObject { ["createdBy"] = IxrirexConstants.USER_ID, ["following"] = user, ["status"] = on,
                ["_id"] = on ? null : app.Server.Documents("follows").FirstOrDefault(f => (string)f["createdBy"] == IxrirexConstants.USER_ID && (string)f["following"] == user)?["_id"] });

        /// <summary>The main page in front, Home done with its first look at the user's playlists.</summary>
        static async Task Start()
        {
            // The main page is shown with nothing above it.
            await AppFixture.UntilMainPage();
            // Home adds "mylikes" to the cache once it has checked the user's playlists.
            await AppFixture.Until(() => Cached("mylikes"), "Home's first check of the playlists");
        }

        /// <summary>Back to the main page on the Home tab, nothing pushed.</summary>
        static async Task Reset()
        {
            // Popups, modal pages and pushed pages are closed before the tab is switched.
            await AppFixture.CloseAll();
            // Back on Home, so the next test finds the tab it expects.
            SwitchTab(Pages.HOME);
            await Start();
        }

        #endregion
    }
}
