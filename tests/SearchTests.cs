/*
 * Checks the search, block, clique, raw page and avatar calls of the PlurkApi client, with users
 * made through StandIn. Lists are compared in order, and paged calls are checked past their first
 * page.
 */
using System.Collections.Generic;
using PlurkApi;
using Xunit;
using Client = PlurkApi.PlurkApi;

namespace PlurkApiTests
{
    public class SearchTests
    {
        [Fact]
        public void PlurkSearchFindsPublicPlurksWithEveryWordAndPagesByPlurkId()
        {
            var poster = StandIn.User("ps");
            var word = StandIn.Nick("word");
            var ids = new List<int>();
            for (var i = 0; i < 3; i++)
            {
                ids.Add(poster.plurkAdd(lang.en, Qualifier.says, string.Format("Find {0} here", word), "0", ""));
            }
            // Of the five plurks holding the word, only the three public ones that also hold find
            // should match. The friends-only plurk and the plurk with the word alone are left out.
            poster.plurkAdd(lang.en, Qualifier.says, string.Format("find {0} in private", word), "0", "only-friends");
            poster.plurkAdd(lang.en, Qualifier.says, word, "0", "");

            // A client that is not logged in searches in mixed case and in a different word order,
            // so matching ignores both. Results come newest first.
            var found = new Client("key").plurkSearch(string.Format("{0} FIND", word));
            Assert.Equal(new[] { ids[2], ids[1], ids[0] }, found.ConvertAll(p => p.plurk_id));
            // Passing ids[2] as the offset gives the plurks older than it: ids[1], then ids[0].
            Assert.Equal(new[] { ids[1], ids[0] }, poster.plurkSearch(word + " find", ids[2]).ConvertAll(p => p.plurk_id));
        }

        [Fact]
        public void AllUserSearchPagesPastTen()
        {
            var tag = StandIn.Nick("us");
            for (var i = 0; i < 12; i++)
            {
                Assert.NotNull(StandIn.Register(string.Format("{0}x{1}", tag, i)));
            }

            var api = new Client("key");
            // Twelve nicks share the tag. The upper-case search finds all 12, while page 0 of
            // userSearch stops at 10.
            Assert.Equal(12, api.allUserSearch(tag.ToUpper()).Count);
            Assert.Equal(10, api.userSearch(tag, 0).Count);
        }

        [Fact]
        public void BlocksAreListedStopResponsesAndAreLifted()
        {
            var me = StandIn.User("blk");
            var blocked = new List<Client>();
            for (var i = 0; i < 6; i++)
            {
                blocked.Add(StandIn.User("blk"));
                Assert.True(me.block(blocked[i].uid));
            }
            // Blocks are listed in the order they were made.
            Assert.Equal(blocked.ConvertAll(b => b.uid), me.getAllBlocks().ConvertAll(u => u.id));

            var id = me.plurkAdd(lang.en, Qualifier.says, "keep out", "0", "");
            // A blocked user can neither respond to the blocker's plurk nor ask for friendship.
            // After unblocking, the response goes through and five blocks remain.
            Assert.False(blocked[0].responseAdd(Qualifier.says, "let me in", id));
            Assert.False(blocked[0].becomeFriend(me.uid));
            Assert.True(me.unblock(blocked[0].uid));
            Assert.True(blocked[0].responseAdd(Qualifier.says, "let me in", id));
            Assert.Equal(5, me.getAllBlocks().Count);
        }

        [Fact]
        public void CliquesAreCreatedFilledRenamedAndEmptied()
        {
            var me = StandIn.User("clq");
            var one = StandIn.User("clq");
            var two = StandIn.User("clq");
            Assert.True(me.createClique("team"));
            // A clique name can be created only once, and adding to an unknown clique fails.
            Assert.False(me.createClique("team"));
            Assert.True(me.addClique("team", one.uid));
            Assert.True(me.addClique("team", two.uid));
            Assert.False(me.addClique("nope", one.uid));
            Assert.Equal(new[] { one.uid, two.uid }, me.getClique("team").ConvertAll(u => u.id));

            Assert.True(me.renameClique("team", "crew"));
            // After a rename, only the new name is listed. Removing the same member twice fails
            // the second time, and removing the last member leaves an empty clique.
            Assert.Equal(new[] { "crew" }, me.getCliques());
            Assert.True(me.removeClique("crew", one.uid));
            Assert.False(me.removeClique("crew", one.uid));
            Assert.True(me.removeClique("crew", two.uid));
            Assert.Empty(me.getClique("crew"));
        }

        [Fact]
        public void GetPagesFetchesWithTheSession()
        {
            var api = StandIn.User("page");
            var page = api.GetPages(string.Format("{0}/Profile/getOwnProfile?api_key=key", StandIn.ApiUrl));
            // GetPages returns the raw JSON text of a call made with the session, so the nick
            // appears as a quoted field.
            Assert.Contains(string.Format("\"nick_name\": \"{0}\"", api.username), page);
        }

        [Fact]
        public void AvatarUrlFollowsTheProfileImage()
        {
            var api = StandIn.User("ava");
            var standIn = api.getOwnProfile().user_info;
            var numbered = new user_info("{\"uid\": 42, \"has_profile_image\": 1, \"avatar\": 3}");
            var plain = new user_info("{\"uid\": 42, \"has_profile_image\": 1, \"avatar\": null}");
            // Without a profile image, the StandIn user gets the default image numbered by uid.
            // With has_profile_image 1, a numeric avatar is added after the size name, and the big
            // size uses jpg.
            Assert.Equal(string.Format("http://www.plurk.com/static/default_{0}.gif", api.uid), standIn.getAvatarUrl(AvatarSize.small));
            Assert.Equal("http://avatars.plurk.com/42-medium3.gif", numbered.getAvatarUrl(AvatarSize.medium));
            Assert.Equal("http://avatars.plurk.com/42-big.jpg", plain.getAvatarUrl(AvatarSize.big));
        }
    }
}
