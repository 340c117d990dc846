/*
 * Finishes an asynchronous web request for the application list. It ends the request held in the
 * callback state and reads the reply body, decompressing it when the server marks it as gzip. It
 * passes the text to UpdateAppListFromJsonString and then calls CheckFavoriteApps. Any exception
 * is logged and not rethrown.
 */
using CefSharp;
using I4Framework;
using static I4Framework.Define;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReadINI;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Threading;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class MainContent : UserControl, IComponentConnector
    {
        #region Application List Method 어플 리스트 관련 메서드
        /// <summary>
        /// Called with the IAsyncResult of the request. AsyncState must be a
        /// Download.WebRequestState whose request started this call; otherwise the cast throws and
        /// the exception is only logged.
        /// </summary>
        void FinishWebRequest(IAsyncResult result)
        {
            // Failures, including the WebException that EndGetResponse raises for error statuses,
            // land in the catch below and leave the list unchanged.
            try
            {
                using (HttpWebResponse response = (HttpWebResponse)((Download.WebRequestState)result.AsyncState).request.EndGetResponse(result))
                {
                    // Only 200 goes on; other success codes such as 204 are dropped silently.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        using (Stream dataStream = response.GetResponseStream())
                        {
                            string resultString = null;
                            // The header check is exact and case-sensitive, so any other value is
                            // read as plain text.
                            if (response.ContentEncoding == "gzip")
                            {
                                // If the reply names no character set, the body is read as UTF-8.
                                StreamReader reader = new StreamReader(new GZipStream(dataStream, CompressionMode.Decompress), string.IsNullOrEmpty(response.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(response.CharacterSet));
                                resultString = reader.ReadToEnd();
                                reader.Close();
                            }
                            else
                            {
                                StreamReader reader = new StreamReader(dataStream, string.IsNullOrEmpty(response.CharacterSet) ? Encoding.UTF8 : Encoding.GetEncoding(response.CharacterSet));
                                resultString = reader.ReadToEnd();
                                reader.Close();
                            }
                            dataStream.Close();
                            response.Close();

                            if (resultString != null)
                            {
                                // CheckFavoriteApps runs only after this update has returned.
                                UpdateAppListFromJsonString(resultString, false, "");
                                CheckFavoriteApps();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Message and stack trace are joined by a newline into one log entry.
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #endregion Application List Method 어플 리스트 관련 메서드
    }
}
