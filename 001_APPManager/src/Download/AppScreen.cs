/*
 * Fetches one screenshot image for an app from the app store servlet and keeps it as a re-encoded
 * in-memory image. Download records the id and the optional file name, serialises them into a JSON
 * request and starts an asynchronous servlet call. AppScreenFinishWebRequest then runs as the
 * callback: it reads the whole body, decodes it as an image and saves it into ImageMemStream as
 * PNG or JPEG. Callers subscribe to OnCompletedEvent and OnFailedEvent before calling Download,
 * and read ImageMemStream once completion is raised.
 */
using I4Framework;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Windows;
using static I4Framework.Func;

namespace APPManager.Download
{
    class AppScreen
    {

        public delegate void DownloadCompletedDelegate(Object sender, EventArgs e);
        /// <summary>
        /// Raised with null EventArgs, only after ImageMemStream has been filled.
        /// </summary>
        public event DownloadCompletedDelegate OnCompletedEvent;
        public string AppId = "";
        public string name = "";
        /// <summary>
        /// Replaced by a new stream on each successful download. After Image.Save its Position is
        /// at the end, so a reader must rewind it before reading.
        /// </summary>
        public MemoryStream ImageMemStream;
        public delegate void DownloadFailedDelegate(Object sender, EventArgs e);
        /// <summary>
        /// Raised with an I4EventArgs that carries the exception or the response text.
        /// WebReq_OnRequestFailedEvent raises it with null instead, so handlers must accept a null
        /// e.
        /// </summary>
        public event DownloadFailedDelegate OnFailedEvent;
        public string imageFileName = "";
        public int index;

        /// <summary>
        /// Returns as soon as the request has been started; the outcome arrives later through
        /// AppScreenFinishWebRequest on the callback.
        /// </summary>
        public void Download(String AppId, bool isReview, String fileName = "")
        {
            this.AppId = AppId;
            this.imageFileName = fileName;

            try
            {
                WebRequestHelper WebReq = new WebRequestHelper(MainContent.ServerURL, "servlet", "00servlet");

                Dictionary<string, Object> dicReq = new Dictionary<string, Object>();
                dicReq.Add("ID", AppId);
                dicReq.Add("RV", isReview);
                // The request JSON looks like {"ID":"A1","RV":true,"NAME":"s1.png"}, and NAME is
                // left out entirely when fileName is empty.
                if (fileName != "")
                {
                    dicReq.Add("NAME", fileName);
                }

                String strSendData = Newtonsoft.Json.JsonConvert.SerializeObject(dicReq);

                WebReq.OnRequestFailedEvent += new WebRequestHelper.RequestFailedDelegate(WebReq_OnRequestFailedEvent);
                WebReq.Servlet(strSendData, "AppScreen", new AsyncCallback(AppScreenFinishWebRequest), true, Common.AppStoreServletMethod);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.error, this, ex.StackTrace);
                OnFailedEvent(this, new I4EventArgs(Define.Status.Fail, ex));
            }
        }

        private void WebReq_OnRequestFailedEvent(object sender, EventArgs e)
        {
            OnFailedEvent(this, null);
        }

        private void AppScreenFinishWebRequest(IAsyncResult result)
        {
            HttpWebResponse response;
            try
            {
                // EndGetResponse completes the asynchronous call. Any exception it throws,
                // including the WebException HttpWebRequest raises for error statuses, is reported
                // as a failure and ends the callback.
                response = (HttpWebResponse)((WebRequestState)result.AsyncState).request.EndGetResponse(result);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.error, this, ex.StackTrace);
                OnFailedEvent(this, new I4EventArgs(Define.Status.Fail, ex));
                return;
            }

            // 取得回應資料
            using (response)
            {
                try
                {

                    if (response.StatusCode == HttpStatusCode.OK)
                    {

                        using (Stream responseStream = response.GetResponseStream())
                        {

                            // The body is copied in 4096-byte chunks until Read returns 0, so a
                            // response of any length ends up whole in mems.
                            MemoryStream mems = new MemoryStream();

                            int count;
                            byte[] buffer = new byte[4096];
                            count = responseStream.Read(buffer, 0, buffer.Length);

                            while (count > 0)
                            {
                                mems.Write(buffer, 0, count);
                                count = responseStream.Read(buffer, 0, buffer.Length);
                            }

                            // The content type is taken before the response is closed because it
                            // decides the output format below.
                            string contentType = response.ContentType;
                            responseStream.Close();
                            response.Close();

                            // An empty body returns without raising either event.
                            if (mems.Length > 0)
                            {
                                // The copy loop left the position at the end, so without this
                                // rewind Image.FromStream would see no data.
                                mems.Position = 0;
                                Image img = Image.FromStream(mems);
                                ImageMemStream = new MemoryStream();

                                // The match is case-insensitive and by substring, so "Image/PNG"
                                // is saved as PNG. Every other content type is saved as JPEG.
                                if (contentType.ToLower().Contains("image/png"))
                                {
                                    img.Save(ImageMemStream, ImageFormat.Png);
                                }
                                else
                                {
                                    img.Save(ImageMemStream, ImageFormat.Jpeg);
                                }
                                OnCompletedEvent(this, null);
                            }

                            return;
                        }

                    }
                    
                    // Any status other than OK falls through to here. It is logged and reported
                    // with the response's text.
                    I4Framework.Func.SystemLogger(Define.LogStatus.error, this, response.ToString());
                    OnFailedEvent(this, new I4EventArgs(Define.Status.Fail, response.ToString()));
                    response.Close();
                    return;
                }
                catch (Exception ex)
                {
                    // Exceptions here, such as a body that Image.FromStream cannot decode, are
                    // only logged, and no event is raised.
                    I4Framework.Func.SystemLogger(Define.LogStatus.error, this, ex.StackTrace);
                }
            }
        }
    }
}
