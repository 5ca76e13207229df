// Part of the stand-in for the Plurk API server (see StandInServer.cs): plurks, the timeline,
// polling and responses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using PlurkApi;

namespace PlurkServer
{
    public partial class StandInServer
    {
        private readonly Dictionary<int, Plurk> plurks = new Dictionary<int, Plurk>();
        private int lastPlurkId;
        private int lastResponseId;

        private bool CanSee(User user, Plurk plurk)
        {
            if (plurk.limited_to == null || user != null && plurk.owner == user.id)
            {
                return true;
            }
            return user != null && (plurk.limited_to.Contains(user.id)
                || plurk.limited_to.Contains(0) && users[plurk.owner - 1].friends.Contains(user.id));
        }

        /// <summary>
        /// The user's own plurks and those of friends, of users followed and those limited to the
        /// user, that the user can see, leaving out those of users the user blocks.
        /// </summary>
        private bool OnTimeline(User user, Plurk plurk)
        {
            if (!CanSee(user, plurk) || user.blocked.Contains(plurk.owner))
            {
                return false;
            }
            return plurk.owner == user.id || user.friends.Contains(plurk.owner) || user.following.Contains(plurk.owner)
                || plurk.limited_to != null && plurk.limited_to.Contains(user.id);
        }

        /// <summary>
        /// Newest first; ids grow with the time of posting.
        /// </summary>
        private IEnumerable<Plurk> Timeline(User user)
        {
            return plurks.Values.Where(p => OnTimeline(user, p)).OrderByDescending(p => p.id);
        }

        private IEnumerable<Plurk> PlurksOf(User owner, User asker)
        {
            return plurks.Values.Where(p => p.owner == owner.id && CanSee(asker, p)).OrderByDescending(p => p.id);
        }

        private bool IsUnread(User user, Plurk plurk)
        {
            return user.unread.Contains(plurk.id) && !user.muted.Contains(plurk.id) && OnTimeline(user, plurk);
        }

        /// <summary>
        /// A plurk turns unread for everybody else who has it on the timeline.
        /// </summary>
        private void Notify(Plurk plurk, User actor)
        {
            foreach (var user in users.Where(u => u != actor && OnTimeline(u, plurk)))
            {
                user.unread.Add(plurk.id);
            }
        }

        private static void MarkRead(User user, Plurk plurk)
        {
            user.unread.Remove(plurk.id);
            user.seen[plurk.id] = plurk.responses.Count;
        }

        private static int Seen(User user, Plurk plurk)
        {
            var seen = 0;
            if (user != null)
            {
                user.seen.TryGetValue(plurk.id, out seen);
            }
            return seen;
        }

        private JObject Record(Plurk plurk, User asker)
        {
            var unread = asker == null ? 0 : asker.muted.Contains(plurk.id) ? 2 : IsUnread(asker, plurk) ? 1 : 0;
            return new JObject
            {
                { "plurk_id", plurk.id },
                { "id", plurk.id },
                { "owner_id", plurk.owner },
                { "user_id", plurk.owner },
                { "content", WebUtility.HtmlEncode(plurk.content_raw) },
                { "content_raw", plurk.content_raw },
                { "qualifier", plurk.qualifier },
                { "qualifier_translated", plurk.qualifier },
                { "lang", plurk.lang },
                { "no_comments", plurk.no_comments },
                { "limited_to", plurk.limited_to == null ? null : string.Format("[{0}]", string.Join(",", plurk.limited_to)) },
                { "plurk_type", plurk.limited_to == null ? 0 : 1 },
                { "response_count", plurk.responses.Count },
                { "responses_seen", Seen(asker, plurk) },
                { "is_unread", unread },
                { "posted", plurk.posted.ToString("r") }
            };
        }

        private JArray Records(User asker, IEnumerable<Plurk> list)
        {
            return new JArray(list.Select(p => Record(p, asker)));
        }

        private JObject Record(Response response)
        {
            return new JObject
            {
                { "id", response.id },
                { "plurk_id", response.plurk_id },
                { "user_id", response.user },
                { "content", WebUtility.HtmlEncode(response.content_raw) },
                { "content_raw", response.content_raw },
                { "qualifier", response.qualifier },
                { "lang", response.lang },
                { "posted", response.posted.ToString("r") }
            };
        }

        /// <summary>
        /// Users keyed by id.
        /// </summary>
        private JObject UserMap(IEnumerable<int> ids)
        {
            var map = new JObject();
            foreach (var id in ids.Distinct().OrderBy(id => id))
            {
                map[id.ToString()] = Record(users[id - 1]);
            }
            return map;
        }

        private static DateTime Offset(Call c)
        {
            DateTime offset;
            if (!DateTime.TryParseExact((c["offset"] ?? string.Empty).Trim('[', ']'), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out offset))
            {
                throw new Refused("Invalid offset");
            }
            return offset;
        }

        private static List<int> Ids(string text)
        {
            try
            {
                return JArray.Parse(text).Select(t => (int)t).ToList();
            }
            catch (Exception)
            {
                throw new Refused("Invalid list of ids");
            }
        }

        /// <summary>
        /// The required content, cut to 140 characters.
        /// </summary>
        private static string Content(Call c)
        {
            var content = c["content"];
            if (string.IsNullOrEmpty(content))
            {
                throw new Refused("Content is required");
            }
            return content.Length > 140 ? content.Substring(0, 140) : content;
        }

        private static string Verb(Call c)
        {
            var qualifier = c["qualifier"];
            if (qualifier != ":" && !Enum.GetNames(typeof(Qualifier)).Contains(qualifier))
            {
                throw new Refused("Invalid qualifier");
            }
            return qualifier;
        }

