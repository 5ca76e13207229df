/*
 * Checks the friendship, fan and following calls of the PlurkApi client and the alerts they raise,
 * with users made through StandIn. Lists are compared as ordered arrays of ids, so the order of
 * each list matters.
 */
using System;
using System.Collections.Generic;
using PlurkApi;
using Xunit;

namespace PlurkApiTests
{
    public class FriendTests
    {
        /// <summary>
        /// Reduces a user list to its ids, kept in list order, so that Assert.Equal can compare
        /// them.
        /// </summary>
        private static List<int> Ids(user_infos users)
        {
            return users.ConvertAll(u => u.id);
        }

        [Fact]
        public void FriendshipIsAskedAcceptedAndEnded()
        {
            var one = StandIn.User("frd");
            var two = StandIn.User("frd");
            var three = StandIn.User("frd");
            Assert.True(one.becomeFriend(two.uid));
            // A request from one side leaves the friend list empty. The friendship stands only
            // once two asks back.
            Assert.Empty(one.getAllFriends());
            Assert.True(two.becomeFriend(one.uid));
            Assert.Equal(new[] { two.uid }, Ids(one.getAllFriends()));
            Assert.Equal(new[] { one.uid }, Ids(two.getFriends(0)));
            Assert.Contains(two.uid, one.getCompletion());

            Assert.True(three.becomeFriend(one.uid));
            // addAsFriend accepts three's pending request. A second call has nothing left to
            // accept and returns false.
            Assert.True(one.addAsFriend(three.uid));
            Assert.False(one.addAsFriend(three.uid));
            Assert.Equal(new[] { two.uid, three.uid }, Ids(one.getAllFriends(one.uid)));
            Assert.Equal(2, one.getOwnProfile().friends_count);

            // A second removal of the same friend returns false. Afterwards, both the friend list
            // and the completion list hold only three.
            Assert.True(one.removeFriend(two.uid));
            Assert.False(one.removeFriend(two.uid));
            Assert.Equal(new[] { three.uid }, Ids(one.getAllFriends()));
            Assert.Equal(new[] { three.uid }, one.getCompletion());
        }

        [Fact]
        public void FansAndFollowingsAreListedAndFollowedPlurksReachTheTimeline()
        {
            var star = StandIn.User("fan");
            var fan = StandIn.User("fan");
            var follower = StandIn.User("fan");
            Assert.True(fan.becomeFan(star.uid));
            Assert.True(follower.setFollowing(star.uid, true));
            // A fan made by becomeFan and one made by setFollowing both show in the fans list, in
            // the order they joined.
            Assert.Equal(new[] { fan.uid, follower.uid }, Ids(star.getAllFans()));
            Assert.Equal(new[] { star.uid }, Ids(follower.getAllFollowings()));
            Assert.True(follower.getPublicProfile(star.username).is_fan);

            var id = star.plurkAdd(lang.en, Qualifier.says, "for my fans", "0", "");
            // The followed user's plurk is the newest one on the follower's timeline when listing
            // back from now.
            Assert.Equal(id, follower.getPlurks(DateTime.Now, 10, "")[0].plurk_id);

            // Stopping following also takes the follower off the star's fans, while the plain fan
            // stays.
            Assert.True(follower.setFollowing(star.uid, false));
            Assert.Empty(follower.getFollowings(0));
            Assert.Equal(new[] { fan.uid }, Ids(star.getFans(0)));
        }

        [Fact]
        public void AllFriendsArePagedPastTen()
        {
            var hub = StandIn.User("hub");
            var ids = new List<int>();
            for (var i = 0; i < 11; i++)
            {
                var asker = StandIn.User("many");
                Assert.True(asker.becomeFriend(hub.uid));
                ids.Add(asker.uid);
            }
            // All 11 pending requests are accepted at once. The full list returns all 11 in asking
            // order, while page 0 holds only 10, so getAllFriends must read past the first page.
            Assert.True(hub.addAllAsFriends());

            Assert.Equal(ids, Ids(hub.getAllFriends()));
            Assert.Equal(10, hub.getFriends(0).Count);
        }

        [Fact]
        public void AnsweredAlertsMoveToHistory()
        {
            var me = StandIn.User("alr");
            var askers = new List<PlurkApi.PlurkApi>();
            for (var i = 0; i < 5; i++)
            {
                askers.Add(StandIn.User("alr"));
                Assert.True(askers[i].becomeFriend(me.uid));
            }
            Assert.Equal(5, me.getActive().Count);
            // Requests come newest first. askers[0] asked first, so it sits last, at index 4.
            Assert.Equal(askers[0].uid, me.getFriendRequests()[4].user_info.id);
            Assert.Equal("friendship_request", me.getFriendRequests()[0].type);

            Assert.True(me.addAsFan(askers[0].uid));
            Assert.True(me.denyFriendship(askers[1].uid));
            // removeNotification drops the alert without answering it. addAsFan for that user then
            // fails, and addAllAsFan accepts only askers 3 and 4.
            Assert.True(me.removeNotification(askers[2].uid));
            Assert.False(me.addAsFan(askers[2].uid));
            Assert.True(me.addAllAsFan());

            // All five alerts, whether answered or removed, move to history. The denied asker has
            // no alert left, while the asker whose alert was removed still sees its request
            // pending.
            Assert.Empty(me.getActive());
            Assert.Equal(5, me.getHistory().Count);
            Assert.Equal(new[] { askers[0].uid, askers[3].uid, askers[4].uid }, Ids(me.getAllFans()));
            Assert.Empty(me.getAllFriends());
            Assert.Empty(askers[1].getActive());
            Assert.Equal("friendship_pending", askers[2].getActive()[0].type);
        }
    }
}
