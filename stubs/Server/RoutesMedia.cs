// Stand-in for the app's backend server (not part of this repository): media, songs, comments, likes, follows, playlists, notifications, projects.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace IXRIREX.Server
{
	public partial class IxrirexServer
	{
		static readonly string[] MediaComputed = { "user", "like", "likes", "plays", "comments", "isBusy", "score", "idx", "rnd" };
		static readonly string[] SongComputed = { "parts", "artist", "producer", "media", "plays", "likes", "comments", "liked" };

		void AddMediaRoutes(Dictionary<string, Func<Request, object>> routes)
		{
			// media (beats) and songs (projects)
			routes["POST /media"] = r => MediaView(Owned(store.Upsert("media", Without(Body(r), MediaComputed)), "createdBy"));
			routes["GET /media/*"] = r => MediaView(Found(store.Get("media", r.Segment)));
			routes["GET /media4"] = r => Medias(r.Query);
			routes["GET /media-obj/*"] = r => Medias(r.Query);
			routes["GET /mediabyuser"] = r => Medias(Renamed(r.Query, "userid", "createdBy"));
			routes["GET /mediabytag2"] = r => Medias(Renamed(r.Query, "tag", "tags"));
			routes["GET /mediabychannel2"] = r => Medias(Renamed(r.Query, "channel", "channels"));
			routes["GET /randommedia"] = r => new JArray(Visible().OrderBy(m => Random.Shared.Next()).Take(Query.Number(r.Query["size"]) > 0 ? (int)Query.Number(r.Query["size"]) : int.MaxValue).Select(MediaView));
			routes["GET /remix"] = r => new JArray(Medias(r.Query, true).OfType<JObject>().Select(FeedItemView));
			routes["GET /mediasearch"] = r => new JArray(Query.Find(Visible().Select(MediaView).Where(m => Query.Mentions(Criteria(r),
				Texts(m, "title", "description", "tags").Concat((m["genres"] as JArray ?? new JArray()).OfType<JObject>().Select(g => Store.Str(g, "name")))
				.Append((string)Query.Field(m, "user.nickname")).Append((string)Query.Field(m, "user.name")))), r.Query, "-createdDate"));
			routes["POST /reportmedia"] = r => Out(store.Insert("reports", new JObject { ["mediaid"] = r.Param("id") ?? throw new HttpError(400, "id is required"), ["createdBy"] = me?["_id"] }));
			routes["POST /sendlink"] = r => Out(store.Insert("sentlinks", Owned(r.Body as JObject ?? new JObject(), "createdBy")));
			routes["POST /play"] = r => Out(store.Insert("plays", Owned(Store.Clean(Body(r)), "userid")));
			routes["GET /song"] = r => Songs(r.Query);
			routes["GET /songbytag"] = r => Songs(Renamed(r.Query, "tag", "tags"));
			routes["GET /songbychannel"] = r => Songs(Renamed(r.Query, "channel", "channels"));
			routes["GET /songbyuser"] = r => Songs(r.Query);
			// comments
			routes["POST /comment"] = r => CommentView(Owned(store.Upsert("comments", Without(Body(r), "user", "feed", "count")), "userid"));
			routes["GET /comment"] = r => new JArray(Query.Find(store["comments"], r.Query, "createdDate").Select(CommentView));
			routes["GET /comment2"] = r => new JArray(Query.Find(store["comments"], r.Query, "createdDate").Select(CommentView));
			routes["DELETE /comment2"] = r =>
			{
				var removed = Found(store.Remove("comments", Store.IdOf(Body(r))));
				return CommentView(removed);
			};
			// likes
			routes["POST /like"] = SaveLike;
			routes["DELETE /like"] = DeleteLike;
			routes["GET /like2"] = r => new JArray(Query.Find(store["likes"], r.Query, "-createdDate").Select(LikeView));
			routes["GET /likecounts2"] = r => new JObject { ["mediaid"] = r.Query["mediaid"], ["count"] = MediaLikes(Store.Str(r.Query, "mediaid")) };
			// follows
			routes["POST /follow"] = SaveFollow;
			routes["GET /follow"] = r => new JArray(Query.Find(store["follows"], r.Query, "-lastModifiedDate").Select(Out));
			// playlists
			routes["POST /playlist"] = r => PlaylistView(Owned(Owned(store.Upsert("playlists", Without(Body(r), "medias", "mediaCount", "hasItems", "hasItem")), "createdBy"), "userid"));
			routes["GET /playlist"] = r => new JArray(Query.Find(store["playlists"], r.Query, "-lastModifiedDate").Select(PlaylistView));
			routes["GET /playlist2"] = routes["GET /playlist"];
			routes["DELETE /playlist"] = r => PlaylistView(Found(store.Remove("playlists", Store.IdOf(Body(r)))));
			// notifications
			routes["GET /notifications2"] = r => new JArray(Query.Find(store["notifications"].Where(n => Store.Str(n, "audienceid") == Store.IdOf(r.NeedUser())), r.Query, "-createdDate").Select(NotificationView));
			routes["POST /notification"] = r => NotificationView(store.Insert("notifications", Owned(Store.Clean(Body(r)), "actorid")));
			// projects and their parts
			routes["POST /project"] = r => Out(Owned(store.Upsert("projects", Without(Body(r), SongComputed)), "createdBy"));
			routes["GET /project"] = r => Out(Found(FindOne("projects", r.Query)));
			routes["GET /project2"] = r => List("projects", r.Query, "-lastModifiedDate");
			routes["DELETE /project"] = r => Out(Found(store.Remove("projects", Store.IdOf(Body(r)))));
			routes["POST /project-parts"] = r => Out(Owned(store.Upsert("parts", Body(r)), "createdBy"));
			routes["GET /project-parts"] = r => Out(Found(FindOne("parts", r.Query)));
			routes["GET /project-parts2"] = r => List("parts", r.Query, "createdDate");
			routes["DELETE /project-parts"] = r => Out(Found(store.Remove("parts", Store.IdOf(Body(r)))));
		}

		static JObject Renamed(JObject query, string from, string to)
		{
			var copy = (JObject)query.DeepClone();
			if (copy[from] != null)
			{
				copy[to] = copy[from].Type == JTokenType.String ? ((string)copy[from]).TrimStart('#') : copy[from];
				copy.Remove(from);
			}
			return copy;
		}

		/// <summary>The media the signed-in user sees: all but those of users they blocked.</summary>
		IEnumerable<JObject> Visible()
		{
			var blocked = (me?["blocked"] as JArray)?.Select(b => (string)b).ToList() ?? new List<string>();
			return store["media"].Where(m => !blocked.Contains(Store.Str(m, "createdBy")));
		}

		JArray Medias(JObject query, bool hot = false)
		{
			var views = Visible().Select(MediaView);
			if (hot)
				views = views.OrderByDescending(m => (long)m["likes"] + (long)m["plays"]).ToList();
			return new JArray(Query.Find(views, query, hot ? null : "-createdDate"));
		}

		long MediaLikes(string mediaId) => store["likes"].Count(l => Store.Str(l, "mediaid") == mediaId && Store.Str(l, "projectid") == null);

		long ProjectLikes(string projectId) => projectId == null ? 0 : store["likes"].Count(l => Store.Str(l, "projectid") == projectId);

		/// <summary>A medium with its owner ("user"), its counts and the signed-in user's like of it ("like").</summary>
		JObject MediaView(JObject media)
		{
			if (media == null)
				return null;
			var id = (string)media["_id"];
			var view = Out(media);
			var like = me == null ? null : store["likes"].FirstOrDefault(l => Store.Str(l, "mediaid") == id && Store.Str(l, "projectid") == null && Store.Str(l, "userid") == Store.IdOf(me));
			view["user"] = UserView(store.Get("users", Store.Str(media, "createdBy")));
			view["likes"] = MediaLikes(id);
			view["plays"] = store["plays"].Count(p => Store.Str(p, "mediaid") == id && Store.Str(p, "projectid") == null);
			view["comments"] = store["comments"].Count(c => Store.Str(c, "mediaid") == id);
			view["like"] = LikeView(like);
			return view;
		}

		// GET /remix answers FeedItems (the client reads them straight, with no DataMember names)
		JObject FeedItemView(JObject media)
		{
			var file = (string)Query.Field(media, "stream.filename");
			return new JObject
			{
				["FeedItemId"] = media["_id"], ["TrackTitle"] = media["title"], ["TrackDescription"] = media["description"],
				["ProfileId"] = media["createdBy"], ["ProfileName"] = Query.Field(media, "user.nickname") ?? Query.Field(media, "user.name"),
				["NumberOfPlays"] = media["plays"], ["LikesCount"] = media["likes"], ["CommentsCount"] = media["comments"], ["TrackLiked"] = media["like"],
				["TrackDuration"] = Query.Field(media, "stream.duration"), ["TrackFileSize"] = Query.Field(media, "stream.size"),
				["TrackStreamingUrl"] = file == null ? null : BaseUrl + "/s3/" + file + "?type=streamlink", ["OriginalMedia"] = media
			};
		}

		/// <summary>A song is a project seen with its artist (owner), its beat ("media"), the beat's producer, its counts and whether the signed-in user likes it.</summary>
		JObject SongView(JObject project)
		{
			if (project == null)
				return null;
			var id = (string)project["_id"];
			var media = store.Get("media", Store.Str(project, "mediaid"));
			var view = Out(project);
			view["artist"] = UserView(store.Get("users", Store.Str(project, "createdBy")));
			view["media"] = MediaView(media);
			view["producer"] = UserView(store.Get("users", Store.Str(media, "createdBy")));
			view["likes"] = ProjectLikes(id);
			view["liked"] = me != null && store["likes"].Any(l => Store.Str(l, "projectid") == id && Store.Str(l, "userid") == Store.IdOf(me));
			view["plays"] = store["plays"].Count(p => Store.Str(p, "projectid") == id);
			view["comments"] = store["comments"].Count(c => Store.Str(c, "mediaid") == id);
			return view;
		}

		JArray Songs(JObject query) => new JArray(Query.Find(store["projects"].Select(SongView), query, "-createdDate"));

		JObject CommentView(JObject comment)
		{
			var view = Out(comment);
			view["user"] = UserView(store.Get("users", Store.Str(comment, "userid")));
			view["count"] = store["comments"].Count(c => Store.Str(c, "mediaid") == Store.Str(comment, "mediaid"));
			return view;
		}

		JObject LikeView(JObject like)
		{
			if (like == null)
				return null;
			var view = Out(like);
			view["medialikes"] = MediaLikes(Store.Str(like, "mediaid"));
			view["projectlikes"] = ProjectLikes(Store.Str(like, "projectid"));
			return view;
		}

		JObject SameLike(JObject like) => store["likes"].FirstOrDefault(l => Store.Str(l, "userid") == Store.Str(like, "userid")
			&& Store.Str(l, "mediaid") == Store.Str(like, "mediaid") && Store.Str(l, "projectid") == Store.Str(like, "projectid"));

		// one like per user and medium (or project); the owner is told
		object SaveLike(Request r)
		{
			var body = Owned(Without(Body(r), "count", "medialikes", "projectlikes"), "userid");
			var stored = store.Get("likes", Store.IdOf(body)) ?? SameLike(body);
			if (stored == null)
			{
				stored = store.Insert("likes", Store.Clean(body));
				var project = store.Get("projects", Store.Str(body, "projectid"));
				var owner = project != null ? Store.Str(project, "createdBy") : Store.Str(store.Get("media", Store.Str(body, "mediaid")), "createdBy") ?? Store.Str(body, "mediabyuserid");
				Notify("like", Store.Str(body, "userid"), owner, new JObject { ["mediaid"] = body["mediaid"], ["projectid"] = body["projectid"] });
			}
			return LikeView(stored);
		}

		// answers the like without its id, with the counts left after it
		object DeleteLike(Request r)
		{
			var body = Owned(Body(r), "userid");
			var stored = store.Get("likes", Store.IdOf(body)) ?? SameLike(body);
			if (stored != null)
				store.Remove("likes", (string)stored["_id"]);
			var view = LikeView(Without(Store.Clean(stored ?? body), "_id", "id", "count", "medialikes", "projectlikes"));
			view.Remove("id");
			return view;
		}

		// one follow per pair of users; saving one without its id (re)starts following
		object SaveFollow(Request r)
		{
			var body = Owned(Body(r), "createdBy");
			if (Store.Str(body, "following") == null)
				throw new HttpError(400, "following is required");
			var stored = store.Get("follows", Store.IdOf(body));
			if (stored == null)
			{
				stored = store["follows"].FirstOrDefault(f => Store.Str(f, "createdBy") == Store.Str(body, "createdBy") && Store.Str(f, "following") == Store.Str(body, "following"));
				body["status"] = true;
			}
			var wasFollowing = stored?.Value<bool?>("status") == true;
			stored = stored != null ? Store.Merge(stored, body) : store.Insert("follows", Store.Clean(body));
			if (!wasFollowing && stored.Value<bool?>("status") == true)
				Notify("follow", Store.Str(stored, "createdBy"), Store.Str(stored, "following"), new JObject { ["followid"] = stored["_id"] });
			return Out(stored);
		}

		void Notify(string type, string actor, string audience, JObject about)
		{
			if (audience == null || actor == null || audience == actor)
				return;
			var notification = new JObject { ["type"] = type, ["actorid"] = actor, ["audienceid"] = audience, ["seen"] = false };
			notification.Merge(about);
			store.Insert("notifications", Store.Clean(notification));
		}

		JObject NotificationView(JObject notification)
		{
			var view = Out(notification);
			view["actor"] = UserView(store.Get("users", Store.Str(notification, "actorid")));
			view["media"] = MediaView(store.Get("media", Store.Str(notification, "mediaid")));
			view["song"] = SongView(store.Get("projects", Store.Str(notification, "projectid")));
			return view;
		}

		JObject PlaylistView(JObject playlist)
		{
			var view = Out(playlist);
			var ids = Texts(playlist, "mediaids").Where(id => id != null).ToList();
			view["medias"] = new JArray(ids.Select(id => store.Get("media", id)).Where(m => m != null).Select(MediaView));
			view["mediaCount"] = ids.Count;
			view["hasItems"] = ids.Count > 0;
			return view;
		}
	}
}
