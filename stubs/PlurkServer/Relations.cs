// Part of the stand-in for the Plurk API server (see StandInServer.cs): friends, fans, following
// and alerts.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PlurkServer
{
    public partial class StandInServer
    {
        private const string Request = "friendship_request";
        private const string Pending = "friendship_pending";

        /// <summary>
        /// The key under which an alert of each type carries the other user.
        /// </summary>
        private static readonly Dictionary<string, string> alertKeys = new Dictionary<string, string>
        {
            { Request, "from_user" },
            { Pending, "to_user" },
            { "friendship_accepted", "friend_info" },
            { "new_fan", "new_fan" },
            { "new_friend", "new_friend" }
        };

        /// <summary>
        /// Those who follow the user and are not friends.
        /// </summary>
        private IEnumerable<User> Fans(User user)
        {
            return users.Where(u => IsFan(u, user));
        }

        private static bool IsFan(User fan, User user)
        {
            return fan.following.Contains(user.id) && !user.friends.Contains(fan.id);
        }

        /// <summary>
        /// Another known user than the one logged in.
        /// </summary>
        private User Other(Call c, string name)
        {
            var other = Find(c[name]);
            if (other == Login(c))
            {
                throw new Refused("Can't do that to yourself");
            }
            return other;
        }

        private static bool HasRequest(User user, User asker)
        {
            return user.active.Exists(a => a.type == Request && a.other == asker.id);
        }

        private static void Archive(User user, Predicate<Alert> match)
        {
            user.history.AddRange(user.active.FindAll(match));
            user.active.RemoveAll(match);
        }

        /// <summary>
        /// Takes the asker's request off the user's active alerts, and the asker's pending alert with it.
        /// </summary>
        private static void Close(User user, User asker)
        {
            Archive(user, a => a.type == Request && a.other == asker.id);
            asker.active.RemoveAll(a => a.type == Pending && a.other == user.id);
        }

        private static void Accept(User user, User asker)
        {
            Close(user, asker);
            user.friends.Add(asker.id);
            asker.friends.Add(user.id);
            user.following.Add(asker.id);
            asker.following.Add(user.id);
            asker.active.Add(new Alert("friendship_accepted", user.id));
            user.active.Add(new Alert("new_friend", asker.id));
        }

        private static void MakeFan(User user, User asker)
        {
            Close(user, asker);
            asker.following.Add(user.id);
        }

        private static void Unfriend(User user, User other)
        {
            user.friends.Remove(other.id);
            other.friends.Remove(user.id);
            user.following.Remove(other.id);
            other.following.Remove(user.id);
        }

        private JArray Alerts(List<Alert> alerts)
        {
            return new JArray(Enumerable.Reverse(alerts).Select(a => new JObject
            {
                { "type", a.type },
                { "posted", a.posted.ToString("r") },
                { alertKeys[a.type], Record(users[a.other - 1]) }
            }));
        }

        private JToken becomeFriend(Call c)
        {
            var user = Login(c);
            var other = Other(c, "friend_id");
            if (other.blocked.Contains(user.id))
            {
                throw new Refused("Blocked");
            }
            if (HasRequest(user, other))
            {
                Accept(user, other);
            }
            else
            {
                other.active.Add(new Alert(Request, user.id));
                user.active.Add(new Alert(Pending, other.id));
            }
            return Done();
        }

        private JToken removeAsFriend(Call c)
        {
            var user = Login(c);
            var other = Other(c, "friend_id");
            if (!user.friends.Contains(other.id))
            {
                throw new Refused("Not friends");
            }
            Unfriend(user, other);
            return Done();
        }

        private JToken becomeFan(Call c)
        {
            var other = Other(c, "fan_id");
            c.user.following.Add(other.id);
            other.active.Add(new Alert("new_fan", c.user.id));
            return Done();
        }

        private JToken setFollowing(Call c)
        {
            var other = Other(c, "user_id");
            if (c["follow"] == "true")
            {
                c.user.following.Add(other.id);
            }
            else
            {
                c.user.following.Remove(other.id);
            }
            return Done();
        }

        private JToken getCompletion(Call c)
        {
            var user = Login(c);
            return UserMap(user.friends.Concat(user.following));
        }

        /// <summary>
        /// Answers the request of user_id, refused when there is none.
        /// </summary>
        private JToken Answer(Call c, Action<User, User> answer)
        {
            var user = Login(c);
            var asker = Find(c["user_id"]);
            if (!HasRequest(user, asker))
            {
                throw new Refused("No friendship request");
            }
            answer(user, asker);
            return Done();
        }

        private JToken AnswerAll(Call c, Action<User, User> answer)
        {
            var user = Login(c);
            foreach (var id in user.active.Where(a => a.type == Request).Select(a => a.other).Distinct().ToList())
            {
                answer(user, users[id - 1]);
            }
            return Done();
        }

        private JToken denyFriendship(Call c)
        {
            Close(Login(c), Find(c["user_id"]));
            return Done();
        }

        private JToken removeNotification(Call c)
        {
            var other = Find(c["user_id"]);
            Archive(Login(c), a => a.other == other.id);
            return Done();
        }
    }
}
