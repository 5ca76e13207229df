// Stand-in for the Plurk API server, which can't be reached from these machines. It serves
// /API/<Area>/<call> on 127.0.0.1 for each endpoint that the library calls, one request at a time,
// and keeps all its state in memory. This file holds the frame, the records and the Users and Profile
// endpoints; Timeline.cs, Relations.cs and Extras.cs hold the rest.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace PlurkServer
{
    /// <summary>
    /// One request: its parameters, the logged-in user (null without a live session) and the
    /// session that a login opens.
    /// </summary>
    public class Call
    {
        public NameValueCollection query;
        public User user;
        public string session;
        public string newSession;

        public string this[string name]
        {
            get { return query[name]; }
        }
    }

    public partial class StandInServer
    {
        private const string SessionCookie = "plurk_session";
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Func<Call, JToken>> routes;
        /// <summary>
        /// Every account and session lives only in these fields, so all of them are gone when the
        /// process stops, whereas the real service keeps its accounts.
        /// </summary>
        private readonly List<User> users = new List<User>();
        private readonly Dictionary<string, User> sessions = new Dictionary<string, User>();

        public StandInServer(int port)
        {
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            routes = new Dictionary<string, Func<Call, JToken>>
            {
                { "Users/register", register },
                { "Users/login", login },
                { "Users/logout", logout },
                { "Users/update", update },
                { "Profile/getOwnProfile", c => OwnProfile(Login(c)) },
                { "Profile/getPublicProfile", getPublicProfile },
                { "Polling/getPlurks", c => Listing(c, true, (u, p) => true) },
                { "Polling/getUnreadCount", getUnreadCount },
                { "Timeline/getPlurk", getPlurk },
                { "Timeline/getPlurks", getPlurks },
                { "Timeline/getUnreadPlurks", c => Listing(c, false, IsUnread) },
                { "Timeline/plurkAdd", plurkAdd },
                { "Timeline/plurkEdit", plurkEdit },
                { "Timeline/plurkDelete", plurkDelete },
                { "Timeline/mutePlurks", c => Mark(c, (u, p) => u.muted.Add(p.id)) },
                { "Timeline/unmutePlurks", c => Mark(c, (u, p) => u.muted.Remove(p.id)) },
                { "Timeline/markAsRead", c => Mark(c, MarkRead) },
                { "Responses/get", getResponses },
                { "Responses/responseAdd", responseAdd },
                { "Responses/responseDelete", responseDelete },
                { "FriendsFans/getFriendsByOffset", c => Page(Users(Find(c["user_id"]).friends), c, 10) },
                { "FriendsFans/getFansByOffset", c => Page(Fans(Find(c["user_id"])), c, 10) },
                { "FriendsFans/getFollowingByOffset", c => Page(Users(Login(c).following), c, 10) },
                { "FriendsFans/becomeFriend", becomeFriend },
                { "FriendsFans/removeAsFriend", removeAsFriend },
                { "FriendsFans/becomeFan", becomeFan },
                { "FriendsFans/setFollowing", setFollowing },
                { "FriendsFans/getCompletion", getCompletion },
                { "Alerts/getActive", c => Alerts(Login(c).active) },
                { "Alerts/getHistory", c => Alerts(Login(c).history) },
                { "Alerts/addAsFriend", c => Answer(c, Accept) },
                { "Alerts/addAsFan", c => Answer(c, MakeFan) },
                { "Alerts/addAllAsFriends", c => AnswerAll(c, Accept) },
                { "Alerts/addAllAsFan", c => AnswerAll(c, MakeFan) },
                { "Alerts/denyFriendship", denyFriendship },
                { "Alerts/removeNotification", removeNotification },
                { "PlurkSearch/search", plurkSearch },
                { "UserSearch/search", userSearch },
                { "Blocks/get", getBlocks },
                { "Blocks/block", block },
                { "Blocks/unblock", unblock },
                { "Cliques/getCliques", c => new JArray(Login(c).cliques.Keys) },
                { "Cliques/getClique", c => new JArray(Clique(c, "clique_name").Select(id => Record(users[id - 1]))) },
                { "Cliques/createClique", createClique },
                { "Cliques/renameClique", renameClique },
                { "Cliques/add", addClique },
                { "Cliques/remove", removeClique }
            };
        }

        public void Start()
        {
            listener.Start();
            var thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Serve()
        {
            while (true)
            {
                try
                {
                    Answer(listener.GetContext());
                }
                catch (HttpListenerException)
                {
                    // A client that went away before its answer was written.
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var raw = request.RawUrl;
            var call = new Call();
            call.query = HttpUtility.ParseQueryString(raw.Contains("?") ? raw.Substring(raw.IndexOf('?') + 1) : string.Empty);
            var cookie = request.Cookies[SessionCookie];
            if (cookie != null && sessions.ContainsKey(cookie.Value))
            {
                call.session = cookie.Value;
                call.user = sessions[cookie.Value];
            }

            JToken reply;
            var status = 200;
            try
            {
                Func<Call, JToken> route;
                var path = request.Url.AbsolutePath;
                if (!path.StartsWith("/API/") || !routes.TryGetValue(path.Substring(5), out route))
                {
                    status = 404;
                    reply = new JObject { { "error_text", "No such call" } };
                }
                else if (string.IsNullOrEmpty(call["api_key"]))
                {
                    // Only the presence of api_key is checked and any non-empty value passes,
                    // while the real service refuses a key it did not issue.
                    throw new Refused("api_key is required");
                }
                else
                {
                    reply = route(call);
                }
            }
            catch (Refused ex)
            {
                status = 400;
                reply = new JObject { { "error_text", ex.Message } };
            }

            var response = context.Response;
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            if (call.newSession != null)
            {
                response.AppendHeader("Set-Cookie", string.Format("{0}={1}; Path=/", SessionCookie, call.newSession));
            }
            var body = Encoding.UTF8.GetBytes(reply.ToString());
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        /// <summary>
        /// The current time in UTC, kept to whole seconds.
        /// </summary>
        public static DateTime Now()
        {
            var now = DateTime.UtcNow;
            return new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
        }

        private static JObject Done()
        {
            return new JObject { { "success_text", "ok" } };
        }

        private static User Login(Call c)
        {
            if (c.user == null)
            {
                throw new Refused("Requires login");
            }
            return c.user;
        }

        private static int Number(Call c, string name)
        {
            int value;
            if (!int.TryParse(c[name], out value))
            {
                throw new Refused(string.Format("{0} must be a number", name));
            }
            return value;
        }

        /// <summary>
        /// A user by id or by nick name, ignoring case.
        /// </summary>
        private User Find(string idOrNick)
        {
            int id;
            var user = int.TryParse(idOrNick, out id)
                ? users.ElementAtOrDefault(id - 1)
                : users.Find(u => string.Equals(u.nick_name, idOrNick, StringComparison.OrdinalIgnoreCase));
            if (user == null)
            {
                throw new Refused("User not found");
            }
            return user;
        }

        private IEnumerable<User> Users(IEnumerable<int> ids)
        {
            return ids.OrderBy(id => id).Select(id => users[id - 1]);
        }

        private JArray Page(IEnumerable<User> list, Call c, int size)
        {
            return new JArray(list.Skip(Number(c, "offset")).Take(size).Select(Record));
        }

        private static bool IsDate(string text)
        {
            DateTime date;
            return DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        private static bool IsEmail(string text)
        {
            return text != null && Regex.IsMatch(text, @"^[^@\s]+@[^@\s]+$");
        }

        private JObject Record(User user)
        {
            // From karma on, every field holds the same fixed value for each user, where the real
            // service reports that user's own karma, image, location, timezone and so on.
            return new JObject
            {
                { "id", user.id },
                { "uid", user.id },
                { "nick_name", user.nick_name },
                { "display_name", user.display_name },
                { "full_name", user.full_name },
                { "gender", user.gender },
                { "date_of_birth", user.date_of_birth },
                { "karma", 0.0 },
                { "has_profile_image", 0 },
                { "avatar", null },
                { "location", string.Empty },
                { "timezone", null },
                { "relationship", "not_saying" },
                { "page_title", string.Empty },
                { "recruited", 0 }
            };
        }

        private JToken register(Call c)
        {
            var nick = c["nick_name"] ?? string.Empty;
            var password = c["password"] ?? string.Empty;
            var gender = (c["gender"] ?? string.Empty).ToLowerInvariant();
            if (!Regex.IsMatch(nick, "^[A-Za-z0-9_]{3,15}$"))
            {
                throw new Refused("Invalid nick_name");
            }
            if (users.Exists(u => string.Equals(u.nick_name, nick, StringComparison.OrdinalIgnoreCase)))
            {
                throw new Refused("User already exists");
            }
            if ((c["full_name"] ?? string.Empty).Length < 3)
            {
                throw new Refused("Invalid full_name");
            }
            if (password.Length < 3 || password.Length > 64 || !Regex.IsMatch(password, "[A-Za-z0-9]"))
            {
                throw new Refused("Invalid password");
            }
            if (gender != "male" && gender != "female")
            {
                throw new Refused("Invalid gender");
            }
            if (!IsDate(c["date_of_birth"]))
            {
                throw new Refused("Invalid date_of_birth");
            }
            if (!IsEmail(c["email"]))
            {
                throw new Refused("Invalid email");
            }

            var user = new User();
            user.id = users.Count + 1;
            user.nick_name = nick;
            user.display_name = nick;
            user.full_name = c["full_name"];
            user.password = password;
            user.gender = gender == "male" ? 1 : 0;
            user.date_of_birth = c["date_of_birth"];
            user.email = c["email"];
            users.Add(user);
            return Record(user);
        }

        private JToken login(Call c)
        {
            var user = users.Find(u => string.Equals(u.nick_name, c["username"], StringComparison.OrdinalIgnoreCase));
            if (user == null || user.password != c["password"])
            {
                throw new Refused("Invalid login");
            }
            c.newSession = Guid.NewGuid().ToString("N");
            sessions[c.newSession] = user;
            return OwnProfile(user);
        }

        private JToken logout(Call c)
        {
            if (c.session != null)
            {
                sessions.Remove(c.session);
            }
            return Done();
        }

        private JToken update(Call c)
        {
            var user = Login(c);
            var full_name = c["full_name"];
            var new_password = c["new_password"];
            var email = c["email"];
            var display_name = c["display_name"];
            var privacy = c["privacy"];
            var date_of_birth = c["date_of_birth"];
            if (c["current_password"] != user.password)
            {
                throw new Refused("Invalid current password");
            }
            if (full_name != null && (full_name.Length < 2 || full_name.Length > 50))
            {
                throw new Refused("Invalid full_name");
            }
            if (new_password != null && new_password.Length < 3)
            {
                throw new Refused("Invalid new_password");
            }
            if (email != null && !IsEmail(email))
            {
                throw new Refused("Invalid email");
            }
            if (display_name != null && !Regex.IsMatch(display_name, "^[A-Za-z0-9_]{1,15}$"))
            {
                throw new Refused("Invalid display_name");
            }
            if (privacy != null && privacy != "world" && privacy != "only_friends" && privacy != "only_me")
            {
                throw new Refused("Invalid privacy");
            }
            if (date_of_birth != null && !IsDate(date_of_birth))
            {
                throw new Refused("Invalid date_of_birth");
            }

            user.full_name = full_name ?? user.full_name;
            user.password = new_password ?? user.password;
            user.email = email ?? user.email;
            user.display_name = display_name ?? user.display_name;
            user.privacy = privacy ?? user.privacy;
            user.date_of_birth = date_of_birth ?? user.date_of_birth;
            return Done();
        }

        private JObject OwnProfile(User user)
        {
            return new JObject
            {
                { "user_info", Record(user) },
                { "fans_count", Fans(user).Count() },
                { "friends_count", user.friends.Count },
                { "alerts_count", user.active.Count },
                { "unread_count", Timeline(user).Count(p => IsUnread(user, p)) },
                { "privacy", user.privacy },
                { "has_read_permission", true },
                { "plurks", Records(user, PlurksOf(user, user)) }
            };
        }

        private JToken getPublicProfile(Call c)
        {
            var asker = c.user;
            var user = Find(c["user_id"]);
            var permitted = user.privacy == "world"
                || asker != null && (asker == user || user.privacy == "only_friends" && user.friends.Contains(asker.id));
            return new JObject
            {
                { "user_info", Record(user) },
                { "fans_count", Fans(user).Count() },
                { "friends_count", user.friends.Count },
                { "privacy", user.privacy },
                { "has_read_permission", permitted },
                { "are_friends", asker == null ? null : (bool?)user.friends.Contains(asker.id) },
                { "is_fan", asker == null ? null : (bool?)IsFan(asker, user) },
                { "is_following", asker == null ? null : (bool?)asker.following.Contains(user.id) },
                { "plurks", Records(asker, permitted ? PlurksOf(user, asker) : new List<Plurk>()) }
            };
        }
    }
}
