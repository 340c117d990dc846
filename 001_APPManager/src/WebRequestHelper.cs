/*
 * Sends HTTP requests for the app manager, with any POST body sent as UTF-8 text that is
 * gzip-compressed by default. InitWebRequestHelper sets the process-wide connection limit and the
 * static default timeout from common properties, so it has to run before requests rely on them.
 * One Servlet overload takes a ResponseDelegate: POSTs complete asynchronously through
 * FinishWebRequest, while GETs block and call the delegate directly. The other overload passes an
 * AsyncCallback to BeginGetResponse for both methods, leaving response handling to the caller.
 * Failures are logged and raised through OnRequestFailedEvent, and download progress is sent as a
 * message keyed by appid.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;
using I4Framework;
using Define = I4Framework.Define;
using Func = I4Framework.Func;
using Prop = I4Framework.Prop;

namespace APPManager
{
    /// <summary>
    /// Handler for Http web requests.
    /// Lets the processor invoke a syncronous or asyncronous request and retrieve results through a delay delegate
    /// </summary>
    /// 
    internal class WebRequestHelper
    {
        /// <summary>
        /// Base address that each servlet name is appended to directly with no separator, so any
        /// trailing slash must already be part of it.
        /// </summary>
        string urlString = "";

        /// <summary>
        /// Default timeout in milliseconds, shared by all instances. It stays 0 until
        /// InitWebRequestHelper runs.
        /// </summary>
        public static int timeOut;

        /// <summary>
        /// State object handed to BeginGetResponse, rebuilt for each POST and for each call of the
        /// AsyncCallback overload.
        /// </summary>
        Download.WebRequestState reqState;

        /// <summary>
        /// Receive buffer size in bytes given to each new state object.
        /// </summary>
        const int BUFFER_SIZE = 8192;

        public delegate void ResponseDelegate(HttpWebResponse r);

        /// <summary>
        /// Set at the start of each ResponseDelegate call; FinishWebRequest invokes whatever
        /// delegate the most recent such call stored.
        /// </summary>
        ResponseDelegate CallBack;

        public delegate void RequestFailedDelegate(object sender, EventArgs e);
        /// <summary>
        /// Raised with an I4EventArgs carrying ERROR status plus the exception or a message text.
        /// </summary>
        public event RequestFailedDelegate OnRequestFailedEvent;

        /// <summary>
        /// Reads WebRequestHelper_ConnectionLimit (default 100) and WebRequestHelper_TimeOut
        /// (default 30000 ms) as integers, so Convert.ToInt32 throws if a stored value is not
        /// numeric. The connection limit applies to ServicePoints created afterwards anywhere in
        /// the process.
        /// </summary>
        public static void InitWebRequestHelper()
        {
            System.Net.ServicePointManager.DefaultConnectionLimit = System.Convert.ToInt32(Func.GetAppCommonProperty("WebRequestHelper_ConnectionLimit", "100"));
            timeOut = System.Convert.ToInt32(Func.GetAppCommonProperty("WebRequestHelper_TimeOut", "30000"));

            Func.RegisterMessage(null, "CancelDownloadingApp", false);
        }

        /// <summary>
        /// Appended to the progress message name so that each app's progress bar receives only its
        /// own updates.
        /// </summary>
        public string appid = "";

        public WebRequestHelper(string url, string name, string password)
        {
            urlString = url;
        }

        /// <summary>
        /// Request currently held for AbortDownloading to reach; it is set to null once a POST has
        /// been started.
        /// </summary>
        HttpWebRequest request;

        public void Servlet(string postdata, string servlet, ResponseDelegate responseCallBack
            , bool IsUseGZip = true, string Method = "POST", int time_out = -1)
        {
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[Servlet] servlet=" + servlet + " postdata=" + postdata 
                + " Method=" + Method);
            CallBack = responseCallBack;

            try
            {
                String url = urlString + servlet;

                // GET adds the data as a Data query parameter only when postdata is non-empty,
                // appended without URL encoding: base "B/", servlet "List" and postdata "x" give
                // "B/List?Data=x".
                if (Method == "GET" && !String.IsNullOrEmpty(postdata))
                {
                    url += "?Data=" + postdata;
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[Servlet] GET url=" + url);
                }

                request = (HttpWebRequest)HttpWebRequest.Create(url);

                // A shared proxy on MainContent replaces the default proxy whenever it is set.
                if (MainContent.m_proxy != null)
                {
                    request.Proxy = MainContent.m_proxy;
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "Proxy is enable");
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "Proxy Address = " + MainContent.m_proxy.Address);
                }

                // Only POST gets a state object, the per-call timeout and a no-cache policy. GET
                // here always uses the static timeOut and ignores time_out.
                if (Method == "POST")
                {
                    reqState = new HttpWebRequestState(BUFFER_SIZE);
                    reqState.request = request;
                    request.Method = Method;
                    request.KeepAlive = false;
                    // Changed Timeout to support larger file downloads
                    if (time_out > 0)
                    {
                        request.Timeout = time_out;
                    }
                    else
                    {
                        request.Timeout = timeOut;
                    }
                    // With Expect100Continue off, the body is sent at once instead of waiting for
                    // a 100-Continue reply from the server.
                    request.ServicePoint.Expect100Continue = false;

                    // Prevent catching, needed? not sure
                    System.Net.Cache.RequestCachePolicy semd =
                    new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                    request.CachePolicy = semd;
                }
                else if (Method == "GET")
                {
                    request.Method = Method;
                    request.KeepAlive = false;
                    // Changed Timeout to support larger file downloads
                    request.Timeout = timeOut;
                    request.ServicePoint.Expect100Continue = false;
                    request.ContentType = "text/plain";
                }
                if (Method == "POST")
                {
                    // Get response to request
                    if (request != null)
                    {
                        // The state records the URI without any query string, the callbacks and
                        // the start time. Of the three callbacks wired here, only Progress has a
                        // body.
                        reqState.fileURI = new Uri(urlString + servlet);
                        reqState.respInfoCB = new Download.WebRequestState.ResponseInfoDelegate(SetResponseInfo);
                        reqState.progCB = new Download.WebRequestState.ProgressDelegate(Progress);
                        reqState.doneCB = new Download.WebRequestState.DoneDelegate(Done);
                        reqState.transferStart = DateTime.Now;
                    }

                    if (!String.IsNullOrEmpty(postdata))
                    {
                        byte[] buffer = System.Text.Encoding.UTF8.GetBytes(postdata);
                        // With gzip, the body is compressed and labelled Content-Encoding gzip,
                        // and Accept-Encoding gzip asks the server to compress its reply. Without
                        // gzip, the raw bytes are sent as text/plain.
                        if (IsUseGZip)
                        {
                            //壓縮格式
                            request.ContentType = "application/x-www-form-urlencoded";
                            request.Headers.Add("Content-Encoding", "gzip");
                            request.Headers.Add("Accept-Encoding", "gzip");
                            using (Stream s = request.GetRequestStream())
                            {
                                if (s != null)
                                {
                                    //使用 GZipStream 壓縮格式
                                    using (GZipStream gz = new GZipStream(s, CompressionMode.Compress))
                                    {
                                        try
                                        {
                                            // A write failure is only logged; execution continues
                                            // and the response is still requested.
                                            gz.Write(buffer, 0, buffer.Length);
                                        }
                                        catch (System.Exception e)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, e.StackTrace);
                                        }
                                        // Closing the GZipStream writes the final compressed block
                                        // and gzip trailer into the request stream, and also
                                        // closes that stream.
                                        gz.Close();
                                    }
                                    s.Close();
                                }
                                else
                                {
                                    s.Close();
                                    OnRequestFailedEvent.Invoke(this, new I4Framework.I4EventArgs(I4Framework.Define.Status.ERROR, "request.GetRequestStream() is null"));
                                }
                            }
                        }
                        else
                        {
                            request.ContentType = "text/plain";
                            using (Stream s = request.GetRequestStream())
                            {
                                s.Write(buffer, 0, buffer.Length);
                                s.Close();
                            }
                        }
                    }

                    // The callback runs on a thread-pool thread, so FinishWebRequest calls
                    // CallBack off the UI thread.
                    request.BeginGetResponse(new AsyncCallback(FinishWebRequest), reqState);

                    if (request != null)
                    {
                        // Once the reference is dropped, AbortDownloading can no longer cancel a
                        // POST that has already started.
                        request = null;
                    }
                }
                else if (Method == "GET")
                {
                    // GET blocks the calling thread until the reply arrives. CallBack must finish
                    // reading the response before it returns, because the using block then
                    // disposes it.
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        // The status code is broadcast as a WebResponseStatusCode message before
                        // the callback runs.
                        Func.SendMessage(this, Define.MessageType.RETURN, response.StatusCode, "WebResponseStatusCode");

                        CallBack(response);
                    }

                    if (request != null)
                    {
                        request.Abort();
                        request = null;
                    }
                }
            }
            catch (WebException we)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "WebExceptionStatus= " + we.Status + " " + we.Message + Environment.NewLine + we.StackTrace);

                try
                {
                    OnRequestFailedEvent.Invoke(this, new I4Framework.I4EventArgs(I4Framework.Define.Status.ERROR, we));
                }
                catch (Exception ee)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);

                try
                {
                    OnRequestFailedEvent.Invoke(this, new I4Framework.I4EventArgs(I4Framework.Define.Status.ERROR, e));
                }
                catch (Exception ee)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace);
                }
            }
        }

        /// <summary>
        /// Unlike the first overload, both GET and POST are asynchronous here. The caller's
        /// callback receives the HttpWebRequestState as AsyncState and has to call EndGetResponse
        /// itself; CallBack is not used.
        /// </summary>
        public void Servlet(string postdata, string servlet, AsyncCallback ResponseCallback
            , bool IsUseGZip = true, string Method = "POST", int time_out = -1)
        {
            // Only the four binary-download servlets are logged, which keeps routine calls out of
            // the debug log.
            if (servlet == "AppBinary" || servlet == "AppBinaryEx" || servlet == "AppManagerBinary" || servlet == "AppManagerBinaryEx")
            {
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[Servlet] servlet=" + servlet + " postdata=" + postdata);
            }

            try
            {
                String url = urlString + servlet;

                if (Method == "GET")
                {
                    // Here ?Data= is always appended for GET, so an empty postdata gives a URL
                    // ending in "?Data=".
                    url += "?Data=" + postdata;
                    Func.SystemLogger(Define.LogStatus.DEBUG, this, "[Servlet] GET url=" + url);
                }

                request = (HttpWebRequest)HttpWebRequest.Create(url);
                reqState = new HttpWebRequestState(BUFFER_SIZE);
                reqState.request = request;

                // Both methods share this setup, and the same time_out rule holds: a positive
                // value wins, otherwise the static timeOut applies.
                request.Method = Method;
                request.KeepAlive = false;
                // Changed Timeout to support larger file downloads
                if (time_out > 0)
                {
                    request.Timeout = time_out;
                }
                else
                {
                    request.Timeout = timeOut;
                }
                request.ServicePoint.Expect100Continue = false;

                if (Method == "POST")
                {
                    // Prevent catching, needed? not sure
                    System.Net.Cache.RequestCachePolicy semd =
                    new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.NoCacheNoStore);
                    request.CachePolicy = semd;
                }
                else if (Method == "GET")
                {
                    request.ContentType = "text/plain";
                }

                // Get response to request
                if (request != null)
                {
                    reqState.fileURI = new Uri(urlString + servlet);
                    reqState.respInfoCB = new Download.WebRequestState.ResponseInfoDelegate(SetResponseInfo);
                    reqState.progCB = new Download.WebRequestState.ProgressDelegate(Progress);
                    reqState.doneCB = new Download.WebRequestState.DoneDelegate(Done);
                    reqState.transferStart = DateTime.Now;
                }

                if (Method == "POST")
                {

                    if (!String.IsNullOrEmpty(postdata))
                    {
                        byte[] buffer = System.Text.Encoding.UTF8.GetBytes(postdata);
                        if (IsUseGZip)
                        {
                            //壓縮格式
                            request.ContentType = "application/x-www-form-urlencoded";
                            request.Headers.Add("Content-Encoding", "gzip");
                            request.Headers.Add("Accept-Encoding", "gzip");
                            using (Stream s = request.GetRequestStream())
                            {
                                if (s != null)
                                {
                                    //使用 GZipStream 壓縮格式
                                    using (GZipStream gz = new GZipStream(s, CompressionMode.Compress))
                                    {
                                        try
                                        {
                                            gz.Write(buffer, 0, buffer.Length);
                                        }
                                        catch (System.Exception e)
                                        {
                                            Func.SystemLogger(Define.LogStatus.ERROR, this, e.StackTrace);
                                        }
                                        gz.Close();
                                    }
                                    s.Close();
                                }
                                else
                                {
                                    s.Close();
                                    OnRequestFailedEvent.Invoke(this, new I4Framework.I4EventArgs(I4Framework.Define.Status.ERROR, "request.GetRequestStream() is null"));
                                }
                            }
                        }
                        else
                        {
                            request.ContentType = "text/plain";
                            using (Stream s = request.GetRequestStream())
                            {
                                s.Write(buffer, 0, buffer.Length);
                                s.Close();
                            }
                        }
                    }

                    request.BeginGetResponse(ResponseCallback, reqState);

                    // Clearing the reference after a POST starts means AbortDownloading in this
                    // overload reaches only requests started by GET.
                    if (request != null)
                    {
                        request = null;
                    }
                }
                else if (Method == "GET")
                {
                    // GET keeps request set, so AbortDownloading can cancel it until another call
                    // on this instance replaces the field.
                    request.BeginGetResponse(ResponseCallback, reqState);
                }
            }
            catch (WebException we)
            {
                // This overload logs only the status and message, without the stack trace.
                Func.SystemLogger(Define.LogStatus.ERROR, this, "WebExceptionStatus= " + we.Status + " " + we.Message);

                try
                {
                    OnRequestFailedEvent.Invoke(this, new I4Framework.I4EventArgs(I4Framework.Define.Status.ERROR, we));
                }
                catch (Exception ee)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace);
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message);

                try
                {
                    OnRequestFailedEvent.Invoke(this, new I4Framework.I4EventArgs(I4Framework.Define.Status.ERROR, e));
                }
                catch (Exception ee)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace);
                }
            }
        }

        /// <summary>
        /// Retrieve the response string for this request
        /// </summary>
        /// <param name="result">The result of the web request, received through a delegate</param>
        private void FinishWebRequest(IAsyncResult result)
        {
            try
            {
                // The request is taken from the state object rather than from the request field,
                // which a POST has already cleared. The response is disposed after CallBack
                // returns, and only WebException is caught here.
                using (HttpWebResponse response = (HttpWebResponse)((Download.WebRequestState)result.AsyncState).request.EndGetResponse(result))
                {
                    Func.SendMessage(this, Define.MessageType.RETURN, response.StatusCode, "WebResponseStatusCode");

                    CallBack(response);
                }
            }
            catch (WebException we)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, "WebExceptionStatus= " + we.Status + " " + we.Message + Environment.NewLine + we.StackTrace);

                try
                {
                    OnRequestFailedEvent.Invoke(this, new I4Framework.I4EventArgs(I4Framework.Define.Status.ERROR, we));
                }
                catch (Exception ee)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace);
                }
            }
        }

        private void SetResponseInfo(
            String statusDescr, String contentLength)
        {
        }

        /// <summary>
        /// Forwards only the completion percentage, under UpdateDownloadProgressBarValue followed
        /// by appid; for appid "A01" the message name is "UpdateDownloadProgressBarValueA01".
        /// totalBytes and transferRate are not used.
        /// </summary>
        private void Progress(
            int totalBytes, double pctComplete, double transferRate)
        {
            Func.SendMessage(this, Define.MessageType.RETURN, pctComplete, "UpdateDownloadProgressBarValue" + appid);
        }



        private void Done()
        {
        }

        /// <summary>
        /// Aborts the request still held in the request field, if any, and logs and swallows any
        /// exception from Abort. For a GET started through the AsyncCallback overload, the caller's
        /// callback then gets a WebException from EndGetResponse.
        /// </summary>
        public void AbortDownloading()
        {
            try
            {
                if (request != null)
                {
                    Func.SystemLogger(Define.LogStatus.ERROR, this, "[AbortDownloading] abort downloading!!");
                    request.Abort();
                }
            }
            catch (Exception ee)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ee.Message + Environment.NewLine + ee.StackTrace);
            }
        }

    }

    /// <summary>
    /// Narrows the base state's request and response to their HTTP types. The setters cast, so
    /// assigning a WebRequest or WebResponse that is not HTTP throws InvalidCastException.
    /// </summary>
    public class HttpWebRequestState : APPManager.Download.WebRequestState
    {
        private HttpWebRequest _request;
        public override WebRequest request
        {
            get { return _request; }
            set { _request = (HttpWebRequest)value; }
        }

        private HttpWebResponse _response;
        public override WebResponse response
        {
            get { return _response; }
            set { _response = (HttpWebResponse)value; }
        }

        // Constructor that takes the size of the receive buffer  

        public HttpWebRequestState(int buffSize)
            : base(buffSize)
        {
        }
    }

}
