/*
 * Lets a Silverlight control upload one local file over HTTP, report its progress and read the
 * control's init parameters from the hosting page. InitParamUtils injects a small script into the
 * page to fetch the plugin's InitParams string and parses it into a dictionary. UploaderModule,
 * the concrete Uploader, must have Init called before StartUpload. It then sends the file as one
 * multipart/form-data POST, sends a second "RefreshRequest" POST whose reply carries the updated
 * upload id and tag, and polls a progress handler beside the upload URL on a 250 ms timer. All
 * asynchronous callbacks share _currentError: once a failure is recorded, every later callback
 * returns early. The Started, Progress, Finished and Error events are raised on the control's
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Browser;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Text.RegularExpressions;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using System.Threading;
using System.Windows.Threading;

namespace ComponentArt.Silverlight.UI.Data
{
    /// <summary>
    /// Reads the hosting plugin's init parameters by running a temporary JavaScript function inside
    /// the page.
    /// </summary>
    internal static class InitParamUtils
    {
        /// <summary>
        /// Script template whose placeholder is replaced with the plugin's client id, so the
        /// function reads InitParams from that plugin's element.
        /// </summary>
        private static string get_params_js =
        @"
            function getInitParams() {
                var ctrl = window.document.getElementById(""<%=Xaml1.ClientID%>"");
                if( ctrl ){
                    return ctrl.InitParams;
                }
            }";

        
         private static string _get_params_js =
        @"
            function getInitParams() {
                var ctrl = window.Upload1;
                //alert( ""getInitParams ""+ctrl );
                if( ctrl ){
                    //alert( ""found id: ""+ctrl.UploadId );
                    return ctrl.UploadId;
                }
            }";

         /// <summary>
         /// Returns the init parameters as key/value pairs, for example "Tag=a,CartUploadId=7"
         /// gives {Tag:a, CartUploadId:7}. A null script result gives an empty dictionary.
         /// </summary>
         public static Dictionary<string, string> GetInitParams()
        {
            string XamlClientId = HtmlPage.Plugin.Id;
            // HtmlPage.Plugin.Id is the DOM id of the object element hosting this Silverlight
            // application, so the script finds the right control.
            string script = get_params_js.Replace("<%=Xaml1.ClientID%>", XamlClientId);
            // create a javascript function
            HtmlElement scrEl = HtmlPage.Document.CreateElement("script");
            scrEl.Id = "get_params_js";
            scrEl.SetAttribute("type", "text/javascript");
            scrEl.SetProperty("text", script);
            // The script element must be in the document before Invoke, otherwise getInitParams is
            // not defined on the window.
            HtmlPage.Document.DocumentElement.AppendChild(scrEl);
            // call this js function to return the init params
            string scriptResult = (string)HtmlPage.Window.Invoke("getInitParams");

            Dictionary<string, string> dict = new Dictionary<string, string>();
            if (scriptResult == null)
            {
                return dict;
            }
            // Pairs are split on ',' and then on '=', so values cannot contain either character;
            // "k=v=w" keeps only "v".
            foreach (var item in scriptResult.Split(','))
            {
                var tokens = item.Split('=');
                // An entry without '=' gives a single token and is skipped.
                if (tokens != null && tokens.Length > 1)
                {
                    // Dictionary.Add throws ArgumentException if the same key appears twice in the
                    // InitParams string.
                    dict.Add(tokens[0], tokens[1]);
                }
            }
            // remove the function.
            HtmlPage.Document.DocumentElement.RemoveChild(HtmlPage.Document.GetElementById("get_params_js"));
            return dict;
        }
    }

    /// <summary>
    /// Public event payload that describes an UploadItem's state, its error text and its progress.
    /// </summary>
    public class UploadEventArgs : EventArgs
    {
      public UploadItem uploadSource;
      public UploadStates uploadState;
      public string uploadError;
      public double uploadProgress;

      /// <summary>
      /// The error text comes from the item's GetErrorMessage only when an item is given; otherwise
      /// uploadError stays null.
      /// </summary>
      public UploadEventArgs(UploadItem ui, UploadStates us, double progress)
      {
         this.uploadSource = ui;
         this.uploadState = us;
         if (ui != null)
         this.uploadError = ui.GetErrorMessage();
         this.uploadProgress = progress;
      }

      /// <summary>
      /// Used for state changes that concern no single item, so the source is null, the error is
      /// empty and the progress stays at 0.
      /// </summary>
      public UploadEventArgs(UploadStates us)
      {
         this.uploadSource = null;
         this.uploadState = us;
         this.uploadError = "";
      }
    }

    /// <summary>
    /// Abstract contract for a per-file upload engine: Init supplies the file, URL and parameters,
    /// StartUpload begins the transfer, and the four events report the outcome.
    /// </summary>
    abstract class Uploader : ContentControl
    {
        /// <summary>
        /// Internal payload for the engine's events. updatedUrlParameters is filled only when an
        /// upload finishes, and carries the server's new CartUploadId and Tag.
        /// </summary>
        internal class UploaderEventArgs : EventArgs
        {
            public FileInfo uploaderFile;
            public UploadStates uploadState;
            public double uploadProgress;
            public string uploadError;
          public Dictionary<string, string> updatedUrlParameters;
            public UploaderEventArgs(FileInfo iu, UploadStates us, double progress, string error, Dictionary<string, string> updatedurlparameters)
            {
                this.uploaderFile = iu;
                this.uploadState = us;
                this.uploadProgress = progress;
                this.uploadError = error;
                this.updatedUrlParameters = updatedurlparameters;
            }
        }
        internal delegate void UploaderStartedEventHandler(object sender, UploaderEventArgs evargs);
        internal delegate void UploaderFinishedEventHandler(object sender, UploaderEventArgs evargs);
        internal delegate void UploaderErrorEventHandler(object sender, UploaderEventArgs evargs);
        internal delegate void UploaderProgressEventHandler(object sender, UploaderEventArgs evargs);
        /// <summary>
        /// Must run before StartUpload, since the implementation opens the file stream and creates
        /// the progress timer here.
        /// </summary>
        internal abstract void Init(FileInfo File, string Url, Dictionary<string, string> UploadParameters);
        internal abstract void StartUpload(string tag);
        internal abstract void CancelUpload();
        internal abstract void QueryUpload();
        internal abstract string GetErrorMessage();
      /// <summary>
      /// Replaces the whole parameter dictionary that later requests read CartUploadId from.
      /// </summary>
      internal abstract void UpdateUrlParameters(Dictionary<string, string> UrlParameters);
        internal abstract event UploaderStartedEventHandler UploaderStarted;
        internal abstract event UploaderFinishedEventHandler UploaderFinished;
        internal abstract event UploaderProgressEventHandler UploaderProgress;
        internal abstract event UploaderErrorEventHandler UploaderError;
    }

    /// <summary>
    /// JSON shape returned inside the progress handler's UploadProgress element and read through
    /// DataContractJsonSerializer.
    /// </summary>
    [DataContract]
    public class UploadServerProgressResponse
    {
        [DataMember]
        public string CurrentFile { get; set; }
        [DataMember]
        public int ReceivedBytes { get; set; }
        [DataMember]
        public int TotalBytes { get; set; }

        /// <summary>
        /// Treated as a fraction: UpdateProgressCallback reports it only when it lies strictly
        /// between 0 and 1.
        /// </summary>
        [DataMember]
        public double Progress { get; set; }
        [DataMember]
        public double ElapsedTime { get; set; }
        [DataMember]
        public double RemainingTime { get; set; }
        [DataMember]
        public double Speed { get; set; }
        [DataMember]
        public bool UploadActive { get; set; }
    }

    /// <summary>
    /// JSON shape inside an UploadError element. Its Error text is URL-decoded before it is
    /// reported.
    /// </summary>
    [DataContract]
    public class UploadServerErrorResponse
    {
        [DataMember]
        public string Error { get; set; }
    }

    /// <summary>
    /// Uploads one file per instance. Init, then StartUpload, then an asynchronous chain: request
    /// stream, write, response, final request, final response, OnUploaderFinished. Progress polling
    /// runs beside this chain until the upload completes or fails.
    /// </summary>
    class UploaderModule : Uploader, INotifyPropertyChanged
    {
        internal const long NSPerMS = TimeSpan.TicksPerMillisecond;
        /// <summary>
        /// Size of the read buffer, 4096 bytes. The file is still written in a single request, one
        /// buffer at a time.
        /// </summary>
        long _chunkSize = 1024 * 4;
        private string _uploadUrl;
        private FileInfo _file;
        private string _tag;
        /// <summary>
        /// Set when the upload finishes, so UpdateProgressCallback stops restarting the poll timer.
        /// </summary>
        private bool _isComplete = false;
        /// <summary>
        /// Multipart boundary string used in the Content-Type header and in the part's opening and
        /// closing delimiters.
        /// </summary>
        private string _boundary = "7d91883b1b0890";
        private long _fileLength;
        /// <summary>
        /// Offset into the file. WriteToStreamCallback seeks to it, and writes the part header only
        /// while it is 0.
        /// </summary>
        private long _bytesSent = 0;
        private Stream _stream;
        /// <summary>
        /// Shared with the caller; StartUpload writes "Tag" into it and InitialResponseCallback
        /// reads "CartUploadId" from it.
        /// </summary>
        private Dictionary<string, string> _urlParameters;
        private string _cartUploadId;
        /// <summary>
        /// Drives progress polling. CheckUploadProgress stops it and UpdateProgressCallback
        /// restarts it, so a new poll is not scheduled until the previous one has answered.
        /// </summary>
        internal DispatcherTimer _updateProgressDelayTimer;
        /// <summary>
        /// Empty means no failure. OnUploaderError sets it only once, and each async callback
        /// checks it so that it returns early after a failure.
        /// </summary>
        private string _currentError;
        private event UploaderStartedEventHandler UploaderStartedEvent;
        private event UploaderFinishedEventHandler UploaderFinishedEvent;
        private event UploaderErrorEventHandler UploaderErrorEvent;
        private event UploaderProgressEventHandler UploaderProgressEvent;

        public string UploadUrl
        {
            get
            {
                return _uploadUrl;
            }
            set
            {
                _uploadUrl = value;
            }
        }

        public FileInfo File
        {
            get
            {
                return _file;
            }
            set
            {
                _file = value;
            }
        }

      internal UploadStates UploadState { get; set; }

      internal UploaderModule()
        {
        }

        /// <summary>
        /// A "CartTargetUrl" parameter overrides Url. A missing "CartUploadId" leaves the id empty,
        /// which later drops it from the query strings.
        /// </summary>
        internal override void Init(FileInfo File, string Url, Dictionary<string, string> UrlParameters)
        {
            // input parameters
            if (UrlParameters.ContainsKey("Tag"))
            {
                _tag = UrlParameters["Tag"];
            }
            this._file = File;
            this._uploadUrl = Url;
            if (UrlParameters.ContainsKey("CartTargetUrl"))
            {
                this._uploadUrl = UrlParameters["CartTargetUrl"];
            }
            _cartUploadId = "";
            if (UrlParameters.ContainsKey("CartUploadId"))
            {
                _cartUploadId = UrlParameters["CartUploadId"];
            }
            this._urlParameters = UrlParameters;
            this._currentError = "";

            // init upload metrics
            this._stream = _file.OpenRead();
            // The length is captured once here and compared with _bytesSent to decide whether the
            // whole file has been sent.
            this._fileLength = _file.Length;

            // progress update timer
            this._updateProgressDelayTimer = new DispatcherTimer();
            this._updateProgressDelayTimer.Interval = TimeSpan.FromMilliseconds(250);
            // Removing the handler before adding it keeps it subscribed once, even if the Tick
            // list already holds it.
            _updateProgressDelayTimer.Tick -= new EventHandler(CheckUploadProgress);
            _updateProgressDelayTimer.Tick += new EventHandler(CheckUploadProgress);

            this.UploadState = UploadStates.Inactive;
        }

        /// <summary>
        /// Records the tag, marks the upload InProgress and starts the request chain. Init must
        /// have run first, because _stream and _file are used here.
        /// </summary>
        internal override void StartUpload(string tag)
        {
            // After a cancel or failure the stream is closed, so it is reopened to allow the
            // upload to start again.
            if (!this._stream.CanRead)
            {
                this._stream = this._file.OpenRead();
            }
            // The tag is written into the shared parameters and into _tag, and both are used by
            // the later request URLs.
            this._urlParameters["Tag"] = tag;
            this._tag = tag;
            UriBuilder builder = new System.UriBuilder(this._uploadUrl);
            if (this._cartUploadId != "")
            {
                builder.Query = string.Format("CartUploadId={0}&RefreshRequest=true&file={1}&Tag={2}", this._cartUploadId, this._file.Name, this._tag);
            }
            // Set Upload State to In Progress
            UploadState = UploadStates.InProgress;

            // Despite its name, this opens the upload request; nothing before it has made a
            // request.
            InitialResponseCallback();
            return;
        }

        /// <summary>
        /// Abort exceptions are swallowed so that the file stream is still closed. The timer and
        /// events are left as they are.
        /// </summary>
        internal override void CancelUpload()
        {
            try
            {
                webRequest.Abort();
            }
            catch (Exception)
            {
            }
            // A closed stream makes StartUpload reopen the file on its next call.
            _stream.Close();            
        }

        internal override void QueryUpload()
        {
        }

        internal override string GetErrorMessage()
        {
            return _currentError;
        }

      /// <summary>
      /// Later requests read CartUploadId from this dictionary, so it must contain that key when
      /// InitialResponseCallback runs.
      /// </summary>
      internal override void UpdateUrlParameters(Dictionary<string, string> UrlParameters)
      {
         this._urlParameters = UrlParameters;
      }

        /// <summary>
        /// Lock-free subscribe: read the current delegate, combine it with the new one and
        /// CompareExchange. If another thread changed the field in between, retry with the value
        /// that was found. The other three events use the same pattern.
        /// </summary>
        internal override event UploaderStartedEventHandler UploaderStarted
        {
            add
            {
                UploaderStartedEventHandler handler = this.UploaderStartedEvent;
                UploaderStartedEventHandler expected;
                do
                {
                    expected = handler;
                    UploaderStartedEventHandler updated = (UploaderStartedEventHandler)System.Delegate.Combine(expected, value);
                    handler = System.Threading.Interlocked.CompareExchange<UploaderStartedEventHandler>(ref this.UploaderStartedEvent, updated, expected);
                }
                while (handler != expected);
            }
            // Same compare-exchange retry loop, using Delegate.Remove to unsubscribe.
            remove
            {
                UploaderStartedEventHandler handler = this.UploaderStartedEvent;
                UploaderStartedEventHandler expected;
                do
                {
                    expected = handler;
                    UploaderStartedEventHandler updated = (UploaderStartedEventHandler)System.Delegate.Remove(expected, value);
                    handler = System.Threading.Interlocked.CompareExchange<UploaderStartedEventHandler>(ref this.UploaderStartedEvent, updated, expected);
                }
                while (handler != expected);
            }
        }

        /// <summary>
        /// The handler is copied into a local before it is queued, so a later unsubscribe does not
        /// affect this raise. BeginInvoke runs it on the dispatcher thread whatever thread the web
        /// callback runs on.
        /// </summary>
        internal virtual void OnUploaderStarted(double _progress)
        {
            UploaderStartedEventHandler handler = this.UploaderStartedEvent;
            UploaderEventArgs evargs = new UploaderEventArgs(this._file, UploadStates.InProgress, _progress, "", null);
            if (handler != null)
            {
                // BeginInvoke queues the handler on the dispatcher and does not wait for it.
                this.Dispatcher.BeginInvoke(() => handler(this, evargs));
            }
        }

        internal override event UploaderFinishedEventHandler UploaderFinished
        {
            add
            {
                UploaderFinishedEventHandler handler = this.UploaderFinishedEvent;
                UploaderFinishedEventHandler expected;
                do
                {
                    expected = handler;
                    UploaderFinishedEventHandler updated = (UploaderFinishedEventHandler)System.Delegate.Combine(expected, value);
                    handler = System.Threading.Interlocked.CompareExchange<UploaderFinishedEventHandler>(ref this.UploaderFinishedEvent, updated, expected);
                }
                while (handler != expected);
            }
            remove
            {
                UploaderFinishedEventHandler handler = this.UploaderFinishedEvent;
                UploaderFinishedEventHandler expected;
                do
                {
                    expected = handler;
                    UploaderFinishedEventHandler updated = (UploaderFinishedEventHandler)System.Delegate.Remove(expected, value);
                    handler = System.Threading.Interlocked.CompareExchange<UploaderFinishedEventHandler>(ref this.UploaderFinishedEvent, updated, expected);
                }
                while (handler != expected);
            }
        }

        /// <summary>
        /// Raises Succeeded with the server's updated CartUploadId and Tag, which the caller can
        /// pass back through UpdateUrlParameters, and then shuts down progress polling.
        /// </summary>
        internal virtual void OnUploaderFinished(string updatedUploadId, string tag)
        {
            // dequeue the webreqest because it won't abort even when the webresponse status is 200
            webRequest.Abort();
            UploaderFinishedEventHandler handler = this.UploaderFinishedEvent;
            Dictionary<string, string> updatedurlparams = new Dictionary<string, string>();

            // Example: a final reply "u42&photo" gives CartUploadId "u42" and Tag "photo".
            updatedurlparams["CartUploadId"] = updatedUploadId;
            updatedurlparams["Tag"] = tag;
            double _progress = _bytesSent == 0 ? 100 : (Math.Ceiling((double)(_fileLength / _bytesSent)) * 100);
            UploaderEventArgs evargs = new UploaderEventArgs(this._file, UploadStates.Succeeded, _progress, "", updatedurlparams);
            if (handler != null)
            {
                this.Dispatcher.BeginInvoke(() => handler(this, evargs));
            }
            // Set before the timer is stopped, so a poll reply that is still in flight does not
            // restart the timer.
            this._isComplete = true;
            this.Dispatcher.BeginInvoke(() => _updateProgressDelayTimer.Stop());
            // The stop and unsubscribe are queued because DispatcherTimer must be used from its
            // dispatcher thread.
            this.Dispatcher.BeginInvoke(() => _updateProgressDelayTimer.Tick -= new EventHandler(CheckUploadProgress));
        }

        internal override event UploaderErrorEventHandler UploaderError
        {
            add
            {
                UploaderErrorEventHandler handler = this.UploaderErrorEvent;
                UploaderErrorEventHandler expected;
                do
                {
                    expected = handler;
                    UploaderErrorEventHandler updated = (UploaderErrorEventHandler)System.Delegate.Combine(expected, value);
                    handler = System.Threading.Interlocked.CompareExchange<UploaderErrorEventHandler>(ref this.UploaderErrorEvent, updated, expected);
                }
                while (handler != expected);
            }
            remove
            {
                UploaderErrorEventHandler handler = this.UploaderErrorEvent;
                UploaderErrorEventHandler expected;
                do
                {
                    expected = handler;
                    UploaderErrorEventHandler updated = (UploaderErrorEventHandler)System.Delegate.Remove(expected, value);
                    handler = System.Threading.Interlocked.CompareExchange<UploaderErrorEventHandler>(ref this.UploaderErrorEvent, updated, expected);
                }
                while (handler != expected);
            }
        }

        /// <summary>
        /// Only the first error is recorded and raised. Later errors are dropped because
        /// _currentError is then no longer empty.
        /// </summary>
        internal virtual void OnUploaderError(FileInfo _fileInfo, string _error)
        {
            // Setting _currentError here also makes every pending async callback return without
            // doing work.
            if (_currentError == "")
            {
                this._currentError = _error;
                UploaderErrorEventHandler handler = this.UploaderErrorEvent;
                double _progress = _bytesSent == 0 ? 100 : (Math.Ceiling((double)(_fileLength / _bytesSent)) * 100);
                UploaderEventArgs evargs = new UploaderEventArgs(this._file, UploadStates.Failed, _progress, _error, null);
                if (handler != null)
                {
                    this.Dispatcher.BeginInvoke(() => handler(this, evargs));
                }
            }
        }

        internal override event UploaderProgressEventHandler UploaderProgress
        {
            add
            {
               UploaderProgressEventHandler handler = this.UploaderProgressEvent;
                UploaderProgressEventHandler expected;
                do
                {
                    expected = handler;
                    UploaderProgressEventHandler updated = (UploaderProgressEventHandler)System.Delegate.Combine(expected, value);
                    handler = System.Threading.Interlocked.CompareExchange<UploaderProgressEventHandler>(ref this.UploaderProgressEvent, updated, expected);
                }
                while (handler != expected);
            }
            remove
            {
               UploaderProgressEventHandler handler = this.UploaderProgressEvent;
               UploaderProgressEventHandler expected;
                do
                {
                    expected = handler;
                    UploaderProgressEventHandler updated = (UploaderProgressEventHandler)System.Delegate.Remove(expected, value);
                    handler = System.Threading.Interlocked.CompareExchange<UploaderProgressEventHandler>(ref this.UploaderProgressEvent, updated, expected);
                }
                while (handler != expected);
            }
        }

        /// <summary>
        /// Called from the poll callback with the server's fraction; the value is passed through
        /// unchanged to subscribers.
        /// </summary>
        internal virtual void OnUploaderProgress(double _progress)
        {
           UploaderProgressEventHandler handler = this.UploaderProgressEvent;
           UploaderEventArgs evargs = new UploaderEventArgs(this._file, UploadStates.InProgress, _progress, "", null);
            if (handler != null)
            {
                this.Dispatcher.BeginInvoke(() => handler(this, evargs));
            }
        }

        /// <summary>
        /// Builds the multipart POST and asks for its request stream. Returns at once if an error
        /// has already been recorded.
        /// </summary>
        private void InitialResponseCallback()
        {
            if (_currentError != "")
            {
                return;
            }
            long _lastChunkLength = this._fileLength - this._bytesSent;
            // Create a web request passing the upload id and tag as a query string
            UriBuilder builder = new System.UriBuilder(this._uploadUrl);
            // The indexer throws KeyNotFoundException if the parameters have no "CartUploadId"
            // entry.
            _cartUploadId = _urlParameters["CartUploadId"];
            // With an id, the URL becomes for example
            // ".../Upload.aspx?CartUploadId=u42&Tag=photo". Without one, no query is set.
            if (_cartUploadId != "")
            {
                builder.Query = string.Format("CartUploadId={0}&Tag={1}", _cartUploadId, _tag);
            }
            // Kept in a field so that CancelUpload, CancelAndFail and OnUploaderFinished can abort
            // it.
            webRequest = (HttpWebRequest)WebRequest.Create(builder.Uri);

            webRequest.Method = "POST";
            webRequest.ContentType = "multipart/form-data; boundary=" + _boundary;
            // Writing continues in WriteToStreamCallback once the request stream is available.
            webRequest.BeginGetRequestStream(new AsyncCallback(WriteToStreamCallback), webRequest);
            return;
        }

        HttpWebRequest webRequest;
        HttpWebResponse webResponse;
        HttpWebRequest finalRequest;
        HttpWebResponse finalResponse;

        /// <summary>
        /// Writes the multipart part header (only from offset 0), then the rest of the file in 4 KB
        /// buffers, then the closing boundary, and then requests the response.
        /// </summary>
        private void WriteToStreamCallback(IAsyncResult asyncResult)
        {
            // check if any error yet
            if (_currentError != "")
            {
                return;
            }
            webRequest = (HttpWebRequest)asyncResult.AsyncState;
            Stream postStream = webRequest.EndGetRequestStream(asyncResult);
            byte[] buffer = new Byte[_chunkSize];
            int bytesRead = 0;
            int tempTotal = 0;
            // Seeking to _bytesSent makes the body continue from the last sent byte rather than
            // from the start of the file.
            _stream.Position = _bytesSent;
            // The started event and part header are emitted only at offset 0, because the header
            // must open the body exactly once.
            if (_bytesSent == 0)
            {
                OnUploaderStarted(_bytesSent);
                string header = "--" + _boundary + "\r\n";
                header += "content-disposition: form-data; name=\"userfile\"; filename=\"" + _file.Name + "\"\r\n";
                header += "content-type: application/octet-stream\r\n\r\n";
                byte[] postHeaderBytes = Encoding.UTF8.GetBytes(header);
                postStream.Write(postHeaderBytes, 0, postHeaderBytes.Length);
                postStream.Flush();
            }
            // Loops until Read returns 0, so every remaining byte is written in this one request
            // and _bytesSent ends equal to the file length.
            while ((bytesRead = _stream.Read(buffer, 0, buffer.Length)) != 0)
            {
                postStream.Write(buffer, 0, bytesRead);
                postStream.Flush();
                _bytesSent += bytesRead;
                tempTotal += bytesRead;
            }
            // The closing delimiter is the boundary with "--" after it, which ends the multipart
            // body.
            string footer = "--" + _boundary + "--\r\n";
            byte[] postFooterBytes = Encoding.UTF8.GetBytes(footer);
            postStream.Write(postFooterBytes, 0, postFooterBytes.Length);
            postStream.Flush();

            // check if any error yet
            if (_currentError != "")
            {
                return;
            }

            // close the stream.
            postStream.Close();
            // State is set to Succeeded once the body has been written, before the server has
            // replied; a bad reply later changes it to Failed through CancelAndFail.
            this.UploadState = UploadStates.Succeeded;
            // sync up the progress
            this.Dispatcher.BeginInvoke(() =>
                CheckUploadProgress(this, new EventArgs()));
            // The queued CheckUploadProgress makes the first progress poll, and each later poll
            // restarts the timer from its own callback.
            webRequest.BeginGetResponse(new AsyncCallback(ReadHttpResponseCallback), webRequest);
        }

        /// <summary>
        /// Checks the upload reply. A non-200 status, an "Error|message" body or any exception
        /// fails the upload; otherwise, when all bytes are sent, it starts the final request.
        /// </summary>
        private void ReadHttpResponseCallback(IAsyncResult asyncResult)
        {
            // check if any error yet
            if (_currentError != "")
            {
                return;
            }

            try
            {
                webRequest = (HttpWebRequest)asyncResult.AsyncState;
                webResponse = (HttpWebResponse)webRequest.EndGetResponse(asyncResult);
                // EndGetResponse typically throws for error statuses, so most of those arrive in
                // the catch below rather than here.
                if (System.Convert.ToInt32(webResponse.StatusCode) != 200)
                {
                    // response satus isn't 200 so the upload must have been terminated somewhere
                    CancelAndFail("Status Code: " + webResponse.StatusCode);
                    return;
                }

                string responseText;
                using (StreamReader postText = new System.IO.StreamReader(webResponse.GetResponseStream()))
                {
                    responseText = postText.ReadToEnd();
                    string[] tokens = responseText.Split('&');
                    postText.Close();
                    // Only the first '&'-separated token is checked. Example: "Error|Disk full&x"
                    // gives the message "Disk full".
                    if (tokens[0].StartsWith("Error"))
                    {
                        // If the token has no '|', indexing [1] throws, and the catch reports that
                        // exception's message instead.
                        string errorMessage = tokens[0].Split('|')[1];
                        CancelAndFail(errorMessage);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // A failure while reading the response is reported as the upload's error.
                CancelAndFail(e.Message);
                return;
            }

            // With the write loop above the file has been fully sent, so this branch returns only
            // if the lengths disagree.
            if (this._bytesSent < this._fileLength)
            {
                return;
            }
            // the last chunk was sent correctly
            else
            {
                //close the readstream
                _stream.Close();
                _stream.Dispose();
                // The file stream is released before the final request because no more file data
                // is sent.
                BeginFinalRequest();
            }
        }

        /// <summary>
        /// Sends a body-less "RefreshRequest" POST. Its reply supplies the upload id and tag that
        /// are handed to OnUploaderFinished.
        /// </summary>
        private void BeginFinalRequest()
        {
            // set up the query string for the finalrequest
            System.UriBuilder builder = new System.UriBuilder(this._uploadUrl);

            // A missing id is replaced with the literal "uninitialized", so the query always
            // carries a CartUploadId value.
            if (this._cartUploadId == "" || this._cartUploadId == null)
            {
               this._cartUploadId = "uninitialized";
            }

            // Example: ".../Upload.aspx?CartUploadId=u42&RefreshRequest=true&Tag=photo".
            builder.Query = string.Format("CartUploadId={0}&RefreshRequest=true&Tag={1}", this._cartUploadId, this._tag);
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(builder.Uri);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";

            // get the request stream and send it off
            request.BeginGetRequestStream(new AsyncCallback(FinalStreamWriteCallback), request);
        }

        /// <summary>
        /// Writes an empty form body and closes the stream, which is required before
        /// BeginGetResponse can be called.
        /// </summary>
        private void FinalStreamWriteCallback(IAsyncResult asyncResult)
        {
            // check if any error yet
            if (_currentError != "")
            {
                return;
            }
            finalRequest = (HttpWebRequest)asyncResult.AsyncState;
            Stream postStream = finalRequest.EndGetRequestStream(asyncResult);
            string postString = "";
            byte[] postByteArray = Encoding.UTF8.GetBytes(postString);
            postStream.Write(postByteArray, 0, postByteArray.Length);
            postStream.Flush();
            postStream.Close();
            finalRequest.BeginGetResponse(new AsyncCallback(FinalResponseCallback), finalRequest);
        }

        /// <summary>
        /// Expects a body of the form "id&amp;tag". A body with fewer than two '&amp;'-separated
        /// tokens throws IndexOutOfRangeException, which is reported through CancelAndFail.
        /// </summary>
        private void FinalResponseCallback(IAsyncResult asyncResult)
        {
            // check if any error yet
            if (_currentError != "")
            {
                return;
            }
            try
            {
                finalRequest = (HttpWebRequest)asyncResult.AsyncState;
                finalResponse = (HttpWebResponse)finalRequest.EndGetResponse(asyncResult);

                if (System.Convert.ToInt32(finalResponse.StatusCode) != 200)
                {
                    CancelAndFail("Status Code: " + finalResponse.StatusCode);
                    return;
                }

                StreamReader streamRead = new StreamReader(finalResponse.GetResponseStream());

                // Example: "u42&photo" gives updatedUploadId "u42" and tag "photo". Any tokens
                // after the second are ignored.
                string[] tokens = streamRead.ReadToEnd().Split('&');
                string updatedUploadId = tokens[0];
                string tag = tokens[1];
                streamRead.Close();

                // OnUploaderFinished also aborts webRequest and stops the polling.
                OnUploaderFinished(updatedUploadId, tag);
            }
            catch (Exception e)
            {
                CancelAndFail(e.Message);
            }
        }

        /// <summary>
        /// Timer tick and initial poll. It stops the timer and then sends a GET to
        /// ComponentArtUploadProgress.axd in the same folder as the upload URL.
        /// </summary>
        private void CheckUploadProgress(object sender, EventArgs args)
        {
            this.Dispatcher.BeginInvoke(() => _updateProgressDelayTimer.Stop());
            // need to the get the server path
            string path = "";
            string[] parts = _uploadUrl.Split('/');

            for (int i = 0; i < parts.Length - 1; i++)
            {
                path += parts[i] + "/";
            }

            System.UriBuilder builder =
               new System.UriBuilder(path + "ComponentArtUploadProgress.axd");
            // With an id the poll asks about that upload, for example "?CartUploadId=u42".
            // Otherwise it sends no query.
            if (_cartUploadId != "")
            {
                builder.Query = string.Format("CartUploadId={0}", _cartUploadId);
            }

            HttpWebRequest request =
               (HttpWebRequest)WebRequest.Create(builder.Uri);
            request.Method = "GET";
            // UpdateProgressCallback decides whether polling continues.
            request.BeginGetResponse(
               new AsyncCallback(UpdateProgressCallback), request);

            return;
        }

        /// <summary>
        /// Parses the XML reply. Its root is either UploadError, whose JSON fails the upload, or
        /// UploadProgress, whose JSON may raise a progress event. Polling continues while the
        /// upload is not complete.
        /// </summary>
        private void UpdateProgressCallback(IAsyncResult asyncResult)
        {
            // create a new webresponse from the async object
            HttpWebRequest request = (HttpWebRequest)asyncResult.AsyncState;
            HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asyncResult);
            StreamReader m = new StreamReader(response.GetResponseStream());
            string rawResult = m.ReadToEnd();
            // XDocument.Elements only looks at the root element, so the reply's root must be named
            // UploadError or UploadProgress to be recognised.
            var responseXML = System.Xml.Linq.XDocument.Parse(rawResult);
            // check for problems from server
            var errorNodes = from c in responseXML.Elements("UploadError")
                             select c.Value.ToString();
            // An absent or empty UploadError element means the server reported no error.
            var errorString = errorNodes.FirstOrDefault();

            if (errorString == null || errorString == "")
            {
                // if error string is null, continue on with the progress
                var progressNodes =
                      from c in responseXML.Elements("UploadProgress")
                      select c.Value.ToString();

                var responseString = progressNodes.FirstOrDefault();

                if (!string.IsNullOrEmpty(responseString))
                {
                    // The greedy match takes the text from the first '{' to the last '}'. Example:
                    // "x{\"Progress\":0.5}y" gives "{\"Progress\":0.5}".
                    var desiredString = Regex.Match(responseString, @"(\{.*[^\}]\})");
                    if (desiredString.Success)
                    {
                        responseString = desiredString.ToString();
                        UploadServerProgressResponse serverProgressResponse = Deserialize<UploadServerProgressResponse>(responseString);
                        // Example: 0.42 is reported. Both 0 and 1.0 are skipped, so completion
                        // comes only from OnUploaderFinished.
                        if (serverProgressResponse.Progress != 0 && serverProgressResponse.Progress < 1)
                        {
                            OnUploaderProgress(serverProgressResponse.Progress);
                        }
                    }
                    else
                    {
                        // bad progress
                    }
                }

                // A poll that answers after completion or after a failure does not restart the
                // timer, because _isComplete or the removed handler stops the chain.
                if (!_isComplete)
                {
                    this.Dispatcher.BeginInvoke(() => _updateProgressDelayTimer.Start());
                }
            }
            else
            {
                // there was an error
                var ser = Deserialize<UploadServerErrorResponse>(errorString);
                // The server sends the error text URL-encoded. For example, "Disk%20full" becomes
                // "Disk full".
                CancelAndFail(HttpUtility.UrlDecode(ser.Error));
            }
        }

        /// <summary>
        /// Common failure path: marks the upload Failed, stops and detaches polling, aborts the
        /// upload request, releases the file and raises the error once.
        /// </summary>
        private void CancelAndFail(string message)
        {
            this.UploadState = UploadStates.Failed;
            this.Dispatcher.BeginInvoke(() => _updateProgressDelayTimer.Stop());
            this.Dispatcher.BeginInvoke(() => _updateProgressDelayTimer.Tick -= new EventHandler(CheckUploadProgress));
            // The null check covers failures that occur before InitialResponseCallback has created
            // the request.
            if( webRequest != null ){
               webRequest.Abort();
            }
            _stream.Close();
            _stream.Dispose();
            // If an error was already recorded, OnUploaderError raises nothing, so repeated
            // failures produce a single event.
            this.OnUploaderError(this._file, message);
        }

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            // empty statements do the trick, we do not need to realize the event
            add { }
            remove { }
        }

        // Generic method for deserializing a JSON string into an object
        private T Deserialize<T>(string jsonString)
        {
            // An empty string is rejected before deserialization with ProtocolViolationException.
            if (jsonString == "")
            {
                throw new ProtocolViolationException(
                   "ServerProgressResponse not in proper format.");
            }

            // The JSON text is encoded as UTF-16 (Encoding.Unicode) before it is passed to the
            // serializer.
            using (MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(jsonString)))
            {
                try
                {
                    // create a json object to deserialize the json string
                    DataContractJsonSerializer jsonSerializer =
                       new DataContractJsonSerializer(typeof(T));
                    // use the json object to deserialize the string
                    T response = (T)jsonSerializer.ReadObject(stream);
                    return response;
                }
                catch (Exception e)
                {
                    throw e;
                }
            }
        }
    }

}