        private Plurk Visible(User user, int plurk_id)
        {
            Plurk plurk;
            if (!plurks.TryGetValue(plurk_id, out plurk) || !CanSee(user, plurk))
            {
                throw new Refused("Plurk not found");
            }
            return plurk;
        }

        private Plurk Owned(Call c)
        {
            var user = Login(c);
            var plurk = Visible(user, Number(c, "plurk_id"));
            if (plurk.owner != user.id)
            {
                throw new Refused("No permissions");
            }
            return plurk;
        }

        /// <summary>
        /// Timeline plurks posted at or after the offset when newer, else at or before it, newest
        /// first, at most limit.
        /// </summary>
        private JToken Listing(Call c, bool newer, Func<User, Plurk, bool> keep)
        {
            var user = Login(c);
            var offset = Offset(c);
            var list = Timeline(user).Where(p => (newer ? p.posted >= offset : p.posted <= offset) && keep(user, p))
                .Take(Number(c, "limit")).ToList();
            return new JObject
            {
                { "plurks", Records(user, list) },
                { "plurk_users", UserMap(list.Select(p => p.owner)) }
            };
        }

        private JToken getPlurks(Call c)
        {
            switch (c["filter"] ?? string.Empty)
            {
                case "":
                    return Listing(c, false, (u, p) => true);
                case "only_user":
                    return Listing(c, false, (u, p) => p.owner == u.id);
                case "only_responded":
                    return Listing(c, false, (u, p) => p.responses.Exists(r => r.user == u.id));
                case "only_private":
                    return Listing(c, false, (u, p) => p.limited_to != null);
                default:
                    throw new Refused("Invalid filter");
            }
        }

        private JToken getUnreadCount(Call c)
        {
            var user = Login(c);
            var unread = Timeline(user).Where(p => IsUnread(user, p)).ToList();
            return new JObject
            {
                { "all", unread.Count },
                { "my", unread.Count(p => p.owner == user.id) },
                { "private", unread.Count(p => p.limited_to != null) },
                { "responded", unread.Count(p => p.responses.Exists(r => r.user == user.id)) }
            };
        }

        private JToken getPlurk(Call c)
        {
            var user = Login(c);
            var plurk = Visible(user, Number(c, "plurk_id"));
            return new JObject
            {
                { "plurk", Record(plurk, user) },
                { "user", Record(users[plurk.owner - 1]) }
            };
        }

        private JToken plurkAdd(Call c)
        {
            var user = Login(c);
            var plurk = new Plurk();
            plurk.content_raw = Content(c);
            plurk.qualifier = Verb(c);
            if (!int.TryParse(c["no_comments"] ?? "0", out plurk.no_comments) || plurk.no_comments < 0 || plurk.no_comments > 2)
            {
                throw new Refused("Invalid no_comments");
            }
            if (c["limited_to"] != null)
            {
                plurk.limited_to = Ids(c["limited_to"]);
                if (plurk.limited_to.Exists(id => id < 0 || id > users.Count))
                {
                    throw new Refused("Invalid limited_to");
                }
            }
            plurk.id = ++lastPlurkId;
            plurk.owner = user.id;
            plurk.lang = c["lang"] ?? "en";
            plurk.posted = Now();
            plurks[plurk.id] = plurk;
            Notify(plurk, user);
            return Record(plurk, user);
        }

        private JToken plurkEdit(Call c)
        {
            var plurk = Owned(c);
            plurk.content_raw = Content(c);
            return Record(plurk, c.user);
        }

        private JToken plurkDelete(Call c)
        {
            plurks.Remove(Owned(c).id);
            return Done();
        }

        /// <summary>
        /// Changes every plurk of the ids, or none when one of them is not to be seen.
        /// </summary>
        private JToken Mark(Call c, Action<User, Plurk> change)
        {
            var user = Login(c);
            var list = Ids(c["ids"]).Select(id => Visible(user, id)).ToList();
            foreach (var plurk in list)
            {
                change(user, plurk);
            }
            return Done();
        }

        private JToken getResponses(Call c)
        {
            var plurk = Visible(c.user, Number(c, "plurk_id"));
            var page = plurk.responses.Skip(Number(c, "from_response")).Take(5).ToList();
            return new JObject
            {
                { "responses", new JArray(page.Select(Record)) },
                { "response_count", plurk.responses.Count },
                { "responses_seen", Seen(c.user, plurk) },
                { "friends", UserMap(page.Select(r => r.user)) }
            };
        }

        private JToken responseAdd(Call c)
        {
            var user = Login(c);
            var plurk = Visible(user, Number(c, "plurk_id"));
            var owner = users[plurk.owner - 1];
            if (user != owner && (plurk.no_comments == 2 || plurk.no_comments == 1 && !owner.friends.Contains(user.id)
                || owner.blocked.Contains(user.id)))
            {
                throw new Refused("Responses are not allowed");
            }
            var response = new Response();
            response.content_raw = Content(c);
            response.qualifier = Verb(c);
            response.id = ++lastResponseId;
            response.plurk_id = plurk.id;
            response.user = user.id;
            response.lang = c["lang"] ?? plurk.lang;
            response.posted = Now();
            plurk.responses.Add(response);
            Notify(plurk, user);
            MarkRead(user, plurk);
            return Record(response);
        }

        private JToken responseDelete(Call c)
        {
            var user = Login(c);
            var plurk = Visible(user, Number(c, "plurk_id"));
            var response_id = Number(c, "response_id");
            var response = plurk.responses.Find(r => r.id == response_id);
            if (response == null || response.user != user.id && plurk.owner != user.id)
            {
                throw new Refused("Response not found");
            }
            plurk.responses.Remove(response);
            return Done();
        }
    }
}
