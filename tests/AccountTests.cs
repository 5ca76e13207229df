/*
 * Checks the account calls of the PlurkApi client: registering, logging in and out, changing
 * settings, and reading own and public profiles. Each test makes its own users through the StandIn
 * helpers. The cases pair a call that should work with inputs the client is expected to turn down,
 * which come back as null, false or -1.
 */
using System;
using System.Collections.Generic;
using PlurkApi;
using Xunit;
using Client = PlurkApi.PlurkApi;

namespace PlurkApiTests
{
    public class AccountTests
    {
        [Fact]
        public void RegisterStoresTheUserAndRefusesBadOrTakenNickNames()
        {
            var nick = StandIn.Nick("reg");
            var api = new Client("key");
            // Registering inside InCulture with th-TH, whose default .NET calendar is the Thai
            // Buddhist one, checks that the birth date comes back unchanged, both on the returned
            // user and through the public profile.
            var user = StandIn.InCulture("th-TH", () => api.register(nick, "Reg & User", "secret1", "female", new DateTime(1991, 2, 3), "reg@example.com"));
            Assert.Equal(nick, user.nick_name);
            Assert.Equal("Reg & User", user.full_name);
            Assert.Equal(new DateTime(1991, 2, 3), api.getPublicProfile(nick).user_info.date_of_birth);
            // The text female is expected back as gender 0.
            Assert.Equal(0, user.gender);
            Assert.Equal(new DateTime(1991, 2, 3), user.date_of_birth);
            // A refused registration gives null. The same nick in upper case counts as taken, and
            // a dash is not accepted in a nick.
            Assert.Null(api.register(nick.ToUpper(), "Reg User", "secret1", "female", new DateTime(1991, 2, 3), "reg@example.com"));
            Assert.Null(api.register("no-dash", "Reg User", "secret1", "female", new DateTime(1991, 2, 3), "reg@example.com"));
        }

        [Fact]
        public void LoginOpensASessionThatLogoutEnds()
        {
            var nick = StandIn.Nick("log");
            var user = StandIn.Register(nick);
            var api = new Client("key");
            var ownProfile = string.Format("{0}/Profile/getOwnProfile?api_key=key", StandIn.ApiUrl);
            Assert.False(api.login(nick, "wrong"));
            Assert.False(api.isLogged);

            // Login matches the nick whatever its case, and uid then holds the id that register
            // gave.
            Assert.True(api.login(nick.ToUpper(), StandIn.Password));
            Assert.Equal(user.id, api.uid);
            Assert.True(api.logout());
            Assert.False(api.isLogged);
            // Once the client is logged out, a page that needs the session comes back as an empty
            // string.
            Assert.Equal(string.Empty, api.GetPages(ownProfile));
        }

        [Fact]
        public void UpdateStoresTheSettingsOnlyWithTheRightPasswordAndValues()
        {
            var api = StandIn.User("upd");
            var values = new Dictionary<string, string> { { "display_name", "Shown" }, { "privacy", "only_friends" }, { "full_name", "New & Name" } };
            Assert.True(api.update(StandIn.Password, values));
            // A wrong password or an unknown privacy value makes update return false, and the
            // profile read below shows that neither call changed the stored values.
            Assert.False(api.update("wrong", new Dictionary<string, string> { { "full_name", "Other Name" } }));
            Assert.False(api.update(StandIn.Password, new Dictionary<string, string> { { "privacy", "nobody" } }));

            var profile = api.getOwnProfile();
            Assert.Equal("Shown", profile.user_info.display_name);
            Assert.Equal("only_friends", profile.privacy);
            Assert.Equal("New & Name", profile.user_info.full_name);
            // A new password holding + and & shows that these characters survive the request
            // encoding, because logging in with it must work.
            Assert.True(api.update(StandIn.Password, new Dictionary<string, string> { { "new_password", "new+pass&1" } }));
            Assert.True(api.login(api.username, "new+pass&1"));
        }

        [Fact]
        public void OwnProfileHoldsTheUserAndThePlurksNewestFirst()
        {
            var api = StandIn.User("own");
            var first = api.plurkAdd(lang.en, Qualifier.says, "first", "0", "");
            var second = api.plurkAdd(lang.en, Qualifier.says, "second", "0", "");

            var profile = api.getOwnProfile();
            Assert.Equal(api.uid, profile.user_info.id);
            Assert.Equal(api.username, profile.user_info.nick_name);
            // Without an update, the privacy is world.
            Assert.Equal("world", profile.privacy);
            Assert.True(profile.has_read_permission);
            Assert.Equal(new[] { second, first }, profile.plurks.ConvertAll(p => p.plurk_id));
            // A null user_info in the JSON gives a null property.
            Assert.Null(new ownProfile("{\"user_info\": null, \"fans_count\": null}").user_info);
        }

        [Fact]
        public void PublicProfileAndUserIdComeByNickNameWithinThePrivacySetting()
        {
            var owner = StandIn.User("pub");
            var reader = StandIn.User("rdr");
            var id = owner.plurkAdd(lang.en, Qualifier.says, "hello", "0", "");

            var profile = reader.getPublicProfile(owner.username);
            Assert.Equal(owner.uid, profile.user_info.uid);
            Assert.True(profile.has_read_permission);
            Assert.False(profile.are_friends);
            Assert.Equal(id, profile.plurks[0].plurk_id);
            Assert.Equal(owner.uid, reader.GetUserID(owner.username));
            Assert.Equal(-1, reader.GetUserID("nobody_here"));
            // A null fans_count is read as 0.
            Assert.Equal(0, new publicProfile("{\"fans_count\": null, \"user_info\": null}").fans_count);

            Assert.True(owner.update(StandIn.Password, new Dictionary<string, string> { { "privacy", "only_me" } }));
            // The public profile is also found by the uid written as text. Under only_me, the
            // reader loses read permission and sees no plurks.
            profile = reader.getPublicProfile(owner.uid.ToString());
            Assert.False(profile.has_read_permission);
            Assert.Empty(profile.plurks);
        }
    }
}
