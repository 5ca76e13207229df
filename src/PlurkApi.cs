/*
 * Wraps the Plurk HTTP API in one client class. Each method builds a query-string URL from the
 * base address, an endpoint path and the API key, sends it through one shared WebUtil instance,
 * and turns the text reply into a bool, an id, a model object or a collection. A session cookie
 * field is passed by reference into every request, so calls after login reuse whatever the helper
 * stored there. Login also records the user id and the logged-in flag that most methods check
 * before sending anything. Failures usually come back as false, -1, null or an empty collection,
 * and which one varies by method. The paged "getAll" helpers call their single-page counterparts
 * with a growing offset until a page comes back empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Web;
using System.Text.RegularExpressions;
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace PlurkApi
{
    public class PlurkApi
    {
        /// <summary>
        /// The single HTTP helper used by every request this client sends, created once in the
        /// constructor and never replaced.
        /// </summary>
        private readonly WebUtil web;
        /// <summary>
        /// Session cookie, null until a request assigns it. It is handed to GetPage by reference on
        /// each call, so whatever the helper stores there is carried into the next request. Login,
        /// logout and all other endpoints share this one field.
        /// </summary>
        private Cookie cookie;
        /// <summary>
        /// Backing field for apiKey. Its value is inserted unencoded as the api_key parameter of
        /// every endpoint URL built below.
        /// </summary>
        private string _apiKey;

        /// <summary>
        /// Base address that every endpoint path is appended to. The environment variable is read
        /// again on each access, so changing it between calls redirects later requests. An unset or
        /// empty variable falls back to the public endpoint.
        /// </summary>
        private string apiUrl
        {
            get
            {
                var url = Environment.GetEnvironmentVariable("PLURK_API_URL");
                return string.IsNullOrEmpty(url) ? "https://www.plurk.com/API" : url;
            }
        }

        private string _username;
        public string username
        {
            get { return _username; }
            set { _username = value; }
        }

        private string _password;
        public string password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Account id read from the login reply, where -1 means the server reported none. The
        /// overloads of getFriends, getAllFriends, getFans and getAllFans that take no id use this
        /// value as the target user.
        /// </summary>
        private int _uid;
        public int uid
        {
            get { return _uid; }
            set { _uid = value; }
        }

        /// <summary>
        /// The flag that most methods check before they send a request. Login sets it from the
        /// returned uid, and logout clears it when the reply contains "success_text". It also has a
        /// public setter.
        /// </summary>
        private bool _isLogged;
        public bool isLogged
        {
            get { return _isLogged; }
            set { _isLogged = value; }
        }

        /// <summary>
        /// The key given to the constructor, which any caller can replace; later URLs pick up the
        /// new value because they read this property each time.
        /// </summary>
        public string apiKey
        {
            get { return _apiKey; }
            set { _apiKey = value; }
        }

        /// <summary>
        /// Stores the key and creates the one WebUtil this client uses for its whole life. The
        /// cookie stays null here and is only filled by later requests.
        /// </summary>
        public PlurkApi(string apiKey)
        {
            this.apiKey = apiKey;
            web = new WebUtil();
        }

        /// <summary>
        /// 註冊會員
        /// </summary>
        /// <param name="nick_name">暱稱，需為唯一無重複，大小寫會被歸類為同一個帳號， 所以不區分大小寫。它可以是數字、英文字母和底線，其他字符不可以用， 另外，暱稱的最小長度為3，最大長度為15。</param>
        /// <param name="full_name">可以輸入任何字符，最小長度為3</param>
        /// <param name="Password">密碼長度最小為3，最大長度為64，需要包含至少一個英文字母或至少一個數字，另外，密碼輸入時為大小寫有區別。 如果 Plurk API 判斷您的密碼過於簡單，也會要求您更換更加安全的密碼。</param>
        /// <param name="gender">安插用戶的性別，只能為 male 或 female，其中輸入 male 字符串 為男性，輸入 female 字符串為女性。</param>
        /// <param name="date_of_birth">生日，格式必須為’yyyy-mm-dd’，年份的部份必須為四位數。</param>
        /// <param name="email">e-mail 信箱，其格式請參照標準 e-mail 信箱格式即可。 使用 Plurk API 註冊新會員時，您的開發者帳號所綁定的 e-mail 信箱會被替代您的新用戶的身分 發出 e-mail 信件詢問您的新用戶是否願意訂閱 Plurk 電子報。</param>
        public user_info register(string nick_name, string full_name, string Password, string gender, DateTime date_of_birth, string email)
        {
            // The regex alone enforces 3 to 15 letters, digits or underscores, and the length test
            // adds nothing beyond it. Because only that character set gets through, nick_name is
            // later placed in the URL without encoding.
            if(string.IsNullOrEmpty(nick_name) || nick_name.Length < 3 || !Regex.IsMatch(nick_name, @"^[a-zA-Z0-9_]{3,15}$"))
            {
                return null;
            }
            else if (string.IsNullOrEmpty(full_name))
            {
                return null;
            }
            else if (string.IsNullOrEmpty(Password) || Password.Length < 3)
            {
                return null;
            }
            else if (string.IsNullOrEmpty(gender) || string.Compare(gender,"male",true) != 0 && string.Compare(gender, "female", true) != 0)
            {
                return null;
            }
            else
            {
                // full_name, password and email are URL-encoded because they may hold any
                // characters. The birth date is formatted with the invariant culture, so the text
                // keeps the yyyy-MM-dd shape with Latin digits and hyphens whatever the thread
                // culture is.
                var url = string.Format("{0}/{1}?api_key={2}&nick_name={3}&full_name={4}&password={5}&gender={6}&date_of_birth={7}&email={8}",
                    apiUrl,
                    "Users/register",
                    apiKey,
                    nick_name,
                    HttpUtility.UrlEncode(full_name),
                    HttpUtility.UrlEncode(Password),
                    gender,
                    date_of_birth.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                    HttpUtility.UrlEncode(email));

                string res;
                try
                {
                    // Registration is sent with the "post" verb, as are login and update; every
                    // other endpoint method in this class uses "get".
                    res = web.GetPage(url, "post", ref cookie, true);
                }
                catch
                {
                    return null;
                }

                if(string.IsNullOrEmpty(res))
                {
                    return null;
                }

                // An error reply is detected by looking for a substring rather than by parsing
                // JSON. Any other non-empty reply is handed to user_info to parse, and an
                // exception from that constructor is not caught here.
                if(res.Contains("error_text"))
                {
                    return null;
                }

                return new user_info(res);
            }
        }


        /// <summary>
        /// 登入
        /// </summary>
        /// <param name="Username">使用者名稱</param>
        /// <param name="Password">密碼</param>
        ///  <returns>成功登入or失敗</returns>
        public bool login(string Username, string Password)
        {
            // The credentials are stored before the request is made, so they stay set even when
            // the login fails.
            username = Username;
            password = Password;

            // Both username and password are URL-encoded, and the request uses "post" like
            // register.
            var url = string.Format("{0}/{1}?api_key={2}&username={3}&password={4}",
                    apiUrl,
                    "Users/login",
                    apiKey,
                    HttpUtility.UrlEncode(username),
                    HttpUtility.UrlEncode(password));

            string res;
            try
            {
                res = web.GetPage(url, "post", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if(string.IsNullOrEmpty(res))
            {
                return false;
            }

            JObject obj;
            try
            {
                // Unlike most methods, login guards the JSON parse: a reply that is not JSON
                // returns false instead of throwing.
                obj = JObject.Parse(res);
            }
            catch (Exception)
            {
                return false;
            }

            // Both nested keys must exist. Otherwise the reply counts as a failure and isLogged
            // keeps whatever value it had before.
            if(obj["user_info"] != null && obj["user_info"]["uid"] != null)
            {
                // The uid token is read with int.Parse. Example: a reply holding uid 12345 sets
                // uid to 12345 and isLogged to true, and login returns true. A uid of -1 sets
                // isLogged to false and makes login return false.
                uid = int.Parse(obj["user_info"]["uid"].ToString());
                isLogged = (uid == -1) ? false : true;

                return isLogged;
            }

            return false;
        }


        /// <summary>
        /// 登出
        /// </summary>
        ///  <returns>成功登出or失敗</returns>
        public bool logout()
        {
            // There is no isLogged check, so the logout request is sent whatever the current state
            // is.
            var url = string.Format("{0}/{1}?api_key={2}", 
                apiUrl, 
                "Users/logout", 
                apiKey);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if(string.IsNullOrEmpty(res))
            {
                return false;
            }

            // isLogged becomes false only when the reply contains "success_text". Any other
            // non-empty reply leaves it true and makes logout return false. A thrown request or an
            // empty reply returns false without touching the flag.
            isLogged = (res.Contains("success_text") ? false : true);
            return !isLogged;
        }


        /// <summary>
        /// 更新會員資料
        /// </summary>
        /// <param name="current_password">原密碼</param>
        /// <param name="values">要更新的資料 
        ///     full_name：會員全名，需為2到50字元
        ///     new_password： 密碼需為至少3個字元
        ///     email：e-mail address，非正規的email將會被拒絕
        ///     display_name：暱稱，只能包含數字、英文字母及底線，最長為15個字，
        ///     privacy：world/only_friends/only_me，資訊公開的設定值
        ///     date_of_birth：生日，格式為'yyyy-mm-dd'，年份需包含四位數
        /// </param>
        /// <returns>成功or失敗</returns>
        public bool update(string current_password, Dictionary<string, string> values)
        {
            // Nothing is sent unless a login has succeeded.
            if(!isLogged)
            {
                return false;
            }

            // current_password is URL-encoded and always leads the query; the optional fields
            // follow in dictionary order.
            var url = new StringBuilder(string.Format("{0}/{1}?api_key={2}&current_password={3}",
                apiUrl,
                "Users/update",
                apiKey,
                HttpUtility.UrlEncode(current_password)));

            // Each dictionary entry becomes one query parameter. The first unknown key or invalid
            // value aborts the whole update with false before any request is sent, so no partial
            // change reaches the server. An empty dictionary sends only current_password.
            foreach (var val in values)
            {
                switch (val.Key)
                {
                    case "full_name":
                        url.AppendFormat("&full_name={0}", HttpUtility.UrlEncode(val.Value));
                        break;
                    case "new_password":
                        url.AppendFormat("&new_password={0}", HttpUtility.UrlEncode(val.Value));
                        break;
                    case "email":
                        url.AppendFormat("&email={0}", HttpUtility.UrlEncode(val.Value));
                        break;
                    case "display_name":
                        url.AppendFormat("&display_name={0}", HttpUtility.UrlEncode(val.Value));
                        break;
                    case "privacy":
                        // Accepted values are compared ignoring case, but the value is appended
                        // exactly as passed, so "World" is sent as "World".
                        if(String.Compare(val.Value,"world",true) != 0 && String.Compare(val.Value,"only_friends",true) != 0 && String.Compare(val.Value,"only_me",true) != 0 )
                        {
                            return false;
                        }

                        url.AppendFormat("&privacy={0}", val.Value);
                        break;
                    case "date_of_birth":
                        // The pattern is not anchored, so any value that merely contains four
                        // digits, a hyphen, two digits, a hyphen and two digits passes. The whole
                        // value is then appended without URL encoding.
                        if(!Regex.IsMatch(val.Value,@"\d{4}-\d{2}-\d{2}"))
                        {
                            return false;
                        }
                        url.AppendFormat("&date_of_birth={0}", val.Value);
                        break;
                    default:
                        return false;
                }
                
            }

            string res;
            try
            {
                res = web.GetPage(url.ToString(), "post", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            // Success means any non-empty reply that lacks "error_text".
            return (res.Contains("error_text") ? false : true);
            
        }


        /// <summary>
        /// 抓自己所有資訊
        /// </summary>
        public ownProfile getOwnProfile()
        {
            // Requires login. A thrown request, an empty reply or a parse failure each give null.
            if (!isLogged)
            {
                return null;
            }

            var url = string.Format("{0}/{1}?api_key={2}",
                apiUrl,
                "Profile/getOwnProfile",
                apiKey);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return null;
            }

            if (string.IsNullOrEmpty(res))
            {
                return null;
            }

            ownProfile obj;
            try
            {
                // ownProfile does the parsing. Any exception it throws on a malformed reply is
                // turned into null here.
                obj = new ownProfile(res);
            }
            catch (Exception)
            {
                return null;
            }

            return obj;
        }


        /// <summary>
        /// 取得使用者留言資訊
        /// </summary>
        /// <param name="UseridOrNickname">使用者ID</param>
        public publicProfile getPublicProfile(string UseridOrNickname)
        {
            // There is no login check, and the id or nickname goes into the URL unencoded.
            // GetUserID depends on this method to turn nicknames into numeric ids.
            var url = string.Format("{0}/{1}?api_key={2}&user_id={3}",
                apiUrl,
                "Profile/getPublicProfile",
                apiKey,
                UseridOrNickname);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return null;
            }

            if (string.IsNullOrEmpty(res))
            {
                return null;
            }


            publicProfile obj;
            try
            {
                // A reply that publicProfile cannot parse gives null, the same as a failed
                // request. GetUserID maps that null to -1.
                obj = new publicProfile(res);
            }
            catch (Exception)
            {
                return null;
            }

            return obj;
        }


        /// <summary>
        /// 輪詢我的新鮮事
        /// </summary>
        /// <param name="offset">抽卡的時間戳，只提取在offset抽卡時間戳之前的噗文，offset格式為%Y-%m-%dT%H:%M:%S</param>
        /// <param name="limit">限制筆數</param>
        public plurks getPlurks(DateTime offset, int limit)
        {
            // The return value depends on the cause. Not being logged in, or a reply with no
            // "plurks" key, gives an empty collection. A thrown request or an empty reply gives
            // null. A reply that is not JSON makes JObject.Parse throw to the caller.
            plurks rec = new plurks();
            if (!isLogged)
            {
                return rec;
            }
            
            // offset is converted to UTC and written with the "s" sortable pattern
            // (yyyy-MM-ddTHH:mm:ss), then wrapped in square brackets. limit is sent as given.
            var url = string.Format("{0}/{1}?api_key={2}&offset=[{3}]&limit={4}",
                apiUrl,
                "Polling/getPlurks",
                apiKey,
                offset.ToUniversalTime().ToString("s"),
                limit);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return null;
            }

            if (string.IsNullOrEmpty(res))
            {
                return null;
            }

            var obj = JObject.Parse(res);
            if (obj["plurks"] == null)
            {
                return rec;
            }

            // The array is parsed again from its text form, and each element is serialized back to
            // text, so the plurk constructor receives the JSON of one plurk as a string.
            var plurkArray = JArray.Parse(obj["plurks"].ToString());

            foreach (var item in plurkArray)
            {
                rec.Add(new plurk(item.ToString()));
            }

            return rec;
        }


        /// <summary>
        /// 輪詢函式，可用它來獲得有幾則噗文和回應尚未被使用者讀取過。
        /// 和 Timeline/getUnreadPlurks 差在 plurks always empty 除外。
        /// </summary>
        public unreadCount getUnreadCount()
        {
            // Requires login and returns null both when logged out and on any request failure.
            if (!isLogged)
            {
                return null;
            }

            var url = string.Format("{0}/{1}?api_key={2}",
                apiUrl,
                "Polling/getUnreadCount",
                apiKey);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return null;
            }

            // unreadCount parses the reply itself. Unlike getOwnProfile, an exception from that
            // constructor is not caught here.
            return string.IsNullOrEmpty(res) ? null : new unreadCount(res);
        }


        /// <summary>
        /// 取得單一噗文
        /// </summary>
        /// <param name="plurk_id">噗文id</param>
        public plurk getPlurk(int plurk_id)
        {
            if (!isLogged)
            {
                return null;
            }

            var url = string.Format("{0}/{1}?api_key={2}&plurk_id={3}",
                apiUrl,
                "Timeline/getPlurk",
                apiKey,
                plurk_id);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return null;
            }

            if (string.IsNullOrEmpty(res))
            {
                return null;
            }

            var obj = JObject.Parse(res);

            // The reply holds the post under a "plurk" key. A reply without that key yields null
            // rather than an exception.
            return (obj["plurk"] == null) ? null : new plurk(obj["plurk"].ToString());
        }


        /// <summary>
        /// 取得多則噗文，用於 itineratePlurks, user 的簡介頁
        /// </summary>
        /// <param name="offset">抽卡時間戳</param>
        /// <param name="limit">限制幾筆</param>
        /// <param name="filter">過濾模式 only_user/only_responded/only_private，預設為"" 全部</param>
        /// <see cref="http://www.plurk.com/API#date_format"/>
        public plurks getPlurks(DateTime offset, int limit, string filter)
        {
            // This overload calls the Timeline endpoint, while the two-argument getPlurks above
            // calls the Polling endpoint; the offset encoding is the same.
            plurks rec = new plurks();
            if (!isLogged)
            {
                return rec;
            }

            // These are ordinal, case-sensitive checks, so only the empty string or one of the
            // three listed filters gets through. "Only_User" fails and returns the empty
            // collection. A null filter also differs from every literal and returns the empty
            // collection.
            if (String.Compare(filter, string.Empty) != 0 && String.Compare(filter, "only_user") != 0
                && String.Compare(filter, "only_responded") != 0 && String.Compare(filter, "only_private") != 0)
            {
                return rec;
            }

            // filter is appended unencoded. With the empty string, the URL ends in "&filter=".
            var url = string.Format("{0}/{1}?api_key={2}&offset=[{3}]&limit={4}&filter={5}",
                apiUrl,
                "Timeline/getPlurks",
                apiKey,
                offset.ToUniversalTime().ToString("s"),
                limit,
                filter);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return null;
            }

            // Here an empty reply gives an empty collection, whereas the Polling overload returns
            // null for the same case. A thrown request still gives null.
            if (string.IsNullOrEmpty(res))
            {
                return rec;
            }

            var obj = JObject.Parse(res);
            if (obj["plurks"] == null)
            {
                return rec;
            }

            var plurkArray = JArray.Parse(obj["plurks"].ToString());

            foreach (var item in plurkArray)
            {
                rec.Add(new plurk(item.ToString()));
            }

            return rec;
        }


        /// <summary>
        /// 取得所有未讀的噗文。
        /// </summary>
        /// <param name="offset">抽卡的時間戳，格式為format '%Y-%m-%dT%H:%M:%S'</param>
        /// <param name="limit">取幾筆</param>
        public plurks getUnreadPlurks(DateTime offset, int limit)
        {
            // Same contract as the Timeline getPlurks without a filter: empty when logged out, on
            // an empty reply or with no "plurks" key, and null on a thrown request.
            plurks rec = new plurks();
            if (!isLogged)
            {
                return rec;
            }

            // The offset is encoded the same way as in getPlurks: UTC, "s" pattern, inside square
            // brackets.
            var url = string.Format("{0}/{1}?api_key={2}&offset=[{3}]&limit={4}",
                apiUrl,
                "Timeline/getUnreadPlurks",
                apiKey,
                offset.ToUniversalTime().ToString("s"),
                limit);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return null;
            }

            if (string.IsNullOrEmpty(res))
            {
                return rec;
            }

            var obj = JObject.Parse(res);
            if (obj["plurks"] == null)
            {
                return rec;
            }

            var plurkArray = JArray.Parse(obj["plurks"].ToString());

            foreach (var item in plurkArray)
            {
                rec.Add(new plurk(item.ToString()));
            }

            return rec;
        }


        /// <summary>
        /// 新增噗文
        /// </summary>
        /// <param name="qualifier">
        /// loves: 喜歡
        /// likes: 讚
        /// shares: 分享
        /// gives: 送給
        /// hates: 討厭
        /// wants: 想要
        /// has: 有
        /// will: 將要
        /// asks: 詢問
        /// wishes: 祝福
        /// was: 過去式                 
        /// feels: 感覺，情緒
        /// thinks: 思考
        /// says: 其餘的          
        /// freestyle: roleplay          
        /// hopes: 希望          
        /// needs: 需要          
        /// wonders: 疑問
        /// </param>
        /// <param name="content">噗文內容，如長度超過plurk的限制，長度會經由plurk自動截至最長為140</param>
        /// <param name="lang">語言 bg，ca，cs，de，en，es，fi，fr，hu，it，ja，ko，nb，nl，pl，pl_LOL，pt，pt_BR，ro，ru，sv，th，tr，vi</param>
        /// <param name="no_comments">阻擋程度，0為可被回覆，1回應被朋友擋掉，2為都擋掉</param>
        /// <param name="limited_to">""為公開/only-friends為only朋友/"USERNAME|....."為自訂朋友</param>
        ///  <returns>plurk_id/-1為失敗</returns>
        public int plurkAdd(lang lang, Qualifier qualifier, string content, string no_comments, string limited_to)
        {
            // Returns -1 for every failure, including not being logged in, so the result must be
            // compared with -1 before it is used as an id.
            if (!isLogged)
            {
                return -1;
            }

            // lang is an enum, written by its member name. GetVerb maps the qualifier. no_comments
            // goes in raw, so it must already be the code the server expects, such as "0", "1" or
            // "2". Only content is URL-encoded.
            var url = new StringBuilder(string.Format("{0}/{1}?api_key={2}&content={3}&qualifier={4}&no_comments={5}&lang={6}",
                apiUrl,
                "Timeline/plurkAdd",
                apiKey,
                HttpUtility.UrlEncode(content),
                GetVerb(qualifier),
                no_comments,
                lang));

            // limited_to has three cases. "only-friends" becomes [0]. Any other non-empty text is
            // treated as users separated by '|' and converted by GetLimitedTo. "" adds nothing. A
            // null value is not equal to "", so it reaches GetLimitedTo, which returns an empty
            // string, and the URL gains an empty limited_to parameter.
            if (limited_to == "only-friends")
            {
                url.Append("&limited_to=[0]");
            }
            else if (limited_to != "")
            {
                // This costs one getPublicProfile request per listed user before the post itself
                // is sent.
                url.AppendFormat("&limited_to={0}", GetLimitedTo(limited_to));
            }

            string res;
            try
            {
                res = web.GetPage(url.ToString(), "get", ref cookie, true);
            }
            catch
            {
                return -1;
            }

            if (string.IsNullOrEmpty(res))
            {
                return -1;
            }

            plurk pk;
            try
            {
                // The reply is parsed as the new plurk, and its plurk_id is returned. A parse
                // exception maps to -1, like every other failure.
                pk = new plurk(res);
            }
            catch (Exception)
            {
                return -1;
            }

            return pk.plurk_id;
        }


        /// <summary>
        /// 刪除噗文
        /// </summary>
        public bool plurkDelete(int plurk_id)
        {
            if (!isLogged)
            {
                return false;
            }

            var url = string.Format("{0}/{1}?api_key={2}&plurk_id={3}",
                apiUrl,
                "Timeline/plurkDelete",
                apiKey,
                plurk_id);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            // Success is the absence of "error_text" in a non-empty reply.
            return res.Contains("error_text") ? false : true;
        }


        /// <summary>
        /// 編輯噗文
        /// </summary>
        /// <param name="plurk_id">噗文id</param>
        /// <param name="content">噗文內容</param>
        public bool plurkEdit(int plurk_id, string content)
        {
            if (!isLogged)
            {
                return false;
            }

            // Only content is URL-encoded; plurk_id is formatted as a plain integer.
            var url = string.Format("{0}/{1}?api_key={2}&content={3}&plurk_id={4}",
                apiUrl,
                "Timeline/plurkEdit",
                apiKey,
                HttpUtility.UrlEncode(content),
                plurk_id);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("error_text") ? false : true;
        }


        /// <summary>
        /// 批次將噗文禁止提醒
        /// </summary>
        /// <param name="ids">噗文ids 以陣列方式</param>
        public bool mutePlurks(string[] ids)
        {
            if (!isLogged)
            {
                return false;
            }

            // The ids become a bracketed, comma-separated list. For example, {"12","34"} gives
            // ids=[12,34], and an empty array gives []. The elements are not URL-encoded, so they
            // should be plain numbers.
            var url = string.Format("{0}/{1}?api_key={2}&ids={3}",
                apiUrl,
                "Timeline/mutePlurks",
                apiKey,
                string.Format("[{0}]", string.Join(",",ids)));

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            // Unlike plurkDelete, success here requires "success_text" to be present, so a reply
            // with neither marker counts as failure.
            return res.Contains("success_text") ? true : false;
        }


        /// <summary>
        /// 批次將噗文開啟提醒
        /// </summary>
        /// <param name="ids">噗文ids</param>
        public bool unmutePlurks(string[] ids)
        {
            if (!isLogged)
            {
                return false;
            }

            // The same list format and success test as mutePlurks, sent to the unmute endpoint.
            var url = string.Format("{0}/{1}?api_key={2}&ids={3}",
                 apiUrl,
                 "Timeline/unmutePlurks",
                 apiKey,
                 string.Format("[{0}]", string.Join(",", ids)));

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("success_text") ? true : false;
        }


        /// <summary>
        /// 批次將噗文為已讀
        /// </summary>
        /// <param name="ids">噗文ids</param>
        public bool markAsRead(string[] ids)
        {
            if (!isLogged)
            {
                return false;
            }

            // The same list format and success test as mutePlurks, sent to the markAsRead
            // endpoint.
            var url = string.Format("{0}/{1}?api_key={2}&ids={3}",
                apiUrl,
                "Timeline/markAsRead",
                apiKey,
                string.Format("[{0}]", string.Join(",", ids)));

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("success_text") ? true : false;
        }


        /// <summary>
        /// 取得回應 一次5筆
        /// </summary>
        /// <param name="plurk_id">噗文Id</param>
        /// <param name="from_response">回應的start point</param>
        public responses getResponses(int plurk_id, int from_response)
        {
            // Does not return null: a failed request, an empty reply or a missing "responses" key
            // each give an empty collection, and that empty result is what stops the loop in
            // getAllResponses. No login check is made.
            responses rec = new responses();
            var url = string.Format("{0}/{1}?api_key={2}&plurk_id={3}&from_response={4}",
                 apiUrl,
                 "Responses/get",
                 apiKey,
                 plurk_id,
                 from_response);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return rec;
            }

            if (string.IsNullOrEmpty(res))
            {
                return rec;
            }

            var obj = JObject.Parse(res);
            if (obj["responses"] == null)
            {
                return rec;
            }

            var responseArray = JArray.Parse(obj["responses"].ToString());

            foreach (var item in responseArray)
            {
                rec.Add(new response(item.ToString()));
            }

            return rec;
        }


        /// <summary>
        /// 取得噗文的所有回應
        /// </summary>
        public responses getAllResponses(int plurk_id)
        {
            // Offsets advance by 5, matching the batch size stated in getResponses' summary.
            // Example: batches of 5, 5 and 3 are fetched at 0, 5 and 10, the call at 15 returns
            // nothing, and 13 responses are returned. A failed batch also ends the loop, so the
            // result can be short without any signal.
            int from = 0;
            responses rec = new responses();
            var response = getResponses(plurk_id, from);
            while (response.Count != 0)
            {
                from += 5;
                rec.AddRange(response);

                response = getResponses(plurk_id, from);
            }

            return rec;
        }


        /// <summary>
        /// 加入回應
        /// </summary>
        /// <param name="qualifier">
        /// loves: 喜歡
        /// likes: 讚
        /// shares: 分享
        /// gives: 送給
        /// hates: 討厭
        /// wants: 想要
        /// has: 有
        /// will: 將要
        /// asks: 詢問
        /// wishes: 祝福
        /// was: 過去式                 
        /// feels: 感覺，情緒
        /// thinks: 思考
        /// says: 其餘的          
        /// freestyle: roleplay          
        /// hopes: 希望          
        /// needs: 需要          
        /// wonders: 疑問
        /// </param>
        /// <param name="content">留言內容，plurk會自動過濾emoji，超過plurk上限的字</param>
        /// <param name="plurk_id">公噗的id</param>
        public bool responseAdd(Qualifier qualifier, string content, int plurk_id)
        {
            if (!isLogged)
            {
                return false;
            }

            var url = string.Format("{0}/{1}?api_key={2}&qualifier={3}&content={4}&plurk_id={5}",
                 apiUrl,
                 "Responses/responseAdd",
                 apiKey,
                 GetVerb(qualifier),
                 HttpUtility.UrlEncode(content),
                 plurk_id);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            // The reply is parsed as a response, and an id of 0 counts as failure. A parse
            // exception is not caught.
            response response = new response(res);
            return response.id != 0 ? true : false;
        }


        /// <summary>
        /// 刪除回應
        /// </summary>
        /// <param name="response_id">留言id</param>
        /// <param name="plurk_id">公噗id</param>
        public bool responseDelete(int response_id, int plurk_id)
        {
            if (!isLogged)
            {
                return false;
            }

            var url = string.Format("{0}/{1}?api_key={2}&response_id={3}&plurk_id={4}",
                 apiUrl,
                 "Responses/responseDelete",
                 apiKey,
                 response_id,
                 plurk_id);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            // The check looks for "success_tex", which any reply containing "success_text" also
            // contains.
            return res.Contains("success_tex") ? true : false;
        }


        /// <summary>
        /// 取得好友(每批 10 位，使用 offset 來翻頁)
        /// </summary>
        /// <param name="user_id">使用者ID</param>
        /// <param name="offset">offset 必須為 10 的倍數 (0, 10, 20, etcetera)，結果會以連線數從大到小排序。</param>
        public user_infos getFriends(int user_id, int offset)
        {
            // The reply is expected to be a bare JSON array of users. JArray.Parse is not guarded,
            // so any other JSON shape throws to the caller. A failed request gives an empty
            // collection, and no login check is made.
            user_infos rec = new user_infos();
            var url = string.Format("{0}/{1}?api_key={2}&user_id={3}&offset={4}",
                 apiUrl,
                 "FriendsFans/getFriendsByOffset",
                 apiKey,
                 user_id,
                 offset);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch 
            {
                return new user_infos();
            }

            if (string.IsNullOrEmpty(res))
            {
                return rec;
            }

            var obj = JArray.Parse(res);
            foreach (var user in obj)
            {
                rec.Add(new user_info(user.ToString()));
            }

            return rec;
        }


        /// <summary>
        /// 取得自己的所有好友(每批 10 位，使用 offset 來翻頁)
        /// </summary>
        /// <param name="offset">offset 必須為 10 的倍數 (0, 10, 20, etcetera)，結果會以連線數從大到小排序。</param>
        public user_infos getFriends(int offset)
        {
            // When logged out this returns an empty collection without a request; otherwise it
            // delegates with the stored uid.
            user_infos rec = new user_infos();
            if(!isLogged)
            {
                return rec;
            }

            return getFriends(uid, offset);
        }


        /// <summary>
        /// 取得好友(每批 10 位)所有好友
        /// </summary>
        public user_infos getAllFriends(int user_id)
        {
            // Offsets step by 10: 0, 10, 20 and so on, until a batch is empty. With 23 friends,
            // the calls at 0, 10 and 20 return 10, 10 and 3, the call at 30 returns none, and 23
            // users are returned. A failed batch ends the loop early.
            int offset = 0;
            user_infos rec = new user_infos();
            var friends = getFriends(user_id, offset);
            while (friends.Count != 0)
            {
                offset += 10;
                rec.AddRange(friends);

                friends = getFriends(user_id, offset);
            }

            return rec;
        }


        /// <summary>
        /// 取得自己的所有好友(每批 10 位)所有好友
        /// </summary>
        public user_infos getAllFriends()
        {
            user_infos rec = new user_infos();
            if(!isLogged)
            {
                return rec;
            }

            // Delegates with the uid stored by login, and gives an empty collection when logged
            // out.
            return getAllFriends(uid);
        }


        /// <summary>
        /// 取得粉絲(每批 10 位，使用 offset 來翻頁)
        /// </summary>
        /// <param name="user_id">使用者ID</param>
        /// <param name="offset">offset 必須為 10 的倍數 (0, 10, 20, etcetera)，結果會以連線數從大到小排序。</param>
        public user_infos getFans(int user_id, int offset)
        {
            // The same request and parsing as getFriends(user_id, offset), sent to the fans
            // endpoint.
            user_infos rec = new user_infos();
            var url = string.Format("{0}/{1}?api_key={2}&user_id={3}&offset={4}",
                 apiUrl,
                 "FriendsFans/getFansByOffset",
                 apiKey,
                 user_id,
                 offset);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return new user_infos();
            }

            if (string.IsNullOrEmpty(res))
            {
                return rec;
            }

            var obj = JArray.Parse(res);
            foreach (var user in obj)
            {
                rec.Add(new user_info(user.ToString()));
            }

            return rec;
        }


        /// <summary>
        /// 取得自己的粉絲(每批 10 位，使用 offset 來翻頁)
        /// </summary>
        /// <param name="offset">offset 必須為 10 的倍數 (0, 10, 20, etcetera)，結果會以連線數從大到小排序。</param>
        public user_infos getFans(int offset)
        {
            user_infos rec = new user_infos();
            if(!isLogged)
            {
                return rec;
            }

            return getFans(uid, offset);
        }


        /// <summary>
        /// 取得粉絲(每批 10 位)所有粉絲
        /// </summary>
        public user_infos getAllFans(int user_id)
        {
            // Steps by 10 like getAllFriends and stops at the first empty or failed batch.
            int offset = 0;
            user_infos rec = new user_infos();
            var fans = getFans(user_id, offset);
            while (fans.Count != 0)
            {
                offset += 10;
                rec.AddRange(fans);

                fans = getFans(user_id, offset);
            }

            return rec;
        }


        /// <summary>
        /// 取得自己的粉絲(每批 10 位)所有粉絲
        /// </summary>
        public user_infos getAllFans()
        {
            user_infos rec = new user_infos();
            if(!isLogged)
            {
                return rec;
            }

            return getAllFans(uid);
        }


        /// <summary>
        /// 取得訂閱週期
        /// </summary>
        /// <param name="offset">offset 必須為 10 的倍數，結果會以連線數從大到小排序。</param>
        public user_infos getFollowings(int offset)
        {
            // Sends no user id and requires login. The reply is parsed as a bare array, like
            // getFriends.
            user_infos rec = new user_infos();
            if (!isLogged)
            {
                return rec;
            }

            var url = string.Format("{0}/{1}?api_key={2}&offset={3}",
                 apiUrl,
                 "FriendsFans/getFollowingByOffset",
                 apiKey,
                 offset);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return new user_infos();
            }

            if (string.IsNullOrEmpty(res))
            {
                return rec;
            }

            var obj = JArray.Parse(res);
            foreach (var user in obj)
            {
                rec.Add(new user_info(user.ToString()));
            }

            return rec;
        }


        /// <summary>
        /// 取得全部的訂閱週期
        /// </summary>
        public user_infos getAllFollowings()
        {
            // Checks login once; each getFollowings call inside the loop checks it again. Offsets
            // step by 10.
            user_infos rec = new user_infos();
            if (!isLogged)
            {
                return rec;
            }

            int offset = 0;
            var followings = getFollowings(offset);
            while (followings.Count != 0)
            {
                offset += 10;
                rec.AddRange(followings);

                followings = getFollowings(offset);
            }

            return rec;
        }


        /// <summary>
        /// 接受成為好友(只用於有人請求有你成為朋友)
        /// </summary>
        public bool becomeFriend(int friend_id)
        {
            if (!isLogged)
            {
                return false;
            }

            var url = string.Format("{0}/{1}?api_key={2}&friend_id={3}",
                 apiUrl,
                 "FriendsFans/becomeFriend",
                 apiKey,
                 friend_id);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            // becomeFriend judges success by the absence of "error_text", while becomeFan below
            // requires "success_text".
            return res.Contains("error_text") ? false : true;
        }


        /// <summary>
        /// 移除朋友
        /// </summary>
        public bool removeFriend(int friend_id)
        {
            if (!isLogged)
            {
                return false;
            }

            var url = string.Format("{0}/{1}?api_key={2}&friend_id={3}",
                 apiUrl,
                 "FriendsFans/removeAsFriend",
                 apiKey,
                 friend_id);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("error_text") ? false : true;
        }


        /// <summary>
        /// 接受成為粉絲(只用於有人請求有你成為粉絲)
        /// </summary>
        public bool becomeFan(int fan_id)
        {
            if (!isLogged)
            {
                return false;
            }

            var url = string.Format("{0}/{1}?api_key={2}&fan_id={3}",
                 apiUrl,
                 "FriendsFans/becomeFan",
                 apiKey,
                 fan_id);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("success_text") ? true : false;
        }


        /// <summary>
        /// 基本上和 becomeFan 一 樣
        /// </summary>
        public bool setFollowing(int user_id, bool follow)
        {
            if (!isLogged)
            {
                return false;
            }

            // bool.ToString gives "True" or "False", and lowering it produces the "true" or
            // "false" text placed in the URL.
            var url = string.Format("{0}/{1}?api_key={2}&user_id={3}&follow={4}",
                 apiUrl,
                 "FriendsFans/setFollowing",
                 apiKey,
                 user_id,
                 follow.ToString().ToLower());

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("error_text") ? false : true;
        }


        /// <summary>
        /// 列出最近補完人的清單
        /// </summary>
        /// <returns>user_id 清單(最小為 -1)</returns>
        public List<int> getCompletion()
        {
            // Ids are pulled out with a regex instead of a JSON parser. The pattern needs the
            // quoted key id, a colon, exactly one space, digits and then a comma. An entry such as
            // "id": 42, adds 42. Ids written with other spacing, negative ids, or an id that ends
            // its object without a comma are not matched.
            List<int> rec = new List<int>();
            if(!isLogged)
            {
                return rec;
            }

            var url = string.Format("{0}/{1}?api_key={2}",
                 apiUrl,
                 "FriendsFans/getCompletion",
                 apiKey);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return rec;
            }

            if (string.IsNullOrEmpty(res))
            {
                return rec;
            }

            MatchCollection matches = Regex.Matches(res, "\"id\": (\\d+),");
            foreach (Match match in matches)
            {
                if (match.Success)
                {
                    rec.Add(int.Parse(match.Groups[1].Value));
                }
            }

            return rec;
        }


        /// <summary>
        /// 詢問是否有新訂閱者
        /// </summary>
        public List<alert> getActive()
        {
            // The reply must be a top-level JSON array, and each element becomes an alert without
            // filtering.
            List<alert> rec = new List<alert>();
            if (!isLogged)
            {
                return rec;
            }

            var url = string.Format("{0}/{1}?api_key={2}",
                 apiUrl,
                 "Alerts/getActive",
                 apiKey);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return rec;
            }

            if (string.IsNullOrEmpty(res))
            {
                return rec;
            }

            JArray alerts = JArray.Parse(res);
            foreach (var item in alerts)
            {
                rec.Add(new alert(item.ToString()));
            }

            return rec;
        }


        /// <summary>
        /// 取得朋友邀請列表
        /// </summary>
        public List<alert> getFriendRequests()
        {
            List<alert> rec = new List<alert>();
            if (!isLogged)
            {
                return rec;
            }

            // Fetches the same Alerts/getActive list as getActive and keeps only elements that
            // have a "from_user" key.
            var url = string.Format("{0}/{1}?api_key={2}",
                 apiUrl,
                 "Alerts/getActive",
                 apiKey);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return rec;
            }

            if (string.IsNullOrEmpty(res))
            {
                return rec;
            }

            JArray alerts = JArray.Parse(res);
            foreach (var item in alerts)
            {
                if(item["from_user"] != null)
                {
                    rec.Add(new alert(item.ToString()));
                }
            }

            return rec;
        }


        /// <summary>
        /// 取得歷史的 alert
        /// </summary>
        public List<alert> getHistory()
        {
            List<alert> rec = new List<alert>();
            if (!isLogged)
            {
                return rec;
            }

            // Applies the same "from_user" filter to the history endpoint; elements without that
            // key are dropped.
            var url = string.Format("{0}/{1}?api_key={2}",
                 apiUrl,
                 "Alerts/getHistory",
                 apiKey);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return new List<alert>();
            }

            if (string.IsNullOrEmpty(res))
            {
                return rec;
            }

            JArray alerts = JArray.Parse(res);
            foreach (var item in alerts)
            {
                if (item["from_user"] != null)
                {
                    rec.Add(new alert(item.ToString()));
                }
            }

            return rec;
        }


        /// <summary>
        /// 加入粉絲
        /// </summary>
        public bool addAsFan(int user_id)
        {
            if (!isLogged)
            {
                return false;
            }

            // Success requires "success_text" in the reply, as in the other Alerts calls below.
            var url = string.Format("{0}/{1}?api_key={2}&user_id={3}",
                 apiUrl,
                 "Alerts/addAsFan",
                 apiKey,
                 user_id);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("success_text") ? true : false;
        }


        /// <summary>
        /// 加入全部粉絲
        /// </summary>
        public bool addAllAsFan()
        {
            if (!isLogged)
            {
                return false;
            }

            // Sends no user id and succeeds only when the reply contains "success_text".
            var url = string.Format("{0}/{1}?api_key={2}",
                 apiUrl,
                 "Alerts/addAllAsFan",
                 apiKey);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("success_text") ? true : false;
        }


        /// <summary>
        /// 加入全部成為朋友
        /// </summary>
        public bool addAllAsFriends()
        {
            if (!isLogged)
            {
                return false;
            }

            // Sends no user id and succeeds only when the reply contains "success_text".
            var url = string.Format("{0}/{1}?api_key={2}",
                 apiUrl,
                 "Alerts/addAllAsFriends",
                 apiKey);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("success_text") ? true : false;
        }


        /// <summary>
        /// 將對方添加成好友
        /// </summary>
        public bool addAsFriend(int user_id)
        {
            if (!isLogged)
            {
                return false;
            }

            var url = string.Format("{0}/{1}?api_key={2}&user_id={3}",
                 apiUrl,
                 "Alerts/addAsFriend",
                 apiKey,
                 user_id);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("success_text") ? true : false;
        }


        /// <summary>
        /// 不成為朋友
        /// </summary>
        public bool denyFriendship(int user_id)
        {
            if (!isLogged)
            {
                return false;
            }

            var url = string.Format("{0}/{1}?api_key={2}&user_id={3}",
                 apiUrl,
                 "Alerts/denyFriendship",
                 apiKey,
                 user_id);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("success_text") ? true : false;
        }


        /// <summary>
        /// 將此訂閱通知移除後，使用者暫時不會出現在addAllAsFan以及addAsFan回傳的其中任何一筆
        /// </summary>
        public bool removeNotification(int user_id)
        {
            if (!isLogged)
            {
                return false;
            }

            // Takes one user id and succeeds only when the reply contains "success_text".
            var url = string.Format("{0}/{1}?api_key={2}&user_id={3}",
                 apiUrl,
                 "Alerts/removeNotification",
                 apiKey,
                 user_id);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("success_text") ? true : false;
        }


        /// <summary>
        /// 搜尋噗文
        /// </summary>
        /// <param name="query">搜尋關鍵字，多筆關鍵字可用空白分開</param>
        public plurks plurkSearch(string query)
        {
            // -1 is the marker for no offset, so this overload sends no offset parameter.
            return plurkSearch(query, -1);
        }


        /// <summary>
        /// 搜尋噗文
        /// </summary>
        /// <param name="query">搜尋關鍵字，多筆關鍵字可用空白分開</param>
        /// <param name="plurk_id">噗文id，-1時則無</param>
        public plurks plurkSearch(string query, int plurk_id)
        {
            plurks rec = new plurks();
            var url = string.Format("{0}/{1}?api_key={2}&query={3}",
                 apiUrl,
                 "PlurkSearch/search",
                 apiKey,
                 HttpUtility.UrlEncode(query));

            // Any value other than -1, including 0, is sent as the offset parameter.
            if (plurk_id != -1)
            {
                url += string.Format("&offset={0}", plurk_id);
            }

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                // Returns null on a thrown request, but an empty collection on an empty reply or a
                // missing "plurks" key. Neither case checks login.
                return null;
            }

            if (string.IsNullOrEmpty(res))
            {
                return rec;
            }

            var obj = JObject.Parse(res);
            if (obj["plurks"] == null)
            {
                return rec;
            }

            var plurkArray = JArray.Parse(obj["plurks"].ToString());

            foreach (var item in plurkArray)
            {
                rec.Add(new plurk(item.ToString()));
            }

            return rec;
        }


        /// <summary>
        /// 用暱稱尋找用戶
        /// </summary>
        /// <param name="query">搜尋關鍵字，多筆關鍵字可用空白分開</param>
        /// <param name="offset">pagination offset (keep in multiples of ten)</param>
        public user_infos userSearch(string query, int offset)
        {
            // Users sit under a "users" key here, unlike the bare arrays read by getFriends. A
            // thrown request gives null, and other empty outcomes give an empty collection.
            user_infos rec = new user_infos();
            var url = string.Format("{0}/{1}?api_key={2}&query={3}&offset={4}",
                  apiUrl,
                 "UserSearch/search",
                 apiKey,
                 HttpUtility.UrlEncode(query),
                 offset);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return null;
            }

            if (string.IsNullOrEmpty(res))
            {
                return rec;
            }

            var obj = JObject.Parse(res);
            if (obj["users"] == null)
            {
                return rec;
            }

            var users = JArray.Parse(obj["users"].ToString());

            foreach (var user in users)
            {
                rec.Add(new user_info(user.ToString()));
            }

            return rec;
        }


        /// <summary>
        /// 用暱稱尋找用戶，限制最多60筆
        /// </summary>
        /// <param name="query">搜尋關鍵字，多筆關鍵字可用空白分開</param>
        public user_infos allUserSearch(string query)
        {
            // Steps by 10 and stops on an empty batch, or on null, which userSearch returns when
            // its request throws. Example: batches of 10, 10 and 4 are fetched at 0, 10 and 20,
            // the call at 30 is empty, and 24 users are returned.
            int offset = 0;
            user_infos rec = new user_infos();
            var users = userSearch(query, offset);
            while (users != null && users.Count != 0)
            {
                offset += 10;
                rec.AddRange(users);

                users = userSearch(query, offset);
            }

            return rec;
        }


        /// <summary>
        /// 取得封鎖清單
        /// </summary>
        /// <param name="offset">偏移量須為 5 的倍數</param>
        public user_infos getBlocks(int offset)
        {
            // Offsets follow the multiples of 5 given in the summary, and users are read from a
            // "users" key. Every failure, including being logged out, gives an empty collection
            // rather than null.
            user_infos rec = new user_infos();
            if (!isLogged)
            {
                return rec;
            }

            var url = string.Format("{0}/{1}?api_key={2}&offset={3}",
                 apiUrl,
                 "Blocks/get",
                 apiKey,
                 offset);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return rec;
            }

            if (string.IsNullOrEmpty(res))
            {
                return rec;
            }

            var obj = JObject.Parse(res);
            if (obj["users"] == null)
            {
                return rec;
            }

            var users = JArray.Parse(obj["users"].ToString());

            foreach (var user in users)
            {
                rec.Add(new user_info(user.ToString()));
            }

            return rec;
        }


        /// <summary>
        /// 取得所有的封鎖清單
        /// </summary>
        public user_infos getAllBlocks()
        {
            // Steps by 5: offsets 0, 5, 10 and so on. When logged out, the first getBlocks call is
            // empty and the loop never runs.
            int offset = 0;
            user_infos rec = new user_infos();
            var blocks = getBlocks(offset);
            while (blocks.Count != 0)
            {
                offset += 5;
                rec.AddRange(blocks);

                blocks = getBlocks(offset);
            }

            return rec;
        }


        /// <summary>
        /// 封鎖
        /// </summary>
        public bool block(int user_id)
        {
            if (!isLogged)
            {
                return false;
            }

            // user_id is formatted as a plain integer; success requires "success_text".
            var url = string.Format("{0}/{1}?api_key={2}&user_id={3}",
                 apiUrl,
                 "Blocks/block",
                 apiKey,
                 user_id);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("success_text") ? true : false;
        }


        /// <summary>
        /// 取消封鎖
        /// </summary>
        public bool unblock(int user_id)
        {
            if (!isLogged)
            {
                return false;
            }

            // Mirrors block on the unblock endpoint, with the same success test.
            var url = string.Format("{0}/{1}?api_key={2}&user_id={3}",
                 apiUrl,
                 "Blocks/unblock",
                 apiKey,
                 user_id);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("success_text") ? true : false;
        }


        /// <summary>
        /// 列出你的所有小圈圈
        /// </summary>
        public List<string> getCliques()
        {
            // The reply is a bare JSON array, and the text of each element becomes one clique
            // name.
            List<string> rec = new List<string>();
            if (!isLogged)
            {
                return rec;
            }

            var url = string.Format("{0}/{1}?api_key={2}",
                 apiUrl,
                 "Cliques/getCliques",
                 apiKey);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return rec;
            }

            if (string.IsNullOrEmpty(res))
            {
                return rec;
            }

            JArray cliques = JArray.Parse(res);
            foreach (var clique in cliques)
            {
                rec.Add(clique.ToString());
            }

            return rec;
        }


        /// <param name="clique_name">小圈圈名稱</param>
        public user_infos getClique(string clique_name)
        {
            user_infos rec = new user_infos();
            if (!isLogged)
            {
                return rec;
            }

            // clique_name is URL-encoded. The reply is read as a bare array of the users in that
            // clique.
            var url = string.Format("{0}/{1}?api_key={2}&clique_name={3}",
                 apiUrl,
                 "Cliques/getClique",
                 apiKey,
                 HttpUtility.UrlEncode(clique_name));

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return new user_infos();
            }

            if (string.IsNullOrEmpty(res))
            {
                return rec;
            }

            JArray cliques = JArray.Parse(res);
            foreach (var clique in cliques)
            {
                rec.Add(new user_info(clique.ToString()));
            }

            return rec;
        }


        /// <param name="clique_name">小圈圈名稱</param>
        public bool createClique(string clique_name)
        {
            if (!isLogged)
            {
                return false;
            }

            // The clique name is URL-encoded, and success requires "success_text".
            var url = string.Format("{0}/{1}?api_key={2}&clique_name={3}",
                  apiUrl,
                 "Cliques/createClique",
                 apiKey,
                 HttpUtility.UrlEncode(clique_name));

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("success_text") ? true : false;
        }


        /// <summary>
        /// 砍掉舊小圈圈建新的
        /// </summary>
        /// <param name="clique_name">小圈圈原名稱</param>
        /// <param name="new_name">小圈圈新名稱</param>
        public bool renameClique(string clique_name, string new_name)
        {
            if (!isLogged)
            {
                return false;
            }

            // Both the old and the new name are URL-encoded. Success requires "success_text".
            var url = string.Format("{0}/{1}?api_key={2}&clique_name={3}&new_name={4}",
                  apiUrl,
                 "Cliques/renameClique",
                 apiKey,
                 HttpUtility.UrlEncode(clique_name),
                 HttpUtility.UrlEncode(new_name));

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("success_text") ? true : false;
        }


        /// <summary>
        /// 加入一位使用者到一個小圈圈
        /// </summary>
        /// <param name="clique_name">小圈圈名稱</param>
        /// <param name="user_id">使用者</param>
        public bool addClique(string clique_name, int user_id)
        {
            if (!isLogged)
            {
                return false;
            }

            // The clique name is URL-encoded and user_id is sent as a number. Success requires
            // "success_text".
            var url = string.Format("{0}/{1}?api_key={2}&clique_name={3}&user_id={4}",
                  apiUrl,
                 "Cliques/add",
                 apiKey,
                 HttpUtility.UrlEncode(clique_name),
                 user_id);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("success_text") ? true : false;
        }


        /// <summary>
        /// 自小圈圈剃除一個人
        /// </summary>
        /// <param name="clique_name">小圈圈名稱</param>
        /// <param name="user_id">使用者</param>
        public bool removeClique(string clique_name, int user_id)
        {
            if (!isLogged)
            {
                return false;
            }

            // The same parameters as addClique, sent to the remove endpoint.
            var url = string.Format("{0}/{1}?api_key={2}&clique_name={3}&user_id={4}",
                  apiUrl,
                 "Cliques/remove",
                 apiKey,
                 HttpUtility.UrlEncode(clique_name),
                 user_id);

            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch
            {
                return false;
            }

            if (string.IsNullOrEmpty(res))
            {
                return false;
            }

            return res.Contains("success_text") ? true : false;
        }





        /// <summary>
        /// 自己實作的，不是官方所有的，使用者暱稱轉ID
        /// </summary>
        /// <returns>-1表示失敗</returns>
        public int GetUserID(string UseridOrNickname)
        {
            // Costs one getPublicProfile request. A thrown request, an empty reply or a parse
            // failure there all become -1.
            var profile = getPublicProfile(UseridOrNickname);

            return profile == null ? -1 : profile.user_info.uid;
        }


        /// <summary>
        /// 轉換users id成噗浪阿，用在add plurk的時候，因為若是用nick的話要去baseconvert
        /// </summary>
        /// <param name="userIDs">使用者名稱，用|區隔</param>
        private string GetLimitedTo(string userIDs)
        {
            // Null or empty input gives an empty string, so the caller's URL gets an empty
            // limited_to value.
            if(string.IsNullOrEmpty(userIDs))
            {
                return string.Empty;
            }
            
            // The input is split on '|' with empty pieces dropped, so "nickA||nickB|" yields two
            // entries. Input made only of pipes leaves none and returns an empty string.
            var ids = userIDs.Split("|".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            var length = ids.Length;

            if(ids.Length < 1)
            {
                return string.Empty;
            }

            // Each entry is resolved through GetUserID, one request each, and unresolved names
            // stay in the list as -1. Example: "nickA|nickB", where only nickA resolves to 101,
            // gives "[101,-1]".
            for(int i = 0 ; i < length ; i++)
            {
                ids[i] = GetUserID(ids[i]).ToString();
            }
            return string.Format("[{0}]",string.Join(",", ids));
        }


        /// <summary>
        /// 自己實作的，不是官方所有的，用於被封鎖傳回訊息
        /// </summary>
        public string GetPages(string url)
        {
            // Sends the caller's URL exactly as given, with no api_key added and no login check,
            // but it still shares the session cookie. Any exception becomes an empty string, so a
            // failure looks the same as an empty reply.
            string res;
            try
            {
                res = web.GetPage(url, "get", ref cookie, true);
            }
            catch (Exception)
            {
                res = string.Empty;
            }

            return res;
        }


        /// <summary>
        /// The says qualifier is sent as ":", and every other value as its enum member name; a
        /// member named loves becomes "loves".
        /// </summary>
        private static string GetVerb(Qualifier qualifier)
        {
            return qualifier == Qualifier.says ? ":" : qualifier.ToString();
        }
    }
}
