/*
 * Turns JSON text from the Plurk service into plain data objects, and defines a few fixed value
 * sets used with it. Each class takes a JSON string in its constructor, parses it with
 * JObject.Parse and copies known keys into properties, using defaults for keys that are absent. An
 * empty object leaves every property at its default. Nested objects are passed on as JSON text:
 * the profile classes and alert build user_info from a sub-object, and the profiles build a plurks
 * list by constructing a plurk from each array element. user_info also builds avatar image URLs
 * and compares instances by id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace PlurkApi
{
    /// <summary>
    /// getAvatarUrl writes these member names into avatar URLs through string.Format, so renaming a
    /// member changes the URLs it builds.
    /// </summary>
    public enum AvatarSize
    {
        small = 0, medium = 1, big = 2
    }
    /// <summary>
    /// The @ prefix on the last member only lets a C# keyword serve as a name; the member's text is
    /// "is".
    /// </summary>
    public enum Qualifier
    {
        freestyle,
        loves,
        likes,
        shares,
        gives,
        hates,
        wants,
        wishes,
        needs,
        will,
        hopes,
        asks,
        has,
        was,
        wonders,
        feels,
        thinks,
        says,
        @is
    }
    public enum lang
    {
        en, pt_BR, cn, ca, el, dk, de, es, sv, nb, hi, ro, hr, fr, ru, it, ja, he, hu, ne, th, ta_fp, @in, pl, ar, fi, tr_ch, tr, ga, sk,uk,fa
    }
    /// <summary>
    /// Holds four unread counters read from one JSON object; a key absent from it leaves that
    /// counter at 0.
    /// </summary>
    public class unreadCount
    {
        private int _all;
        private int _my;
        private int _private;
        private int _responded;
        public int all
        {
            get { return _all; }
            set { this._all = value; }
        }
        public int my
        {
            get { return _my; }
            set { this._my = value; }
        }
        public int @private
        {
            get { return _private; }
            set { this._private = value; }
        }
        public int responded
        {
            get { return _responded; }
            set { this._responded = value; }
        }
        /// <summary>
        /// JObject.Parse throws if the text is not a JSON object. An empty object returns early,
        /// which gives the same all-zero result as an object that has none of the four keys.
        /// </summary>
        public unreadCount(string jsonString)
        {
            JObject result = JObject.Parse(jsonString);
            if (result.Count <= 0)
            {
                return;
            }
            else
            {
                // The indexer yields null only for a missing key, so this test covers absence; for
                // a present value, the explicit int cast does the conversion.
                all = result["all"] == null ? 0 : (int)result["all"];
                my = result["my"] == null ? 0 : (int)result["my"];
                @private = result["private"] == null ? 0 : (int)result["private"];
                responded = result["responded"] == null ? 0 : (int)result["responded"];
            }
        }
    }
    /// <summary>
    /// Profile of the signed-in account, with counts, privacy settings, its user_info and a list of
    /// posts.
    /// </summary>
    public class ownProfile
    {
        private int _fans_count;
        private int _friends_count;
        private int _alerts_count;
        private int _unread_count;
        private string _privacy;
        private bool _has_read_permission;

        private user_info _user_info;
        private user_infos _plurks_users;
        private plurks _plurks;

        public int fans_count
        {
            get { return _fans_count; }
            set { this._fans_count = value; }
        }
        public int friends_count
        {
            get { return _friends_count; }
            set { this._friends_count = value; }
        }
        public int alerts_count
        {
            get { return _alerts_count; }
            set { this._alerts_count = value; }
        }
        public int unread_count
        {
            get { return _unread_count; }
            set { this._unread_count = value; }
        }
        public string privacy
        {
            get { return _privacy; }
            set { this._privacy = value; }
        }
        public bool has_read_permission
        {
            get { return _has_read_permission; }
            set { this._has_read_permission = value; }
        }
        public user_info user_info
        {
            get { return _user_info; }
            set { this._user_info = value; }
        }
        public user_infos plurks_users
        {
            get { return _plurks_users; }
            set { this._plurks_users = value; }
        }
        public plurks plurks
        {
            get { return _plurks; }
            set { this._plurks = value; }
        }
        /// <summary>
        /// Unlike unreadCount, each scalar here is checked both for a missing key and for a JSON
        /// null, and either case gives 0, an empty string or false.
        /// </summary>
        public ownProfile(string jsonString)
        {
            JObject result = JObject.Parse(jsonString);
            if (result.Count <= 0)
            {
                return;
            }
            else
            {
                // Example: both {"fans_count": null} and an object with no fans_count key give
                // fans_count 0.
                fans_count = result["fans_count"] == null || result["fans_count"].Type == JTokenType.Null ? 0 : (int)result["fans_count"];
                alerts_count = result["alerts_count"] == null || result["alerts_count"].Type == JTokenType.Null ? 0 : (int)result["alerts_count"];
                friends_count = result["friends_count"] == null || result["friends_count"].Type == JTokenType.Null ? 0 : (int)result["friends_count"];
                unread_count = result["unread_count"] == null || result["unread_count"].Type == JTokenType.Null ? 0 : (int)result["unread_count"];
                privacy = result["privacy"] == null || result["privacy"].Type == JTokenType.Null ? string.Empty : (string)result["privacy"];
                // True only when the key exists, is not null and holds true; every other case
                // gives false.
                has_read_permission = result["has_read_permission"] != null && result["has_read_permission"].Type != JTokenType.Null && (bool)result["has_read_permission"];
                // The sub-object is serialized back to text and parsed again by the user_info
                // constructor. A missing or null key leaves user_info null.
                user_info = result["user_info"] == null || result["user_info"].Type == JTokenType.Null ? null : new user_info(result["user_info"].ToString());
                // plurks stays null when the key is absent, so callers cannot assume a list is
                // there; a present empty array gives an empty list.
                if (result["plurks"] != null)
                {
                    plurks = new plurks();
                    // Each array element becomes its own plurk, in array order.
                    foreach (JToken item in result["plurks"])
                    {
                        plurks.Add(new plurk(item.ToString()));
                    }
                }

            }
        }
    }
    /// <summary>
    /// Profile data for one user; Equals and GetHashCode treat two instances as the same user by id
    /// alone.
    /// </summary>
    public class user_info
    {
        private string _display_name;
        private string _relationship;
        private string _page_title;
        private string _nick_name;
        private string _location;
        private string _full_name;
        private string _timezone;
        private double _karma;
        private int _uid;
        /// <summary>
        /// Nullable so that getAvatarUrl can tell a missing avatar key apart from a value of 0.
        /// </summary>
        private int? _avatar;
        private int _has_profile_image;
        private int _gender;
        private int _recruited;
        private int _id;
        /// <summary>
        /// Stays DateTime.MinValue when the JSON has no usable birth date.
        /// </summary>
        private DateTime _date_of_birth;

        public string display_name
        {
            get { return _display_name; }
            set { this._display_name = value; }
        }
        public string relationship
        {
            get { return _relationship; }
            set { this._relationship = value; }
        }
        public string page_title
        {
            get { return _page_title; }
            set { this._page_title = value; }
        }
        public string nick_name
        {
            get { return _nick_name; }
            set { this._nick_name = value; }
        }
        public string location
        {
            get { return _location; }
            set { this._location = value; }
        }
        public string full_name
        {
            get { return _full_name; }
            set { this._full_name = value; }
        }
        public string timezone
        {
            get { return _timezone; }
            set { this._timezone = value; }
        }
        public double karma
        {
            get { return _karma; }
            set { this._karma = value; }
        }
        public int uid
        {
            get { return _uid; }
            set { this._uid = value; }
        }
        public int? avatar
        {
            get { return _avatar; }
            set { this._avatar = value; }
        }
        public int has_profile_image
        {
            get { return _has_profile_image; }
            set { this._has_profile_image = value; }
        }
        public int gender
        {
            get { return _gender; }
            set { this._gender = value; }
        }
        public int recruited
        {
            get { return _recruited; }
            set { this._recruited = value; }
        }
        public int id
        {
            get { return _id; }
            set { this._id = value; }
        }
        public DateTime date_of_birth
        {
            get { return _date_of_birth; }
            set { this._date_of_birth = value; }
        }
        /// <summary>
        /// Strings default to empty and numbers to 0 when their key is missing, but a missing
        /// avatar gives null instead.
        /// </summary>
        public user_info(string jsonString)
        {
            JObject result = JObject.Parse(jsonString);
            if (result.Count <= 0)
            {
                return;
            }
            else
            {
                display_name = result["display_name"] == null ? string.Empty : (string)result["display_name"];
                relationship = result["relationship"] == null ? string.Empty : (string)result["relationship"];
                page_title = result["page_title"] == null ? string.Empty : (string)result["page_title"];
                nick_name = result["nick_name"] == null ? string.Empty : (string)result["nick_name"];
                location = result["location"] == null ? string.Empty : (string)result["location"];
                full_name = result["full_name"] == null ? string.Empty : (string)result["full_name"];
                timezone = result["timezone"] == null ? string.Empty : (string)result["timezone"];
                karma = result["karma"] == null ? 0 : double.Parse(result["karma"].ToString());
                uid = result["uid"] == null ? 0 : (int)result["uid"];
                avatar = result["avatar"] == null ? (int?)null : (int?)result["avatar"];
                has_profile_image = result["has_profile_image"] == null ? 0 : (int)result["has_profile_image"];
                gender = result["gender"] == null ? 0 : (int)result["gender"];
                recruited = result["recruited"] == null ? 0 : (int)result["recruited"];
                id = result["id"] == null ? 0 : (int)result["id"];
                // A missing key and a JSON null both skip parsing, which leaves date_of_birth at
                // MinValue.
                if (result["date_of_birth"] != null && result["date_of_birth"].Type != JTokenType.Null)
                {
                    // Double quotes are stripped from the token text before the parse, and the
                    // invariant culture makes the result the same on any machine locale.
                    date_of_birth = DateTime.Parse(result["date_of_birth"].ToString().Replace("\"", ""), CultureInfo.InvariantCulture);
                }
            }
        }
        /// <summary>
        /// Chooses one of three URL forms from has_profile_image and avatar, and size is formatted
        /// by its enum name. Example: uid 42, size medium and avatar 3 give a path ending
        /// "42-medium3.gif"; with avatar null the path ends "42-medium.jpg".
        /// </summary>
        public string getAvatarUrl(AvatarSize size)
        {
            // A value of 0 selects the default image, whose name uses only uid and ignores size.
            if (has_profile_image == 0)
            {
                return string.Format("http://www.plurk.com/static/default_{0}.gif", uid);
            }
            else if (has_profile_image == 1 && avatar != null)
            {
                return string.Format("http://avatars.plurk.com/{0}-{1}{2}.gif", uid, size, avatar);
            }
            else if (has_profile_image == 1 && avatar == null)
            {
                return string.Format("http://avatars.plurk.com/{0}-{1}.jpg", uid, size);
            }
            // Any has_profile_image other than 0 or 1 gives an empty string instead of a URL.
            return string.Empty;
        }
        /// <summary>
        /// Returns only the id as text, and GetHashCode relies on this.
        /// </summary>
        public override string ToString()
        {
            return id.ToString();
        }
        /// <summary>
        /// Two user_info objects are equal when their ids match, whatever their other fields hold;
        /// null or any other type is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is user_info)
            {
                user_info compare = (user_info)obj;
                return compare.id == this.id;
            }
            return false;
        }
        /// <summary>
        /// Hashes the id's text, so equal ids give equal hashes and Equals and GetHashCode stay
        /// consistent in hash-based collections.
        /// </summary>
        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
    /// <summary>
    /// Named list type for user_info; it adds nothing to List.
    /// </summary>
    public class user_infos : List<user_info>
    {
    }
    /// <summary>
    /// Profile of another user as seen by the caller. The three relationship flags are nullable, so
    /// an unknown state is kept apart from false.
    /// </summary>
    public class publicProfile
    {
        private int _fans_count;
        private int _friends_count;
        private string _privacy;
        private bool _has_read_permission;
        private bool? _is_fan;
        private bool? _are_friends;
        private bool? _is_following;
        private user_info _user_info;
        private plurks _plurks;
        public int fans_count { get { return _fans_count; } set { _fans_count = value; } }
        public int friends_count { get { return _friends_count; } set { _friends_count = value; } }
        public string privacy { get { return _privacy; } set { _privacy = value; } }
        public bool has_read_permission { get { return _has_read_permission; } set { _has_read_permission = value; } }
        public bool? is_fan { get { return _is_fan; } set { _is_fan = value; } }
        public bool? are_friends { get { return _are_friends; } set { _are_friends = value; } }
        public bool? is_following { get { return _is_following; } set { _is_following = value; } }
        public user_info user_info { get { return _user_info; } set { _user_info = value; } }
        public plurks plurks { get { return _plurks; } set { _plurks = value; } }
        /// <summary>
        /// Parsing follows ownProfile and adds the relationship flags; an empty object leaves the
        /// counts at 0 and every reference null.
        /// </summary>
        public publicProfile(string jsonString)
        {
            JObject result = JObject.Parse(jsonString);
            if (result.Count <= 0)
            {
                return;
            }
            else
            {
                fans_count = result["fans_count"] == null || result["fans_count"].Type == JTokenType.Null ? 0 : (int)result["fans_count"];
                friends_count = result["friends_count"] == null || result["friends_count"].Type == JTokenType.Null ? 0 : (int)result["friends_count"];
                // Only a missing key gives an empty string here; a JSON null goes through the
                // string cast and gives null.
                privacy = result["privacy"] == null ? string.Empty : (string)result["privacy"];
                has_read_permission = result["has_read_permission"] != null && result["has_read_permission"].Type != JTokenType.Null && (bool)result["has_read_permission"];
                // A JSON null token prints as "null", so this text test sends both null values and
                // missing keys to null, while true or false pass through the cast.
                is_fan = result["is_fan"] != null && result["is_fan"].ToString() != "null" ? (bool?)result["is_fan"] : null;
                are_friends = result["are_friends"] != null && result["are_friends"].ToString() != "null" ? (bool?)result["are_friends"] : null;
                is_following = result["is_following"] != null && result["is_following"].ToString() != "null" ? (bool?)result["is_following"] : null;
                user_info = result["user_info"] == null || result["user_info"].Type == JTokenType.Null ? null : new user_info(result["user_info"].ToString());
                // As in ownProfile, an absent key leaves plurks null.
                if (result["plurks"] != null)
                {
                    plurks = new plurks();
                    foreach (JToken item in result["plurks"])
                    {
                        plurks.Add(new plurk(item.ToString()));
                    }
                }
            }
        }
    }
    /// <summary>
    /// One post with its text, qualifier, counters and time, read from one JSON object.
    /// </summary>
    public class plurk
    {
        private string _lang;
        private string _content_raw;
        private string _qualifier;
        private string _qualifier_translated;
        private string _content;
        private string _limited_to;
        private int _plurk_id;
        private int _owner_id;
        private int _response_count;
        private int _responses_seen;
        private int _plurk_type;
        private int _user_id;
        private int _no_comments;
        private int _id;
        private int? _is_unread;
        private DateTime _posted;
        public string lang { get { return _lang; } set { _lang = value; } }
        public string content_raw { get { return _content_raw; } set { _content_raw = value; } }
        public string qualifier { get { return _qualifier; } set { _qualifier = value; } }
        public string qualifier_translated { get { return _qualifier_translated; } set { _qualifier_translated = value; } }
        public string content { get { return _content; } set { _content = value; } }
        public string limited_to { get { return _limited_to; } set { _limited_to = value; } }
        public int plurk_id { get { return _plurk_id; } set { _plurk_id = value; } }
        public int owner_id { get { return _owner_id; } set { _owner_id = value; } }
        public int response_count { get { return _response_count; } set { _response_count = value; } }
        public int responses_seen { get { return _responses_seen; } set { _responses_seen = value; } }
        public int plurk_type { get { return _plurk_type; } set { _plurk_type = value; } }
        public int user_id { get { return _user_id; } set { _user_id = value; } }
        public int no_comments { get { return _no_comments; } set { _no_comments = value; } }
        public int id { get { return _id; } set { _id = value; } }
        public int? is_unread { get { return _is_unread; } set { _is_unread = value; } }
        public DateTime posted { get { return _posted; } set { _posted = value; } }

        /// <summary>
        /// Strings default to empty and numbers to 0 for missing keys, and is_unread stays null
        /// when its key is absent.
        /// </summary>
        public plurk(string jsonString)
        {
            JObject result = JObject.Parse(jsonString);
            if (result.Count <= 0)
            {
                return;
            }
            else
            {
                lang = result["lang"] == null ? string.Empty : (string)result["lang"];
                content_raw = result["content_raw"] == null ? string.Empty : (string)result["content_raw"];
                qualifier = result["qualifier"] == null ? string.Empty : (string)result["qualifier"];
                qualifier_translated = result["qualifier_translated"] == null ? string.Empty : (string)result["qualifier_translated"];
                content = result["content"] == null ? string.Empty : (string)result["content"];
                limited_to = result["limited_to"] == null ? string.Empty : (string)result["limited_to"];
                plurk_id = result["plurk_id"] == null ? 0 : (int)result["plurk_id"];
                owner_id = result["owner_id"] == null ? 0 : (int)result["owner_id"];
                response_count = result["response_count"] == null ? 0 : (int)result["response_count"];
                responses_seen = result["responses_seen"] == null ? 0 : (int)result["responses_seen"];
                plurk_type = result["plurk_type"] == null ? 0 : (int)result["plurk_type"];
                user_id = result["user_id"] == null ? 0 : (int)result["user_id"];
                no_comments = result["no_comments"] == null ? 0 : (int)result["no_comments"];
                id = result["id"] == null ? 0 : (int)result["id"];
                // Nullable so that a missing flag stays distinct from 0.
                is_unread = result["is_unread"] != null ? (int?)result["is_unread"] : null;
                if (result["posted"] != null)
                {
                    // The timestamp is parsed in the invariant culture and kept with no time zone;
                    // posted stays MinValue when it is missing.
                    posted = DateTime.Parse(result["posted"].ToString().Replace("\"", ""), CultureInfo.InvariantCulture);
                }
            }
        }
    }
    /// <summary>
    /// Named list type for plurk; the profile constructors fill it.
    /// </summary>
    public class plurks : List<plurk>
    {
    }
    /// <summary>
    /// One notification; the user it refers to can appear under any of several keys.
    /// </summary>
    public class alert
    {
        private string _type;
        private DateTime _posted;
        private user_info _user_info;
        public string type
        {
            get { return _type; }
            set { this._type = value; }
        }
        public DateTime posted
        {
            get { return _posted; }
            set { this._posted = value; }
        }
        public user_info user_info
        {
            get { return _user_info; }
            set { this._user_info = value; }
        }
        public alert(string jsonString)
        {
            JObject result = JObject.Parse(jsonString);
            if (result.Count <= 0)
            {
                return;
            }
            else
            {
                // Only the first key present among from_user, to_user, new_fan, friend_info and
                // new_friend is used, checked in that order. When none is present, user_info stays
                // null.
                type = result["type"] == null ? string.Empty : (string)result["type"];
                if (result["from_user"] != null)
                {
                    user_info = new user_info(result["from_user"].ToString());
                }
                else if (result["to_user"] != null)
                {
                    user_info = new user_info(result["to_user"].ToString());
                }
                else if (result["new_fan"] != null)
                {
                    user_info = new user_info(result["new_fan"].ToString());
                }
                else if (result["friend_info"] != null)
                {
                    user_info = new user_info(result["friend_info"].ToString());
                }
                else if (result["new_friend"] != null)
                {
                    user_info = new user_info(result["new_friend"].ToString());
                }
                // Uses the same quote stripping and invariant-culture parse as plurk.posted;
                // without the key, posted stays MinValue.
                if (result["posted"] != null)
                {
                    posted = DateTime.Parse(result["posted"].ToString().Replace("\"", ""), CultureInfo.InvariantCulture);
                }
            }
        }
    }
    /// <summary>
    /// One reply to a post, read from one JSON object.
    /// </summary>
    public class response
    {
        private string _lang;
        private string _content_raw;
        private string _qualifier;
        private string _content;
        private int _user_id;
        private int _id;
        private DateTime _posted;
        public string lang { get { return _lang; }set { this._lang = value; } }
        public string content_raw { get { return _content_raw; }set { this._content_raw = value; } }
        public string qualifier { get { return _qualifier; }set { this._qualifier = value; } }
        public string content { get { return _content; }set { this._content = value; } }
        public int user_id { get { return _user_id; }set { this._user_id = value; } }
        public int id { get { return _id; }set { this._id = value; } }
        public DateTime posted { get { return _posted; }set { this._posted = value; } }

        /// <summary>
        /// Uses the same defaults as plurk: empty strings, 0 for numbers and MinValue for a missing
        /// posted.
        /// </summary>
        public response(string jsonString)
        {
            JObject result = JObject.Parse(jsonString);
            if (result.Count <= 0)
            {
                return;
            }
            else
            {
                lang = result["lang"] == null ? string.Empty : (string)result["lang"];
                content_raw = result["content_raw"] == null ? string.Empty : (string)result["content_raw"];
                qualifier = result["qualifier"] == null ? string.Empty : (string)result["qualifier"];
                content = result["content"] == null ? string.Empty : (string)result["content"];
                user_id = result["user_id"] == null ? 0 : (int)result["user_id"];
                id = result["id"] == null ? 0 : (int)result["id"];
                if (result["posted"] != null)
                {
                    posted = DateTime.Parse(result["posted"].ToString().Replace("\"", ""), CultureInfo.InvariantCulture);
                }
            }
        }
    }
    /// <summary>
    /// Named list type for response.
    /// </summary>
    public class responses : List<response>
    {
    }
}
