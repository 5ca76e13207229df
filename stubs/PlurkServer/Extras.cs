// Part of the stand-in for the Plurk API server (see StandInServer.cs): plurk and user search,
// blocks and cliques.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace PlurkServer
{
    public partial class StandInServer
    {
        private static bool Holds(string text, string word)
        {
            return text != null && text.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private JToken plurkSearch(Call c)
        {
            var words = (c["query"] ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var below = c["offset"] == null ? int.MaxValue : Number(c, "offset");
            var found = plurks.Values.Where(p => p.limited_to == null && p.id < below && words.All(w => Holds(p.content_raw, w)))
                .OrderByDescending(p => p.id).ToList();
            var page = found.Take(20).ToList();
            return new JObject
            {
                { "plurks", Records(c.user, page) },
                { "users", UserMap(page.Select(p => p.owner)) },
                { "has_more", found.Count > page.Count },
                { "last_offset", page.Count == 0 ? 0 : page[page.Count - 1].id }
            };
        }

        private JToken userSearch(Call c)
        {
            var query = c["query"] ?? string.Empty;
            var found = users.Where(u => Holds(u.nick_name, query) || Holds(u.display_name, query) || Holds(u.full_name, query))
                .Take(60).ToList();
            return new JObject
            {
                { "users", Page(found, c, 10) },
                { "counts", found.Count }
            };
        }

        private JToken getBlocks(Call c)
        {
            var user = Login(c);
            return new JObject
            {
                { "total", user.blocked.Count },
                { "users", Page(Users(user.blocked), c, 5) }
            };
        }

        /// <summary>
        /// Ends friendship and following between the two and drops the other's requests.
        /// </summary>
        private JToken block(Call c)
        {
            var other = Other(c, "user_id");
            c.user.blocked.Add(other.id);
            Unfriend(c.user, other);
            Close(c.user, other);
            return Done();
        }

        private JToken unblock(Call c)
        {
            var other = Other(c, "user_id");
            c.user.blocked.Remove(other.id);
            return Done();
        }

        private List<int> Clique(Call c, string name)
        {
            List<int> members;
            if (!Login(c).cliques.TryGetValue(c[name] ?? string.Empty, out members))
            {
                throw new Refused("Clique not found");
            }
            return members;
        }

        private static string NewClique(User user, string name)
        {
            if (string.IsNullOrEmpty(name) || user.cliques.ContainsKey(name))
            {
                throw new Refused("Invalid clique name");
            }
            return name;
        }

        private JToken createClique(Call c)
        {
            var user = Login(c);
            user.cliques[NewClique(user, c["clique_name"])] = new List<int>();
            return Done();
        }

        private JToken renameClique(Call c)
        {
            var members = Clique(c, "clique_name");
            var name = NewClique(c.user, c["new_name"]);
            c.user.cliques.Remove(c["clique_name"]);
            c.user.cliques[name] = members;
            return Done();
        }

        private JToken addClique(Call c)
        {
            var members = Clique(c, "clique_name");
            var user = Find(c["user_id"]);
            if (!members.Contains(user.id))
            {
                members.Add(user.id);
            }
            return Done();
        }

        private JToken removeClique(Call c)
        {
            var members = Clique(c, "clique_name");
            if (!members.Remove(Find(c["user_id"]).id))
            {
                throw new Refused("User not in clique");
            }
            return Done();
        }
    }
}
