// Part of the stand-in for the Plurk API server (see StandInServer.cs): the records it keeps in memory.
using System;
using System.Collections.Generic;

namespace PlurkServer
{
    /// <summary>
    /// An account with everything the stand-in keeps for it.
    /// </summary>
    public class User
    {
        public int id;
        public string nick_name;
        public string full_name;
        public string display_name;
        public string password;
        public string email;
        public string date_of_birth;
        public string privacy = "world";
        public int gender;
        public readonly HashSet<int> friends = new HashSet<int>();
        public readonly HashSet<int> following = new HashSet<int>();
        public readonly HashSet<int> blocked = new HashSet<int>();
        public readonly HashSet<int> unread = new HashSet<int>();
        public readonly HashSet<int> muted = new HashSet<int>();
        /// <summary>
        /// How many responses of each plurk the user has read.
        /// </summary>
        public readonly Dictionary<int, int> seen = new Dictionary<int, int>();
        public readonly List<Alert> active = new List<Alert>();
        public readonly List<Alert> history = new List<Alert>();
        public readonly Dictionary<string, List<int>> cliques = new Dictionary<string, List<int>>();
    }

    public class Plurk
    {
        public int id;
        public int owner;
        public string content_raw;
        public string qualifier;
        public string lang;
        public int no_comments;
        /// <summary>
        /// null for a public plurk; 0 in the list stands for the owner's friends.
        /// </summary>
        public List<int> limited_to;
        public DateTime posted;
        public readonly List<Response> responses = new List<Response>();
    }

    public class Response
    {
        public int id;
        public int plurk_id;
        public int user;
        public string content_raw;
        public string qualifier;
        public string lang;
        public DateTime posted;
    }

    /// <summary>
    /// A notification about another user.
    /// </summary>
    public class Alert
    {
        public readonly string type;
        public readonly int other;
        public readonly DateTime posted;

        public Alert(string type, int other)
        {
            this.type = type;
            this.other = other;
            posted = StandInServer.Now();
        }
    }

    /// <summary>
    /// A refused call; the server answers it with HTTP 400 and the message as error_text.
    /// </summary>
    public class Refused : Exception
    {
        public Refused(string message) : base(message)
        {
        }
    }
}
