/*
 * Runs HTTP GET and POST requests asynchronously through one shared static queue, with a limit on
 * how many run at once. Get and Post only add an entry to rgoQueuedRequests and switch on a 100 ms
 * timer. Each tick first ends a timed-out request, then starts queued ones until the limit is
 * working. A started request becomes a ResponseObject in Requests, which the asynchronous
 * callbacks find by its HttpWebRequest. They store the body or the error, call the caller's
 * callback and remove the entry. When both lists are empty the timer stops and FinishedQueue is
 * raised.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.IO;
using System.Runtime.CompilerServices;

namespace brariZa
{
    namespace Network
    {

        /// <summary>
        /// The members that do the work are static, so every instance shares one queue and the
        /// constructor holds nothing.
        /// </summary>
        public class mcQueuedWebRequest
        {
            public mcQueuedWebRequest()
            {
            }

            /// <summary>
            /// Ereignis: rgoFinishedQueue beendete die Queue
            /// </summary>
            static EventHandler FinishedQueueEvent = null;
            /// <summary>
            /// Synchronized accessors on static events lock on the type while handlers are added or
            /// removed.
            /// </summary>
            public static event EventHandler FinishedQueue
            {
                [MethodImpl(MethodImplOptions.Synchronized)]
                add
                {
                    FinishedQueueEvent += value;
                }
                [MethodImpl(MethodImplOptions.Synchronized)]
                remove
                {
                    FinishedQueueEvent -= value;
                }
            }

            /// <summary>
            /// Ereignis: Die Queue wurde gestartet
            /// </summary>
            static EventHandler StartedQueueEvent = null;
            public static event EventHandler StartedQueue
            {
                [MethodImpl(MethodImplOptions.Synchronized)]
                add
                {
                    StartedQueueEvent += value;
                }
                [MethodImpl(MethodImplOptions.Synchronized)]
                remove
                {
                    StartedQueueEvent -= value;
                }
            }

            #region Declarations
            /// <summary>
            /// Requests in progress, searched by their request when a response arrives. Both lists
            /// are changed from the UI timer and from response threads, under a lock on this list.
            /// </summary>
            static List<ResponseObject> Requests = new List<ResponseObject>();
            /// <summary>
            /// Requests waiting to start, newest at index 0; the tick always takes index 0 first.
            /// </summary>
            static List<wrq> rgoQueuedRequests = new List<wrq>();

            /// <summary>
            /// Windows Forms timer: its Tick runs on the thread that owns the message loop, so
            /// requests are started and timeouts checked there.
            /// </summary>
            static Timer WebRequestTimer = null;
            /// <summary>
            /// While true, ticks start no requests; Suspend also stops the timer.
            /// </summary>
            static bool Suspended = false;
            /// <summary>
            /// Upper limit compared with WorkingCount on each tick; a value of 0 or less lets
            /// nothing start.
            /// </summary>
            static int maxThreads = 5;
            #endregion

            #region Public Member
            /// <summary>
            /// Anzahl der möglichen gleichzeitigen Abfragen
            /// </summary>
            public static int MaxSimultaniousRequests
            {
                get
                {
                    return maxThreads;
                }
                set
                {
                    maxThreads = value;
                }
            }

            /// <summary>
            /// Anzahl der WorkingCount
            /// </summary>
            public static int WorkingCount
            {
                get
                {
                    int retVal = 0;
                    // Counts the requests started and not yet answered.
                    lock (Requests)
                    {
                        foreach (ResponseObject robj in Requests)
                        {
                            if (robj.Working == true)
                            {
                                retVal++;
                            }
                        }
                    }
                    return retVal;
                }
            }

            /// <summary>
            /// Anzahl der Abfragen, welche noch gestartet werden können
            /// </summary>
            public static int QueuedRequests
            {
                get
                {
                    // Requests not yet started; running ones are counted by WorkingCount instead.
                    return rgoQueuedRequests.Count;
                }
            }

            #endregion

            #region Get / Post
            /// <summary>
            /// Rufe GET auf einer genannten URL auf und frage die Antwort nach einem bestimmten Callback ab
            /// </summary>
            /// <param name="url">URL</param>
            /// <param name="callback">Callback</param>
            public static void Get(string url, ResponseCallbackType callback)
            {
                doQueueRequest(url, null, null, callback, Chars._7619627e27e3c);
            }

            /// <summary>
            /// Rufe GET auf einer genannten URL auf und frage die Antwort nach einem bestimmten Callback ab
            /// </summary>
            /// <param name="url">URL</param>
            /// <param name="headers">Request-Header (SOAP)</param>
            /// <param name="callback">Callback</param>
            public static void Get(string url, string[] headers, ResponseCallbackType callback)
            {
                doQueueRequest(url, headers, null, callback, Chars._7619627e27e3c);
            }

            /// <summary>
            /// Rufe POST auf einer genannten URL auf und frage die Antwort nach einem bestimmten Callback ab
            /// </summary>
            /// <param name="url">URL</param>
            /// <param name="headers">Request-Header(SOAP)</param>
            /// <param name="postData">Zu sendende Daten</param>
            /// <param name="callback">Callback</param>
            public static void Post(string url, string[] headers, string postData, ResponseCallbackType callback)
            {
                doQueueRequest(url, headers, postData, callback, Chars._7619627adf16f);
            }

            #endregion

            /// <summary>
            /// Füge einen Request zur Queue hinzu
            /// </summary>
            /// <param name="url"></param>
            /// <param name="headers"></param>
            /// <param name="postData"></param>
            /// <param name="callback"></param>
            /// <param name="method"></param>
            private static void doQueueRequest(string url, string[] headers, string postData, ResponseCallbackType callback, string method)
            {
                // StartedQueue fires whenever nothing is waiting, even while earlier requests
                // still run, so it can fire again before FinishedQueue.
                if (rgoQueuedRequests == null || rgoQueuedRequests.Count == 0)
                {
                    if (StartedQueueEvent != null)
                    {
                        StartedQueueEvent(null, EventArgs.Empty);
                    }
                }

                if (WebRequestTimer == null)
                {
                    // Raises the thread-pool limits to 500 worker and 1000 I/O threads once, when
                    // the timer is first created; the asynchronous callbacks below run on pool
                    // threads.
                    System.Threading.ThreadPool.SetMaxThreads(500, 1000);

                    // Timer zur periodischen Abarbeitung der WebQueue
                    WebRequestTimer = new Timer();
                    WebRequestTimer.Interval = 100;
                    WebRequestTimer.Tick += new EventHandler(WebRequestTimer_Tick);

                }
                // Switched on at every call, also after the queue had stopped it.
                WebRequestTimer.Enabled = true;

                wrq r = new wrq();
                r.Url = url;
                r.Headers = headers;
                r.Callback = callback;
                r.PostData = postData;
                r.Method = method;

                lock (Requests)
                {
                    // Inserting at index 0 makes the queue last in, first out: if A, B and C are
                    // queued before one slot opens, C starts first.
                    rgoQueuedRequests.Insert(0, r);
                }
            }

            /// <summary>
            /// WebRequestTimer_Tick
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
            private static void WebRequestTimer_Tick(object sender, EventArgs e)
            {
                // Read before the timeout check, so a request ended by that check still counts as
                // working until the next tick.
                int cWorking = WorkingCount;
                mcWebRequest_CheckTimeout();

                // Queue ist abzuarbeiten
                lock (Requests)
                {
                    // Nothing starts while suspended, when the limit is reached or when the queue
                    // is empty; e.g. a limit of 5 with 5 working starts none.
                    if (cWorking < maxThreads && rgoQueuedRequests.Count > 0 && Suspended == false)
                    {
                        int i = 0;
                        // Requests start until maxThreads are working; with none working, 7
                        // waiting and a limit of 5, five start now and two on a later tick.
                        while (i < (maxThreads - cWorking < rgoQueuedRequests.Count ? maxThreads - cWorking : rgoQueuedRequests.Count))
                        {
                            // Always index 0: RemoveAt(0) below moves the next entry to the front.
                            mcWebRequestFinal(rgoQueuedRequests[0].Url, rgoQueuedRequests[0].Headers, rgoQueuedRequests[0].PostData, rgoQueuedRequests[0].Callback, rgoQueuedRequests[0].Method);
                            mcTools.LogError(string.Format(Chars._7619d8596519, rgoQueuedRequests[0].Method, rgoQueuedRequests[0].Url), true, false);
                            rgoQueuedRequests.RemoveAt(0);
                            i++;
                        }
                    }
                }

                // With nothing waiting and nothing running the timer stops; doQueueRequest
                // switches it on again.
                if (rgoQueuedRequests.Count <= 0)
                {
                    mcTools.LogError(string.Format(Chars.htmlWebRequestTimer, Requests.Count), true, false);
                    if (Requests.Count == 0)
                    {
                        // Abarbeitung beenden
                        WebRequestTimer.Enabled = false;
                    }
                }
            }
            /// <summary>
            /// Prüft alle laufenden Abfragen auf Timeout
            /// </summary>
            private static void mcWebRequest_CheckTimeout()
            {
                try
                {
                    lock (Requests)
                    {
                        // Only one timed-out request is handled per call, because the loop returns
                        // after it; this also leaves the foreach before it would continue over the
                        // list just changed, which would throw.
                        foreach (ResponseObject rObj in Requests)
                        {
                            if (rObj.Finished == false)
                            {
                                // Ticks are 100 ns units, so 1250000000 ticks is 125 seconds, the
                                // request's own timeout.
                                if (DateTime.Now.Ticks - rObj.StartTicks > 1250000000)
                                {
                                    // Marked done before the callback runs, so WorkingCount and
                                    // later look-ups already treat it as finished.
                                    rObj.Finished = true;
                                    rObj.Working = false;
                                    // The caller gets the 408 status through its callback; the
                                    // request is aborted after it left the list, so its own answer
                                    // finds no entry.
                                    rObj.Error = 408;
                                    rObj.ErrorMessage = Chars._7619d85b46bd2;
                                    mcTools.LogError(string.Format(Chars._7619d83c0481a, rObj.Url), true, false);

                                    // The callback runs on the timer's thread while the Requests
                                    // lock is held.
                                    rObj.DoCallback();
                                    rgoRemoveMcWebRequest(rObj);
                                    rObj.Request.Abort();
                                    return;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    mcTools.LogError(string.Format(Chars._7619d833147b9, Requests.Count, rgoQueuedRequests.Count, ex.Message, ex.StackTrace), true, false);
                }
            }

            /// <summary>
            /// Stelle die Abfrage zusammen
            /// </summary>
            /// <param name="url">URL</param>
            /// <param name="headers">Zusätzliche Parameter</param>
            /// <param name="postData">Zu sendende Daten</param>
            /// <param name="callback">Callback</param>
            /// <param name="method">GET oder POST</param>
            static void mcWebRequestFinal(string url, string[] headers, string postData, ResponseCallbackType callback, string method)
            {
                HttpWebRequest NtWeb = null;
                ResponseObject rObj = new ResponseObject();
                // Url and callback are set before the try so the catch can report a failure even
                // before the request exists.
                rObj.Url = url;
                rObj.Callback = callback;

                try
                {

                    // Eigene Zertifikatsrichtlinie für SSL-Verbindungen setzen
                    ServicePointManager.CertificatePolicy = new MyPolicy();

                    // The certificate policy and this setting are process-wide ServicePointManager
                    // values, set again for each request, so they apply to any other
                    // HttpWebRequest in the process too; a POST body is sent without waiting for a
                    // 100 Continue reply.
                    ServicePointManager.Expect100Continue = false;

                    Uri tempUri = null;
                    // convert to absolute Uri
                    if (Uri.TryCreate(url, UriKind.Absolute, out tempUri) == false)
                    {
                        // A URL that isn't absolute ends here without a callback and without an
                        // entry in Requests.
                        return;
                    } 
                    
                    // Preparing WebRequest
                    NtWeb = (HttpWebRequest)(HttpWebRequest.Create(tempUri));
                    // Stored so the callbacks and the timeout check reach this exact request, for
                    // matching and for Abort.
                    rObj.Request = NtWeb;
                    NtWeb.Method = method;
                    NtWeb.ContentType = Chars._7619d80a4bfa4;
                    // HTTP/1.0 with 125-second connection and read/write timeouts, the same span
                    // the timeout check uses.
                    NtWeb.ProtocolVersion = HttpVersion.Version10;

                    NtWeb.Timeout = 125000;
                    NtWeb.ReadWriteTimeout = 125000;

                    NtWeb.AllowWriteStreamBuffering = true;

                    // Add additional Headers
                    if (headers != null)
                    {
                        foreach (string header in headers)
                        {
                            if (!string.IsNullOrEmpty(header))
                            {
                                // Each header is split at the first occurrence of the separator
                                // from Chars, skipping two characters after its start; a header
                                // without it makes IndexOf return -1, Substring throws, and the
                                // request ends through the catch with error -1.
                                int iP = header.IndexOf(Chars.htmlColonSpace);
                                string k = header.Substring(0, iP);
                                string v = header.Substring(iP + 2);
                                NtWeb.Headers.Add(k, v);
                            }
                        }
                    }

                    // Added before the asynchronous start so the callbacks can find it by its
                    // request; from here on it counts as working.
                    rObj.Working = true;
                    lock (Requests)
                    {
                        // Inserted at the front under the same lock the callbacks use.
                        Requests.Insert(0, rObj);
                    }
                    // Measured from here, so time spent waiting in the queue doesn't count toward
                    // the 125-second timeout.
                    rObj.StartTicks = DateTime.Now.Ticks;

                    if (method == Chars.htmlPOST)
                    {
                        // POST-Data zusammenstellen
                        if (postData == null)
                        {
                            postData = string.Empty;
                        }
                        // Kept on the entry because the stream callback needs the body later, on
                        // another thread.
                        rObj.PostData = postData;
                        // The body is sent as UTF-8, so its length is counted in those bytes.
                        NtWeb.ContentLength = Encoding.UTF8.GetByteCount(postData);
                        // For POST the body is written in webGetRequestStreamCallback, which then
                        // asks for the response; GET goes straight to webGetResponseCallback.
                        NtWeb.BeginGetRequestStream(webGetRequestStreamCallback, NtWeb);
                    }
                    else
                    {
                        NtWeb.BeginGetResponse((AsyncCallback)webGetResponseCallback, NtWeb);
                    }
                }
                catch (Exception e)
                {
                    mcTools.LogError(string.Format(Chars.htmlmcWebRequestFinal, Requests.Count, rgoQueuedRequests.Count, e.Message, e.StackTrace), true, false);
                    // -1 marks a failure inside this class; the timeout check uses 408 instead.
                    rObj.Error = -1;
                    rObj.ErrorMessage = e.Message;
                    rObj.Finished = true;
                    rObj.Working = false;

                    if (NtWeb != null)
                    {
                        NtWeb.Abort();
                    }

                    rObj.DoCallback();

                    // If the error came before the entry was added, removal finds nothing but
                    // still checks whether the queue has become empty.
                    rgoRemoveMcWebRequest(rObj);
                    return;
                }
            }

            /// <summary>
            /// mcWebRequest_CallBack
            /// </summary>
            /// <param name="a"></param>
            static void webGetRequestStreamCallback(IAsyncResult a)
            {
                // Runs on a thread-pool thread; the request itself arrives as the async state.
                HttpWebRequest request = (HttpWebRequest)a.AsyncState;
                ResponseObject rObj = null;

                try
                {

                    // Matching by the request itself keeps two requests for the same URL apart.
                    rObj = mcFind(request);
                    // No entry means the timeout check has already ended and reported this
                    // request.
                    if (rObj == null)
                    {
                        request.Abort();
                        return;
                    }

                    Stream strReq = request.EndGetRequestStream(a);

                    // Encoded as UTF-8 to match the ContentLength counted with the same encoding.
                    byte[] postbytes = Encoding.UTF8.GetBytes(rObj.PostData);

                    strReq.Write(postbytes, 0, postbytes.Length);
                    strReq.Close();

                    // The same request object is passed on, so mcFind still matches it in the
                    // response callback.
                    request.BeginGetResponse((AsyncCallback)webGetResponseCallback, request);
                }
                catch (Exception e) when (e is WebException || e is IOException)
                {
                    // rObj =null, weil der aufrufende rObj die Exception geworfen hat ...
                    if (rObj == null)
                    {
                        // A placeholder has no callback and a fresh UID, so DoCallback and removal
                        // do nothing for it except the empty-queue check.
                        rObj = new ResponseObject();
                    }
                    rObj.Error = -1;
                    rObj.ErrorMessage = e.Message;
                    rObj.Finished = true;
                    rObj.Working = false;

                    if (request != null)
                    {
                        request.Abort();
                    }

                    rObj.DoCallback();

                    rgoRemoveMcWebRequest(rObj);
                    mcTools.LogError(string.Format(Chars.htmlmcWebRequestCallbackException, Requests.Count, rgoQueuedRequests.Count, e.Message, e.StackTrace), true, false);
                }
            }

            /// <summary>
            /// mcWebRequest_GetResponseCallback
            /// </summary>
            /// <param name="a"></param>
            static void webGetResponseCallback(IAsyncResult a)
            {
                HttpWebRequest rq = null;
                HttpWebResponse res = null;
                ResponseObject rObj = null;

                try
                {

                    rq = (HttpWebRequest)a.AsyncState;
                    // An HTTP error status makes EndGetResponse throw a WebException, so rObj is
                    // still null there and is looked up in the catch.
                    res = (HttpWebResponse)rq.EndGetResponse(a);

                    // Looked up after EndGetResponse; if the entry is already gone through a
                    // timeout, the response is dropped.
                    rObj = mcFind(rq);
                    if (rObj == null)
                    {
                        rq.Abort();
                        return;
                    }
                    // Reads the body in 5000-byte blocks until a read returns 0, collecting the
                    // whole response in memory as one array.
                    byte[] streamBuffer = new Byte[5000];
                    int bytesReaded;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        do
                        {
                            bytesReaded = res.GetResponseStream().Read(streamBuffer, 0, streamBuffer.Length);
                            ms.Write(streamBuffer, 0, bytesReaded);

                        } while (bytesReaded != 0);

                        rObj.Bytes = ms.ToArray();
                    }
                }
                catch (Exception e) when (e is WebException || e is IOException)
                {
                    // A failed request or a broken body read; other exceptions reach the finally
                    // block and then go on up. The request's own entry gets the error and its
                    // callback, a placeholder only when it has none any more.
                    if (rObj == null && rq != null)
                    {
                        // After an HTTP error status or a failed read, the entry is found here so
                        // its own callback gets -1 and the message.
                        rObj = mcFind(rq);
                    }
                    if (rObj == null)
                    {
                        rObj = new ResponseObject();
                    }
                    rObj.Error = -1;
                    rObj.ErrorMessage = e.Message;
                    rObj.Finished = true;
                    rObj.Working = false;

                    mcTools.LogError(string.Format(Chars.htmlmcWebRequestCallbackException, Requests.Count, rgoQueuedRequests.Count, e.Message, e.StackTrace), true, false);
                }
                finally
                {
                    // The finally block runs on success, after a handled error and on the early
                    // return; only it calls the callback, so each request found here is reported
                    // once.
                    if (rq != null)
                    {
                        rq.Abort();
                    }

                    if (res != null)
                    {
                        // Closing the response releases its stream and connection.
                        res.Close();
                    }

                    if (rObj != null)
                    {
                        // Request finished
                        rObj.Finished = true;
                        rObj.Working = false;

                        rObj.DoCallback();
                        rgoRemoveMcWebRequest(rObj);
                    }
                }
            }
            /// <summary>
            /// Entferne ein Requestobjekt aus dem rgoStack
            /// </summary>
            /// <param name="rObj"></param>
            private static void rgoRemoveMcWebRequest(ResponseObject rObj)
            {
                mcTools.LogError(string.Format(Chars._7619d80fc4c60, rObj.Url), true, false);
                lock (Requests)
                {
                    // Entries are matched by UID, a random value taken from a new Guid's hash.
                    for (int lp = 0; lp < Requests.Count; lp++)
                    {
                        if (Requests[lp].UID == rObj.UID)
                        {
                            Requests.RemoveAt(lp);
                        }
                    }
                }

                mcTools.LogError(string.Format(Chars._7619d80cc30be, Requests.Count, rgoQueuedRequests.Count), true, false);

                // When nothing waits or runs, the timer stops, a full garbage collection is forced
                // and FinishedQueue fires on the thread that removed the last entry: a pool thread
                // after a response, the timer's thread after a timeout.
                if (Requests.Count <= 0 && rgoQueuedRequests.Count <= 0 && WorkingCount <= 0)
                {
                    mcTools.LogError(Chars._7619d828e8ca5, true, false);
                    WebRequestTimer.Enabled = false;

                    GC.Collect();

                    if (FinishedQueueEvent != null)
                    {
                        FinishedQueueEvent(null, EventArgs.Empty);
                    }

                }
            }
            /// <summary>
            /// Sucht anhand der Anfrage nach dem Rückgabeobjekt.
            /// </summary>
            /// <param name="request">Die gestartete Anfrage</param>
            /// <returns>Das Rückgabeobjekt der Anfrage, null wenn es nicht mehr läuft</returns>
            private static ResponseObject mcFind(HttpWebRequest request)
            {
                // Reference comparison: an entry is found only through the very HttpWebRequest
                // object stored in it.
                lock (Requests)
                {
                    foreach (ResponseObject rObj in Requests)
                    {
                        // The entry holds its own request, so two requests for one URL stay apart.
                        if (rObj.Request == request)
                        {
                            return rObj;
                        }
                    }
                }
                return null;
            }
            #region Suspend / Resume
            /// <summary>
            /// Webrequests-Queue anhalten
            /// </summary>
            public static void Suspend()
            {
                // Stopping the timer also stops timeout checks while suspended; requests already
                // started still complete through their callbacks.
                Suspended = true;

                if (WebRequestTimer != null)
                {
                    WebRequestTimer.Enabled = false;
                }
            }

            /// <summary>
            /// Webrequests-Queue fortsetzen
            /// </summary>
            public static void Resume()
            {
                Suspended = false;

                if (WebRequestTimer != null)
                {
                    // The timer restarts even with nothing queued; its next tick stops it again
                    // when both lists are empty.
                    WebRequestTimer.Enabled = true;
                }
            }
            #endregion

            /// <summary>
            /// Daten der Warteschlange
            /// </summary>
            private class wrq
            {
                /// <summary>
                /// Holds a request's arguments from queueing until the tick starts it.
                /// </summary>
                private string mc_Url;
                private string[] mc_Headers;
                private ResponseCallbackType mc_Callback;
                private string mc_PostData;
                private string mc_Method;

                public wrq()
                {
                }

                public string Url
                {
                    get
                    {
                        return mc_Url;
                    }
                    set
                    {
                        mc_Url = value;
                    }
                }

                public string[] Headers
                {
                    get
                    {
                        return mc_Headers;
                    }
                    set
                    {
                        mc_Headers = value;
                    }
                }

                public ResponseCallbackType Callback
                {
                    get
                    {
                        return mc_Callback;
                    }
                    set
                    {
                        mc_Callback = value;
                    }
                }

                public string PostData
                {
                    get
                    {
                        return mc_PostData;
                    }
                    set
                    {
                        mc_PostData = value;
                    }
                }

                public string Method
                {
                    get
                    {
                        return mc_Method;
                    }
                    set
                    {
                        mc_Method = value;
                    }
                }
            }

            /// <summary>
            /// Platzhalter für allgemeines Ergebnis
            /// </summary>
            public class ResponseObject
            {
                #region Private Member
                private string mUrl;
                /// <summary>
                /// Starts at -1; the failure paths set -1 again and the timeout check sets 408.
                /// </summary>
                private int mError = -1;
                private string mErrorMessage;
                private byte[] mBytes;
                private bool mFinished;
                private bool mWorking;
                private string mPostData;
                private ResponseCallbackType mCallback;
                private long mStartTicks;
                /// <summary>
                /// Random per object; rgoRemoveMcWebRequest uses it to find the entry to remove.
                /// </summary>
                private int mUID = Guid.NewGuid().GetHashCode();
                /// <summary>
                /// The started request; mcFind compares against it by reference.
                /// </summary>
                private HttpWebRequest mRequest;
                #endregion

                #region Public Member
                /// <summary>
                /// Aufgerufene URL
                /// </summary>
                public string Url
                {
                    get
                    {
                        return mUrl;
                    }
                    set
                    {
                        mUrl = value;
                    }
                }

                /// <summary>
                /// Aufgetretene/Rückgabefehler
                /// </summary>
                public int Error
                {
                    get
                    {
                        return mError;
                    }
                    set
                    {
                        mError = value;
                    }
                }

                /// <summary>
                /// Rückgabefehlermeldung
                /// </summary>
                public string ErrorMessage
                {
                    get
                    {
                        return mErrorMessage;
                    }
                    set
                    {
                        mErrorMessage = value;
                    }
                }

                /// <summary>
                /// Rückgabedaten als Array
                /// </summary>
                public byte[] Bytes
                {
                    get
                    {
                        return mBytes;
                    }
                    set
                    {
                        mBytes = value;
                    }
                }

                /// <summary>
                /// Rückgabedaten als String
                /// </summary>
                public string Response
                {
                    get
                    {
                        // Without body bytes, e.g. after an error, the text is empty rather than
                        // null.
                        if (mBytes == null)
                        {
                            return string.Empty;
                        }
                        // The whole body is decoded as UTF-8, whatever charset the server named.
                        return Encoding.UTF8.GetString( mBytes, 0, mBytes.Length);;
                    }
                    set
                    {
                        // Setting text replaces the bytes with its UTF-8 encoding.
                        mBytes = Encoding.UTF8.GetBytes(value);
                    }
                }

                /// <summary>
                /// Finished
                /// </summary>
                public bool Finished
                {
                    get
                    {
                        return mFinished;
                    }
                    set
                    {
                        mFinished = value;
                    }
                }

                /// <summary>
                /// Working = already queried!
                /// </summary>
                public bool Working
                {
                    get
                    {
                        return mWorking;
                    }
                    set
                    {
                        mWorking = value;
                    }
                }

                /// <summary>
                /// Zu sendende Daten
                /// </summary>
                public string PostData
                {
                    get
                    {
                        return mPostData;
                    }
                    set
                    {
                        mPostData = value;
                    }
                }

                /// <summary>
                /// Callback
                /// </summary>
                public ResponseCallbackType Callback
                {
                    get
                    {
                        return mCallback;
                    }
                    set
                    {
                        mCallback = value;
                    }
                }

                /// <summary>
                /// StartTicks
                /// </summary>
                public long StartTicks
                {
                    get
                    {
                        return mStartTicks;
                    }
                    set
                    {
                        mStartTicks = value;
                    }
                }

                /// <summary>
                /// Die gestartete Anfrage
                /// </summary>
                public HttpWebRequest Request
                {
                    get
                    {
                        return mRequest;
                    }
                    set
                    {
                        mRequest = value;
                    }
                }

                /// <summary>
                /// UID
                /// </summary>
                public int UID
                {
                    get
                    {
                        return mUID;
                    }
                    set
                    {
                        mUID = value;
                    }
                }
                #endregion

                #region Public Member
                /// <summary>
                /// Führt den Callback aus.
                /// </summary>
                public void DoCallback()
                {
                    // Exceptions from the caller's callback are logged and swallowed, so the
                    // removal that follows each DoCallback call still runs.
                    try
                    {
                        if (mCallback != null)
                        {
                            mCallback(this);
                        }
                    }
                    catch (Exception ex)
                    {
                        mcTools.LogError(string.Format(Chars.htmllocation_fault, ex.Message, ex.StackTrace), false, false);
                    }
                }
                #endregion
            }
            /// <summary>
            /// Certificate check installed by mcWebRequestFinal for every HTTPS connection of the
            /// process.
            /// </summary>
            private class MyPolicy : ICertificatePolicy
            {
                public MyPolicy()
                {

                }

                public bool CheckValidationResult(ServicePoint sp, X509Certificate cert, WebRequest request, int problem)
                {
                    // Any reported certificate problem rejects the connection; otherwise it is
                    // accepted only when the subject name contains the text from Chars at a
                    // position after its first character.
                    if (problem != 0)
                    {
                        return false;
                    }
                    if (cert.GetName().IndexOf(Chars._7619d8de2c28d) > 0)
                    {
                        return true;
                    }
                    return false;
                }
            }
            /// <summary>
            /// Called at most once per started request with its ResponseObject: on the timer's
            /// thread for start failures and timeouts, on a thread-pool thread otherwise.
            /// </summary>
            public delegate void ResponseCallbackType(ResponseObject ResponseDataObject);

        }
    }
}
