using System;
using PlurkApi;
using Xunit;

namespace PlurkApiTests
{
    public class PlurkTests
    {
        [Fact]
        public void PollingReturnsNewPlurksAndCountsThemUnread()
        {
            var poster = StandIn.User("pol");
            var reader = StandIn.User("pol");
            Assert.True(reader.setFollowing(poster.uid, true));
            var since = DateTime.Now.AddMinutes(-1);
            var first = poster.plurkAdd(lang.en, Qualifier.says, "poll one", "0", "");
            var second = poster.plurkAdd(lang.en, Qualifier.loves, "poll two", "0", "");

            // The two-argument getPlurks returns plurks posted after the given time, newest first.
            // A minute back catches both plurks; a minute ahead catches none.
            var polled = reader.getPlurks(since, 10);
            Assert.Equal(new[] { second, first }, polled.ConvertAll(p => p.plurk_id));
            // Qualifier.says comes back as a colon, while other qualifiers come back by name.
            Assert.Equal(":", polled[1].qualifier);
            Assert.Equal("loves", polled[0].qualifier);
            Assert.Equal(1, polled[0].is_unread);
            Assert.Empty(reader.getPlurks(DateTime.Now.AddMinutes(1), 10));

            var count = reader.getUnreadCount();
            Assert.Equal(2, count.all);
            Assert.Equal(0, count.my);
            // Both plurks are unread for the reader, who follows the poster. Neither counts as my,
            // since the reader owns neither. The poster has nothing unread, because posting does
            // not notify the poster.
            Assert.Equal(0, poster.getUnreadCount().all);
        }

        [Fact]
        public void TimelineFiltersAndReadsSingleAndUnreadPlurks()
        {
            var owner = StandIn.User("tl");
            var other = StandIn.User("tl");
            var own = owner.plurkAdd(lang.en, Qualifier.says, "mine", "0", "");
            // Limiting the plurk to owner puts it on owner's timeline and under the only_private
            // filter. The & in the text checks the encoding below.
            var limited = other.plurkAdd(lang.en, Qualifier.asks, "for you & me", "0", owner.username);

            Assert.Equal(new[] { limited, own }, owner.getPlurks(DateTime.Now, 10, "").ConvertAll(p => p.plurk_id));
            Assert.Equal(new[] { own }, owner.getPlurks(DateTime.Now, 10, "only_user").ConvertAll(p => p.plurk_id));
            Assert.Equal(new[] { limited }, owner.getPlurks(DateTime.Now, 10, "only_private").ConvertAll(p => p.plurk_id));
            // Only the limited plurk is unread for owner, because owner's own post did not notify
            // owner.
            Assert.Equal(new[] { limited }, owner.getUnreadPlurks(DateTime.Now, 10).ConvertAll(p => p.plurk_id));
            Assert.Single(owner.getPlurks(DateTime.Now, 1, ""));

            // The plurk still parses under th-TH. content holds content_raw HTML-encoded, so &
            // becomes &amp;, and plurk_type 1 marks a limited plurk.
            var plurk = StandIn.InCulture("th-TH", () => owner.getPlurk(limited));
            Assert.Equal("for you & me", plurk.content_raw);
            Assert.Equal("for you &amp; me", plurk.content);
            Assert.Equal(other.uid, plurk.owner_id);
            Assert.Equal(1, plurk.plurk_type);
        }

        [Fact]
        public void PlurkAddReachesNamedUsersOrFriendsOnly()
        {
            var poster = StandIn.User("add");
            var named = StandIn.User("add");
            var friend = StandIn.User("add");
            StandIn.Befriend(poster, friend);

            var toNamed = poster.plurkAdd(lang.en, Qualifier.says, "hi named", "0", named.username);
            var toFriends = poster.plurkAdd(lang.en, Qualifier.says, "hi friends", "0", "only-friends");
            // A plurk limited to one named user is hidden from a friend who is not named. A
            // friends-only plurk is hidden from a named user who is not a friend. A hidden plurk
            // reads as null.
            Assert.NotNull(named.getPlurk(toNamed));
            Assert.Null(friend.getPlurk(toNamed));
            Assert.NotNull(friend.getPlurk(toFriends));
            Assert.Null(named.getPlurk(toFriends));
            // An unknown nick in the limit list makes plurkAdd return -1.
            Assert.Equal(-1, poster.plurkAdd(lang.en, Qualifier.says, "lost", "0", "nobody_at_all"));
        }

