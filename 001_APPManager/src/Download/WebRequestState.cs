/*
 * Carries one download through its asynchronous steps: a read buffer sized once by the
 * constructor, the file's URI, the transfer's start time, three optional callbacks for response
 * info, progress and completion, and the request and response, which are virtual so a subclass can
 * override them.
 */
using System;
using System.Net;

namespace APPManager.Download
{
    /// <summary>The state of one web request, handed to its completion callback as AsyncState.</summary>
    public class WebRequestState
    {
        public delegate void ResponseInfoDelegate(string statusDescr, string contentLength);
        public delegate void ProgressDelegate(int totalBytes, double pctComplete, double transferRate);
        public delegate void DoneDelegate();

        public byte[] bufferRead;
        public Uri fileURI;
        public DateTime transferStart;
        public ResponseInfoDelegate respInfoCB;
        public ProgressDelegate progCB;
        public DoneDelegate doneCB;

        public virtual WebRequest request { get; set; }
        public virtual WebResponse response { get; set; }

        public WebRequestState(int buffSize)
        {
            bufferRead = new byte[buffSize];
        }
    }
}
