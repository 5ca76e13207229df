// A short example of the library as a caller uses it. Point PLURK_API_URL at the API server, such as
// the stand-in in stubs/ (see README.md), and run: dotnet run --project example
using System;
using System.Collections.Generic;
using PlurkApi;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var api = new PlurkApi.PlurkApi("example_key");
            var birthday = new DateTime(1990, 1, 2);
            var ann = api.register("example_ann", "Ann Example", "secret1", "female", birthday, "ann@example.com");
            var bob = api.register("example_bob", "Bob Example", "secret1", "male", birthday, "bob@example.com");
            Console.WriteLine(string.Format("register example_ann: {0}", ann == null ? "refused (exists?)" : "id " + ann.id));
            Console.WriteLine(string.Format("register example_bob: {0}", bob == null ? "refused (exists?)" : "id " + bob.id));

            // C# evaluates arguments left to right, so api.uid is read only after login has
            // returned, not before it.
            Console.WriteLine(string.Format("login example_ann: {0}, uid {1}", api.login("example_ann", "secret1"), api.uid));
            // The result is checked for null because it is printed through its user_info and
            // counts.
            var own = api.getOwnProfile();
            if (own != null)
            {
                Console.WriteLine(string.Format("own profile: {0} ({1}), privacy {2}, {3} friends, {4} fans, {5} plurks",
                    own.user_info.nick_name, own.user_info.full_name, own.privacy, own.friends_count, own.fans_count, own.plurks.Count));
            }
            var other = api.getPublicProfile("example_bob");
            if (other != null)
            {
                Console.WriteLine(string.Format("public profile: {0} (id {1}), friends with us: {2}, readable: {3}",
                    other.user_info.nick_name, other.user_info.id, other.are_friends, other.has_read_permission));
            }

            var values = new Dictionary<string, string> { { "display_name", "Ann_at_" + DateTime.Now.ToString("HHmmss") } };
            Console.WriteLine(string.Format("update display_name: {0}", api.update("secret1", values)));
            // The profile is fetched again so the printed display_name shows what the server now
            // holds, not the copy from before the update.
            own = api.getOwnProfile();
            Console.WriteLine(string.Format("display_name now: {0}", own == null ? "(no profile)" : own.user_info.display_name));
            Console.WriteLine(string.Format("logout: {0}", api.logout()));
        }
    }
}
