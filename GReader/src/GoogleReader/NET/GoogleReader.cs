/*
 * Wraps Google Reader's HTTP interface. ClientLogin credentials return SID, LSID and Auth values,
 * which become two header lines in a static cookie array, and a follow-up request fetches the
 * token that is later sent with tag edits and that marks the reader authenticated. Feed downloads
 * go through the library's queued web requests. Their callbacks parse each response into a Feed,
 * keep it in a static cache, write the cache to cache.xml, and raise FeedReady and
 * FinishedDownloading. The token, cookie, cache, authentication flag and event handlers are
 * static, so every instance shares them. Tag edits do nothing until authentication has completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;
using brariZa;
using brariZa.Network;


namespace GoogleReader.NET
{
    /// <summary>
    /// Greader class with google reader communication
    /// </summary>
    [XmlRootAttribute("Manifest", IsNullable = false)]
    public class GoogleReader
    {
        #region Private fields

        /// <summary>
        /// The handler lists are static, so a handler added through any instance hears events
        /// raised by every instance. Static raisers pass null as the sender.
        /// </summary>
        private static SuccessEventHandler _authenticated = null;
        private static SuccessEventHandler _startedDownloading = null;
        private static SuccessEventHandler _finishedDownloading = null;
        private static FeedReadEventHandler _feedReady = null;
        private string _sid;
        private string _lsid;
        private string _auth;
        private static string _token = null;
        private static string[] _cookie = null;
        /// <summary>
        /// Set when the type loads, so IsTokenValid reports true for the first 25 minutes even
        /// before any token has been fetched.
        /// </summary>
        private static DateTime tokenReceived = DateTime.Now;

        private string _password = string.Empty;   // user password
        private string _username = string.Empty;     // user name
        [XmlElement("feedCache", IsNullable = false)]
        private static List<Feed> _feedCache = new List<Feed>();
        private static bool _isAuthenticated = false;
        private bool _isDisposing;
        private bool _showReadItems = false;

        private string _currentFeedUrl = "";
        private string _currentFeedID = "";
        /// <summary>
        /// Sent as the n parameter of stream URLs, which limits how many entries are requested.
        /// </summary>
        private int _feedEntryCount = 10;
        #endregion

        #region Public events
        /// <summary>
        /// called when google reader is authenticated
        /// </summary>
        public static event SuccessEventHandler Authenticated
        {
            add
            {
                _authenticated += value;
            }
            remove
            {
                _authenticated -= value;
            }
        }
        /// <summary>
        /// Is fired when downloading of new feed is started
        /// </summary>
        public static event SuccessEventHandler StartedDownloading
        {
            add
            {
                _startedDownloading += value;
            }
            remove
            {
                _startedDownloading -= value;
            }
        }
        /// <summary>
        /// Is fired when downloading of new feed has finished
        /// </summary>
        public static event SuccessEventHandler FinishedDownloading
        {
            add
            {
                _finishedDownloading += value;
            }
            remove
            {
                _finishedDownloading -= value;
            }
        }
        public static event FeedReadEventHandler FeedReady
        {
            add
            {
                _feedReady += value;
            }
            remove
            {
                _feedReady -= value;
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets list of feeds in cache
        /// </summary>
        public List<Feed> Feeds
        {
            get { return _feedCache; }
        }
        /// <summary>
        /// Reader user password
        /// </summary>
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        /// <summary>
        /// Reader user name
        /// </summary>
        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        /// <summary>
        /// should we ask for readed feeds too ?
        /// </summary>
        public bool ShowReadItems
        {
            get { return _showReadItems; }
            set { _showReadItems = value; }
        }

        /// <summary>
        /// google reader authentication status 
        /// </summary>
        public bool IsAuthenticated
        {
            get { return _isAuthenticated; }
            set { _isAuthenticated = value; }
        }

        /// <summary>
        /// Gets google reader access token
        /// </summary>
        public static string AuthenticationToken
        {
            get { return _token; }
        }

        public static string[] AuthenticationCookie
        {
            get { return _cookie; }
        }
        /// <summary>
        /// gets or sets current feed url ( complete with xt parameters etc ).. 
        /// please note that implementation of this property is weak... 
        /// </summary>
        public string CurrentFeedUrl
        {
            get { return _currentFeedUrl; }
            set { _currentFeedUrl = value; }
        }
        /// <summary>
        /// gets or sets current feed id
        /// </summary>
        public string CurrentFeedID
        {
            get { return _currentFeedID; }
            set { _currentFeedID = value; }
        }

        /// <summary>
        /// Gets current feed from cache
        /// </summary>
        public Feed CurrentFeed
        {
            get
            {
                // A linear search of the cache for CurrentFeedID; returns null when no cached feed
                // has that ID.
                if (Feeds != null)
                {
                    foreach (Feed feed in Feeds)
                    {
                        if (feed.ID == CurrentFeedID)
                        {
                            return feed;
                        }
                    }
                }
                return null;
            }
        }


        public int FeedEntryCount
        {
            get { return _feedEntryCount; }
            set { _feedEntryCount = value; }
        }


        #endregion

		#region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleReader"/> class.
        /// </summary>
        public GoogleReader()
        {
            DeserializeCache();
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="GoogleReader"/> class.
        /// </summary>
        /// <param name="username">Reader user name</param>
        /// <param name="password">Reader user password</param>
        public GoogleReader(string username, string password)
            : this()
        {
            // The chained parameterless constructor has already loaded the cache, and this line
            // reads cache.xml again before the credentials are stored.
            DeserializeCache();
            _username = username;
            _password = password;
        }

        /// <summary>
        ///  Finalizes an instance of the <see cref="GoogleReader"/> class.
        ///  if object destor serialize cache
        /// </summary>
        ~GoogleReader()
        {
            // Setting the flag first makes SerializeToXML write synchronously on the finalizer
            // thread instead of starting a new thread.
            _isDisposing = true;
            SerializeToXML();
        }
		#endregion


		#region Internal Logic

        /// <summary>
        /// Outside finalization the write runs on a new thread, so callers are not blocked on disk
        /// I/O; SerializationHelper writes one save at a time.
        /// </summary>
        private void SerializeToXML()
        {
            if (_isDisposing)
            {
                _t_SerializeToXML();
            }
            else
            {
                ThreadStart ts = new ThreadStart(_t_SerializeToXML);
                Thread th = new Thread(ts);
                th.Start();
            }
        }
        /// <summary>
        /// Writes the static cache, so the file holds feeds gathered by every instance.
        /// </summary>
        private void _t_SerializeToXML()
        {
            //save cache to file on disk
            SerializationHelper.SerializeToXML(_feedCache, "cache.xml");
        }
        /// <summary>
        /// sign out the user
        /// </summary>
        public void SignOut()
        {
            // Clears credentials that all instances share, then raises Authenticated with false so
            // listeners see the sign-out.
            _isAuthenticated = false;
            _sid = null;
            _token = null;
            _lsid = null;
            _auth = null;
            _cookie = null;
            if (_authenticated != null)
            {
                _authenticated(this, _isAuthenticated);
            }
        }

        /// <summary>
        /// Sage login function
        /// </summary>
        public void Authenticate()
        {
            GetSid();
        }


        private void DeserializeCache()
        {
            _feedCache = SerializationHelper.DeserializeCache<List<Feed>>("cache.xml");
        }

        private static void OnStartedDownloading(bool success)
        {
            //raise a syncronous event.
            if (_startedDownloading != null)
                _startedDownloading(null, success);
        }
        private static void OnFinishedDownloading(bool success)
        {
            //raise a syncronous event.
            if (_finishedDownloading != null)
                _finishedDownloading(null, success);
        }
        /// <summary>
        /// Gets unique reader id to be used as Cookie header in next http requests
        /// </summary>
        private void GetSid()
        {
            // StartedDownloading is raised before the post, but the matching FinishedDownloading
            // comes only from GetToken, so a refused login leaves it unpaired.
            GoogleReader.OnStartedDownloading(true);

            string url = "https://www.google.com/accounts/ClientLogin";
            string post = String.Format("accountType=GOOGLE&Email={0}&Passwd={1}&service=reader&source=zaltaTor-tinyGReaderGAPI-0.2",
                                Uri.EscapeDataString(_username ?? string.Empty), Uri.EscapeDataString(_password ?? string.Empty));


            // The callback receives the ClientLogin reply as key=value lines.
            mcQueuedWebRequest.Post(url, null, post, delegate(mcQueuedWebRequest.ResponseObject response)
            {
                // An empty response, or one without the SID, LSID and Auth keys (a refused login),
                // leaves all fields unchanged and raises no Authenticated or FinishedDownloading
                // event.
                if (response.Response.IndexOf("SID=") >= 0 && response.Response.IndexOf("LSID=") >= 0 && response.Response.IndexOf("Auth=") >= 0)
                {
                    // split google response and get the values
                    int sind = response.Response.IndexOf("SID=") + 4;
                    int lind = response.Response.IndexOf("LSID=") + 5;
                    int aind = response.Response.IndexOf("Auth=") + 5;

                    // Each value runs from just after its key to the next newline. For
                    // "SID=abc\nLSID=def\nAuth=ghi\n", sind is 4 and the newline is at 7, giving
                    // "abc". lind is 13, giving "def", and aind is 22, giving "ghi".
                    _sid = response.Response.Substring(sind, response.Response.IndexOf("\n", sind) - sind);
                    _lsid = response.Response.Substring(lind, response.Response.IndexOf("\n", lind) - lind);
                    _auth = response.Response.Substring(aind, response.Response.IndexOf("\n", aind) - aind);

                    // The first line carries the SID as a cookie and the second carries the Auth
                    // value as a GoogleLogin authorization header. Every later request passes this
                    // array.
                    _cookie = new string[2];
                    _cookie[0] = String.Format("Cookie: SID={0}; path=/; domain=.google.com", _sid);
                    _cookie[1] = String.Format("Authorization: GoogleLogin auth={0}", _auth);
                    GetToken(true);
                }
            });

        }
        public static void GetToken(bool async)
        {
            mcQueuedWebRequest.Get("https://www.google.com/reader/api/0/token", _cookie, delegate (mcQueuedWebRequest.ResponseObject response)
            {
                // An empty reply changes nothing and raises no events.
                if (!response.Response.Equals(string.Empty))
                {
                    // The reply body is stored as the token before it is checked, so a reply that
                    // carries an error still replaces any earlier token.
                    _token = response.Response;
                     _isAuthenticated = false;
                    // Only a token that came without an error code signs in.
                    if ((!String.IsNullOrEmpty(_token)) && (response.Error == -1))
                    {
                        tokenReceived = DateTime.Now;
                        _isAuthenticated = true;
                    }
                    else
                    {
                        mcTools.LogError(string.Format("Couldn't get token. Received {0} bytes: [{1}] ", response.Bytes == null ? 0 : response.Bytes.Length, response.Response), false, false);
                        mcTools.LogError(String.Format("Error {1} \"{0}\"", response.ErrorMessage, response.Error), false, false);
                    }


                    // Authenticated and FinishedDownloading carry the outcome, with a null sender
                    // because this method is static.
                    if (_authenticated != null)
                    {
                        _authenticated(null, _isAuthenticated);
                    }
                    GoogleReader.OnFinishedDownloading(_isAuthenticated);
                }
            });
        }

        public static bool IsTokenValid
        {
            get
            {
                bool tokenValid = true;
                // A token counts as valid for 25 minutes after tokenReceived: one received at
                // 10:00 stops being valid after 10:25. Only the elapsed time is checked, not
                // whether a token exists.
                if (tokenReceived.Add(new TimeSpan(0, 0, 25, 0, 0)) < DateTime.Now)
                {
                    tokenValid = false;
                }
                return tokenValid;
            }
        }

        public static FeedEntry GetFeedEntry(string ID)
        {
            // Searches every cached feed in order and returns the first entry with the ID, so an
            // entry present in two feeds resolves to the earlier one.
            foreach (Feed feed in _feedCache)
            {
                for (int i = 0; i < feed.Entries.Count; i++)
                {
                    if (feed.Entries[i].ID == ID)
                    {
                        return feed.Entries[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Replaces the first cached entry with the same ID in place and returns the feed holding
        /// it. Returns null and stores nothing when no entry matches.
        /// </summary>
        public Feed SetFeedEntry(FeedEntry entry)
        {
            foreach (Feed feed in _feedCache)
            {
                for (int i = 0; i < feed.Entries.Count; i++)
                {
                    if (feed.Entries[i].ID == entry.ID)
                    {
                        feed.Entries[i] = entry;
                        return feed;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Behaves exactly like SetFeedEntry: the first match is replaced and its feed is returned,
        /// otherwise null.
        /// </summary>
        public Feed UpdateFeedEntry(FeedEntry entry)
        {
            foreach (Feed feed in _feedCache)
            {
                for (int i = 0; i < feed.Entries.Count; i++)
                {
                    if (feed.Entries[i].ID == entry.ID)
                    {
                        feed.Entries[i] = entry;
                        return feed;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks only in the current feed. With entries a, b, c, the next entry after b is c, while
        /// the last entry c and an unknown ID both give null.
        /// </summary>
        public FeedEntry GetNextFeedEntry(string id)
        {
            Feed currentFeed = CurrentFeed;
            if (currentFeed == null)
                return null;
            for (int i = 0; i < currentFeed.Entries.Count; i++)
            {
                if (currentFeed.Entries[i].ID == id && i < currentFeed.Entries.Count - 1)
                {
                    return currentFeed.Entries[i + 1];
                }
            }
            return null;
        }
        /// <summary>
        /// With entries a, b, c, the entry before b is a, while the first entry a and an unknown ID
        /// both give null.
        /// </summary>
        public FeedEntry GetPreviousFeedEntry(string id)
        {
            Feed currentFeed = CurrentFeed;
            if (currentFeed == null)
                return null;

            for (int i = 0; i < currentFeed.Entries.Count; i++)
            {
                if (currentFeed.Entries[i].ID == id && i > 0)
                {
                    return currentFeed.Entries[i - 1];
                }
            }
            return null;
        }

        /// <summary>
        /// Accepts either a full feed ID or a stream path. For
        /// "user/-/state/com.google/starred?n=10", checkID becomes
        /// "tag:google.com,2005:reader/user/-/state/com.google/starred". The raw ID is compared
        /// untrimmed, so "subscriptions/com.google" matches the subscriptions feed directly.
        /// </summary>
        public Feed GetFeed(string ID)
        {
            string checkID = String.Format("tag:google.com,2005:reader/{0}", ID);
            if (checkID.IndexOf('?') > 0)
                checkID = checkID.Substring(0, checkID.IndexOf('?'));

            foreach (Feed feed in _feedCache)
            {
                if (feed.ID == checkID || feed.ID == ID)
                {
                    return feed;
                }
            }
            return null;
        }

        public void GetFeed(Types.FeedType type, bool forceReload)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(1024);
            string ttype = type.ToString();
            // Turns the enum name into a hyphenated path segment. A hyphen goes before each
            // character below '[', which for these names means each capital after the first, so
            // KeptUnread becomes "Kept-Unread" and is lowercased below to "kept-unread".
            for (int i = 0; i < ttype.Length; i++)
            {
                char c = ttype[i];
                if ((c < '[') && (sb.Length > 0))
                {
                    sb.Append("-");
                }
                sb.Append(c);
            }

            string uritype = "";
            if (type == Types.FeedType.Subscriptions)
            {
                // Without read items the read filter is appended.
                uritype = String.Format("https://www.google.com/reader/api/0/subscription/list?{0}", _showReadItems ? "" : "&xt=user/-/state/com.google/read");
            }
            else if (type == Types.FeedType.UnreadCount)
            {
                uritype = String.Format("https://www.google.com/reader/api/0/unread-count?all=true");
            }
            else
            {
                // ck carries the current Unix time in seconds, so the URL changes from one second
                // to the next, and n is FeedEntryCount. Starred with the default count of 10 gives
                // ".../state/com.google/starred?ck=<seconds>&n=10". Only ReadingList gets the
                // read-items filter.
                uritype = String.Format("https://www.google.com/reader/atom/user/-/state/com.google/{0}?ck={1}&n={2}{3}", sb.ToString().ToLower(), getUnixTimeNow(), _feedEntryCount,
                    !_showReadItems && type == Types.FeedType.ReadingList ? "&xt=user/-/state/com.google/read" : "");                
            }
            GetFeed(uritype, forceReload);
        }
        public void GetFeed(String url, bool forceReload)
        {
            GetFeed(url, forceReload, true);
        }
        /// <summary>
        /// Serves a cached feed when it can, and otherwise queues a download whose callback updates
        /// the cache and raises the events. notify only suppresses FeedReady on a cache hit.
        /// </summary>
        public void GetFeed(String url, bool forceReload, bool notify)
        {
            _currentFeedUrl = url;
            //ako fid vec u cacheu uzmi ga odanle...
            if (_feedCache != null)
            {
                string comp;
                foreach (Feed feed in _feedCache)
                {
                    // The URL without its query string is compared to the start of each cached
                    // feed's Url, and a base of 13 characters or fewer never matches. With
                    // forceReload the scan continues, so the last matching feed becomes current
                    // until the download arrives.
                    comp = url;
                    if (comp.IndexOf('?') > 0)
                        comp = comp.Substring(0, comp.IndexOf('?'));

                    if (feed.Url.StartsWith(comp) && comp.Length > 13)
                    {
                        _currentFeedID = feed.ID;
                        if (!forceReload)
                        {
                            if (_feedReady != null)
                                if (notify)
                                    _feedReady(this, feed);
                            //vec imam ovaj feed, ne trebam nista dalje
                            return;
                        }

                    }
                }
            }
            else
            {
                // A null cache is replaced by an empty list, so nothing is found and the request
                // below always runs.
                _feedCache = new List<Feed>();
            }

            // An expired token is refreshed by a separate queued request, and the feed request is
            // still made here with the current cookie array.
            if (!IsTokenValid)
            {
                GoogleReader.GetToken(false);
            }
            //ako fid nije u cacheu ili je potrebno osvjezavanje, idi vuci remote 
            mcQueuedWebRequest.Get(url, _cookie, delegate (mcQueuedWebRequest.ResponseObject response)
                {
                    //response
                    if (response.Url.IndexOf("reader/api/0/unread-count") > 0)
                    {
                        // Unread counts are written into entries of the cached subscriptions feed.
                        // fSub is null when that feed is not cached, and FeedReady is still raised
                        // with it. FinishedDownloading reports success only when the response's
                        // Error is -1.
                        Feed fSub = GetFeed("subscriptions/com.google"); //subscriptions
                        FillSubscriptionsWithUnreadItems(response.Response);
                        SerializeToXML();
                        if (_feedReady != null)
                        {
                            _feedReady(this, fSub);
                        }
                        if (_finishedDownloading != null)
                        {                            
                            if (response.Error == -1)
                                OnFinishedDownloading(true);
                            else
                                OnFinishedDownloading(false);
                        }
                    }
                    else
                    {
                        //jel vec ima u memoriji?
                        Feed feed = new Feed(response.Response);


                        // The loop does not stop at the first match, so every cached feed with the
                        // parsed feed's ID is replaced, and a new ID is appended.
                        bool replaced = false;
                        if (_feedCache != null)
                        {
                            for (int i = 0; i < _feedCache.Count; i++)
                            {
                                if (_feedCache[i].ID == feed.ID)
                                {
                                    _feedCache[i] = feed;
                                    replaced = true;
                                }
                            }
                        }
                        else
                            _feedCache = new List<Feed>();


                        if (!replaced)
                            _feedCache.Add(feed);


                        // The downloaded feed becomes the current one, even if a cached match set
                        // a different ID earlier.
                        _currentFeedID = feed.ID;


                        //serijaliziraj cache
                        SerializeToXML();


                        // A downloaded subscription list is only cached, with no FeedReady or
                        // FinishedDownloading raised for it. Listeners receive it later, from an
                        // unread-count response or a cache hit.
                        if (feed.ID != "subscriptions/com.google")
                        {
                            if (_feedReady != null)
                            {
                                //javi da je feed procitan
                                _feedReady(this, feed);
                            }

                            if (_finishedDownloading != null)
                            {                                
                                if (response.Error == -1)
                                    OnFinishedDownloading(true);
                                else
                                    OnFinishedDownloading(false);
                            }
                        }
                    }
                });
        }

        /// <summary>
        /// Expects the unread-count reply as XML whose /object/list/object nodes each carry an id
        /// string and a count number. For an object with id "feed/abc" and count 7, the cached
        /// entry "feed/abc" gets UnreadCount 7. int.Parse throws when the count text is not an
        /// integer.
        /// </summary>
        private void FillSubscriptionsWithUnreadItems(string xml)
        {
            System.Xml.XmlDocument xd = new XmlDocument();
            xd.LoadXml(xml);
            XmlNamespaceManager nsmanager = new XmlNamespaceManager(xd.NameTable);
            nsmanager.AddNamespace("x", "http://www.w3.org/2005/Atom");

            // subIndex only flags whether the subscriptions feed is cached, and counts are applied
            // only in that case.
            int subIndex = -1;
            //find subscription index in cache.
            foreach (Feed cFeed in _feedCache)
            {
                if (cFeed.ID == "subscriptions/com.google")
                {
                    subIndex++;
                    break;
                }
            }

            if (subIndex != -1)
            {
                subIndex++;
                XmlNodeList subNodes = xd.SelectNodes("/object/list/object", nsmanager);
                foreach (XmlNode subNode in subNodes) //for every subscription
                {
                    string subid = Feed.SafeGetInnerText(subNode, "./string[@name='id']", nsmanager);
                    string subunreadCount = Feed.SafeGetInnerText(subNode, "./number[@name='count']", nsmanager);

                    // Entries are looked up across all cached feeds, and IDs with no cached entry
                    // are skipped.
                    FeedEntry fe = GetFeedEntry(subid);
                    if (fe != null)
                    {
                        fe.UnreadCount = int.Parse(subunreadCount);
                    }
                }
            }
        }
        /// <summary>
        /// Add tag to feedEntry
        /// </summary>
        /// <param name="feedEntryID"></param>
        /// <param name="tag"></param>
        public static void AddTag(string feedEntryID, string tag)
        {
            // Does nothing until GetToken has marked the reader authenticated.
            if (!_isAuthenticated)
            {
                return;
            }
            if (!IsTokenValid)
            {
                GoogleReader.GetToken(false);
            }
            string url = String.Format("https://www.google.com/reader/api/0/edit-tag");
            // a= adds the state tag, so tag "starred" names user/-/state/com.google/starred. T
            // carries the stored token.
            string post = String.Format("i={0}&a=user/-/state/com.google/{1}&ac=edit&T={2}",
                feedEntryID, tag, GoogleReader.AuthenticationToken);
            PostTagEdit(feedEntryID, tag, url, post, "add");

        }

        /// <summary>
        /// Do POST request to set tag
        /// </summary>
        /// <param name="feedEntryID"></param>
        /// <param name="tag"></param>
        /// <param name="url"></param>
        /// <param name="post"></param>
        private static void PostTagEdit( string feedEntryID, string tag, string url, string post, string action )
        {
            // On an "OK" reply the cached entry's flag for the tag is updated and its change
            // listeners are notified. Any other reply is only logged.
            mcQueuedWebRequest.Post(url, _cookie, post, delegate (mcQueuedWebRequest.ResponseObject response)
                {
                    //response
                    if (response.Response == "OK")
                    {
                        // An entry no longer cached has nothing to update.
                        FeedEntry fe = GetFeedEntry(feedEntryID);
                        if (fe == null)
                            return;

                        // Only read, starred, like and broadcast change a flag, with broadcast
                        // mapping to Shared. Other tags still reach InvokeChange.
                        if( action == "add" && tag == "read")
                            fe.Read = true;
                        if (action == "remove" && tag == "read")
                            fe.Read = false;

                        if (action == "add" && tag == "starred")
                            fe.Starred = true;
                        if (action == "remove" && tag == "starred")
                            fe.Starred = false;

                        if (action == "add" && tag == "like")
                            fe.Like = true;
                        if (action == "remove" && tag == "like")
                            fe.Like = false;

                        if (action == "add" && tag == "broadcast")
                            fe.Shared = true;
                        if (action == "remove" && tag == "broadcast")
                            fe.Shared = false;

                        fe.InvokeChange(tag);                       
                                            
                    }
                    else
                    {
                        mcTools.LogError(string.Format("wrong editTagResponse ID '{0}' Tag '{1}' Action '{2}'. Expected 'OK', received '{3}'.", feedEntryID, tag, action, response.Response), false, false);
                    }
                });
        }

        /// <summary>
        /// Remove tag to feedEntry
        /// </summary>
        /// <param name="feedEntryID"></param>
        /// <param name="tag"></param>
        public static void RemoveTag(string feedEntryID, string tag)
        {
            if (!_isAuthenticated)
            {
                return;
            }
            if (!IsTokenValid)
            {
                GoogleReader.GetToken(false);
            }
            string url = String.Format("https://www.google.com/reader/api/0/edit-tag");
            // Same as AddTag, except that r= removes the state tag.
            string post = String.Format("i={0}&r=user/-/state/com.google/{1}&ac=edit&T={2}",
                feedEntryID, tag, GoogleReader.AuthenticationToken);

            PostTagEdit(feedEntryID, tag, url, post, "remove");
        }

        private long getUnixTimeNow()
        {
            // Whole seconds since the Unix epoch in UTC; the cast truncates fractions.
            TimeSpan diff = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0);
            long unixTime = (long)diff.TotalSeconds;
            return unixTime;
        }

        /// <summary>
        /// CurrentFeedID must match a cached feed, or CurrentFeed is null and the loop throws.
        /// MarkAsRead is called on each entry in turn.
        /// </summary>
        internal void MarkAllAsRead()
        {            
            Feed currentFeed = CurrentFeed;
            foreach (FeedEntry fe in currentFeed.Entries)
            {
                fe.MarkAsRead();
            }
            
        }
        #endregion

        
    }

}