        [Fact]
        public void OnlyTheOwnerEditsAndDeletes()
        {
            var owner = StandIn.User("edt");
            var other = StandIn.User("edt");
            var id = owner.plurkAdd(lang.en, Qualifier.says, "before", "0", "");
            // Another user can neither edit nor delete the plurk. After the owner deletes it,
            // reading it gives null.
            Assert.False(other.plurkEdit(id, "hijack"));
            Assert.False(other.plurkDelete(id));

            Assert.True(owner.plurkEdit(id, "after"));
            Assert.Equal("after", owner.getPlurk(id).content_raw);
            Assert.True(owner.plurkDelete(id));
            Assert.Null(owner.getPlurk(id));
        }

        [Fact]
        public void MuteUnmuteAndMarkAsReadChangeTheUnreadCount()
        {
            var poster = StandIn.User("mut");
            var reader = StandIn.User("mut");
            Assert.True(reader.setFollowing(poster.uid, true));
            var id = poster.plurkAdd(lang.en, Qualifier.says, "quiet", "0", "");
            var ids = new[] { id.ToString() };
            Assert.Equal(1, reader.getUnreadCount().all);

            Assert.True(reader.mutePlurks(ids));
            Assert.Equal(0, reader.getUnreadCount().all);
            // A muted plurk drops out of the unread count and reports is_unread 2 until it is
            // unmuted.
            Assert.Equal(2, reader.getPlurk(id).is_unread);
            Assert.True(reader.unmutePlurks(ids));
            Assert.Equal(1, reader.getUnreadCount().all);
            // The server resolves every id before changing any, so one unknown id fails the whole
            // call and the plurk stays unread.
            Assert.False(reader.markAsRead(new[] { id.ToString(), "999999" }));
            Assert.Equal(1, reader.getUnreadCount().all);
            Assert.True(reader.markAsRead(ids));
            Assert.Equal(0, reader.getUnreadCount().all);
        }

        [Fact]
        public void AllResponsesAreReadPastTheFirstPage()
        {
            var owner = StandIn.User("rsp");
            var id = owner.plurkAdd(lang.en, Qualifier.says, "talk", "0", "");
            for (var i = 0; i < 7; i++)
            {
                Assert.True(owner.responseAdd(Qualifier.says, string.Format("reply {0}", i), id));
            }

            var all = owner.getAllResponses(id);
            Assert.Equal(7, all.Count);
            Assert.Equal("reply 6", all[6].content_raw);
            Assert.Equal(2, owner.getResponses(id, 5).Count);
            Assert.Equal(7, owner.getPlurk(id).response_count);
        }

        [Fact]
        public void ResponsesAreAddedAndDeletedWhereTheyAreAllowed()
        {
            var owner = StandIn.User("rad");
            var responder = StandIn.User("rad");
            var open = owner.plurkAdd(lang.en, Qualifier.says, "open", "0", "");
            // no_comments 2 shuts out every responder except the owner. The owner's 150-character
            // response is cut to 140 characters rather than refused.
            var closed = owner.plurkAdd(lang.en, Qualifier.says, "closed", "2", "");
            Assert.True(responder.responseAdd(Qualifier.likes, "nice one", open));
            Assert.False(responder.responseAdd(Qualifier.likes, "nice one", closed));
            Assert.True(owner.responseAdd(Qualifier.says, new string('r', 150), closed));
            // Worked case: the responder's response made open unread for the owner. The owner's
            // own response on closed notified only others and marked closed read for the owner, so
            // my is 1.
            Assert.Equal(1, owner.getUnreadCount().my);

            var response = owner.getResponses(open, 0)[0];
            Assert.Equal(responder.uid, response.user_id);
            // The responder may delete its own response on another user's plurk.
            Assert.True(responder.responseDelete(response.id, open));
            Assert.Empty(owner.getResponses(open, 0));
        }
    }
}
