using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PlurkApi;
using PlurkServer;
using Xunit;
using Client = PlurkApi.PlurkApi;

namespace PlurkApiTests
{
    /// <summary>
    /// Starts the stand-in API server once, on a free loopback port, points the library at it
    /// through PLURK_API_URL, and makes users with nick names of their own.
    /// </summary>
    public static class StandIn
    {
        public const string Password = "se+cr&et1";
        public static readonly string ApiUrl;
        private static int count;

        static StandIn()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            new StandInServer(port).Start();
            ApiUrl = string.Format("http://127.0.0.1:{0}/API", port);
            Environment.SetEnvironmentVariable("PLURK_API_URL", ApiUrl);
        }

        public static string Nick(string tag)
        {
            return string.Format("{0}_{1}", tag, Interlocked.Increment(ref count));
        }

        public static user_info Register(string nick)
        {
            return new Client("key").register(nick, "Full " + nick, Password, "male", new DateTime(1990, 1, 2), nick + "@example.com");
        }

        /// <summary>
        /// A new user, logged in.
        /// </summary>
        public static Client User(string tag)
        {
            var nick = Nick(tag);
            Assert.NotNull(Register(nick));
            var api = new Client("key");
            Assert.True(api.login(nick, Password));
            return api;
        }

        /// <summary>
        /// Makes a call with the given culture as the current one.
        /// </summary>
        public static T InCulture<T>(string name, Func<T> call)
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(name);
            try
            {
                return call();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        public static void Befriend(Client one, Client other)
        {
            Assert.True(one.becomeFriend(other.uid));
            Assert.True(other.becomeFriend(one.uid));
        }
    }
}
