using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

using Welberel.Util;

namespace Welberel
{
	using Ionic.Zip;
	
	/// <summary>
	/// This class is responsible for all uploading of content to the Droplr site.
	/// It uses an asynchronous web client, and will run one upload at a time. If further
	/// upload requests are submitted while an upload is in progress they will be rejected.
	/// Register a listener in order to be informed of the status of queued uploads.
	/// </summary>
	public class UploadQueue : System.IDisposable
	{
        
        private readonly IList<IUploadQueueEventListener> listeners;
        private string apiKey;
        private bool locked;
        // Indicates that the upload was cancelled.
        private bool cancelled;
        private readonly object mutex;
        private WebClient currentWebClient;
        
        private static readonly string USER_AGENT = "welberel " + App.VERSION;
        
        private static readonly Uri FILE_UPLOAD_URL = new Uri("https://api2.droplr.com/put-post.php");
        private static readonly Uri TEXT_UPLOAD_URL = new Uri("https://api2.droplr.com/post.php");
        private static readonly Uri LINK_UPLOAD_URL = new Uri("https://api2.droplr.com/post.php");
        
        private static readonly Exception UPLOAD_FAILED = new Exception(I18n.Global.Strings.UploadFailed);
        private static readonly Exception UPLOAD_CANCELLED = new Exception(I18n.Global.Strings.UploadCancelled);
        private static readonly Exception FILE_TOO_LARGE = new Exception(String.Format(I18n.Global.Strings.FileTooLarge, 32));
        
        private static readonly int MAX_FILE_SIZE = 32 * 1024 * 1024; // 32mb.

		/// <summary>
		/// Creates a new UploadQueue instance.
		/// </summary>
		/// <param name="apiKey">Droplr API key.</param>
		public UploadQueue(string apiKey) {
			this.apiKey = apiKey;
            this.listeners = new List<IUploadQueueEventListener>();
            this.locked = false;
            this.cancelled = false;
            mutex = new object();
		}
		
		public void Dispose()
        {
            listeners.Clear();
            CancelCurrentUpload();
        }

        /// <summary>
        /// Returns or sets the Droplr API key used for uploads.
        /// </summary>
        public string ApiKey
        {
            get
            {
                return apiKey;
            }

            set
            {
                apiKey = value;
            }
        }

        /// <summary>
        /// Indicates if the queue is locked due to any uploads, which are likely in progress.
        /// </summary>
        public bool IsLocked
        {
            get
            {
                lock (mutex)
                {
                    return locked;
                }
            }
        }

        /// <summary>
        /// Submits the specified upload request for processing.
        /// 
        /// Normally this will begin processing immediately and regular feedback of the
        /// upload status will be delivered to registered listeners until the process is complete.
        /// 
        /// Returns false, without processing, if another upload is already in progress.
        /// </summary>
        /// <param name="context">An upload context.</param>
        /// <see cref="IsLocked"/>
        public bool SubmitUpload(UploadContext context)
        {
            lock (mutex)
            {
                // Reject the upload if the queue is locked.
                // Only get one at a time.
                if (locked)
                {
                    return false;
                }

                // Lock the queue
                locked = true;

                // Create a client to post the object and hook events up to it.
                currentWebClient = CreateAndSetupWebClient();

                TriggerUploadStarted(context);
                ExecuteUpload(context);

                // Return done
                return true;
            }
        }

        /// <summary>
        /// If there is an upload in progress, attempts to cancel it.
        /// 
        /// There are possibly race conditions if this method returns true
        /// because the progress could still be reported afterwards or it could
        /// complete immediately.
        /// </summary>
        public bool CancelCurrentUpload()
        {
            lock (mutex)
            {
                // Bail if not locked.
                if (!locked)
                {
                    return false;
                }

                if (currentWebClient != null)
                {
                    currentWebClient.CancelAsync();
                }
                cancelled = true;
                return true;
            }
        }

        /// <summary>
        /// Adds an upload listener.
        /// Listeners are subject to reporting race conditions, but the implementation
        /// makes a best effort at delivering consistent state to all listeners.
        /// </summary>
        public void AddListener(IUploadQueueEventListener listener)
        {
            lock (mutex)
            {
                listeners.Add(listener);
            }
        }

        /// <summary>
        /// Removes an upload listener.
        /// </summary>
        public void RemoveListener(IUploadQueueEventListener listener)
        {
            lock (mutex)
            {
                listeners.Remove(listener);
            }
        }

        /// <summary>
        /// Executes an upload based on the specified context.
        /// Dispatches to the appropriate method based on the upload type specified
        /// in the context parameter.
        /// </summary>
        /// <param name="context">Upload context.</param>
        private void ExecuteUpload(UploadContext context)
        {
            switch (context.Type)
            {
                case UploadContextType.File:
                    SingleFileUploadContext fileContext = context as SingleFileUploadContext;
                    
                    // Check the file size.
                    FileInfo info = new FileInfo(fileContext.Filename);
                    
                    // A missing file goes on to the upload, whose read reports the failure.
                    if (info.Exists && info.Length > MAX_FILE_SIZE)
                    {
                    	TriggerUploadFailed(fileContext, FILE_TOO_LARGE);
                    }
                    else
                    {
                        // Upload.
	                    UploadFile(fileContext);
                    }
                    
                    break;

                case UploadContextType.TemporaryFile:
                    UploadTemporaryFile(context as TemporaryFileUploadContext);
                    break;

                case UploadContextType.Archive:
                	UploadArchive(context as ArchiveUploadContext);
                	break;
                	
                case UploadContextType.Text:
                    UploadText(context as TextUploadContext);
                    break;

                case UploadContextType.Link:
                    UploadLink(context as LinkUploadContext);
                    break;
                    
                default:
                    throw new ArgumentException("Unknown UploadContext type: " + context.Type);
            }
        }

        /// <summary>
        /// Attempts to upload a file from the context.
        /// </summary>
        /// <param name="context">The upload context which must be for a single file.</param>
        private void UploadFile(SingleFileUploadContext context)
        {
            try
            {
                CommonUploadFile(context.Filename, context.Filename, context);
            }
            catch (Exception e)
            {
                TriggerUploadFailed(context, e);
            }
        }

        /// <summary>
        /// Attempts to upload a temporary file from the context.
        /// The file is deleted after the upload is over.
        /// </summary>
        /// <param name="context">The upload context.</param>
        private void UploadTemporaryFile(TemporaryFileUploadContext context)
        {
            try
            {
                CommonUploadFile(context.Filename, context.IntendedFilename, context);
            }
            catch (Exception e)
            {
                TriggerUploadFailed(context, e);
            }
        }

        private void UploadArchive(ArchiveUploadContext context) {
        	ZipAndUpload(context);
        }
        
        /// <summary>
        /// Uploads a file, given its file name for use by the Content-Disposition header,
        /// a context carried to the event listeners on completion of the upload.
        /// </summary>
        private void CommonUploadFile(string filename, string intendedFilename, UploadContext context)
        {
            // Use the account name to login. Just as they do.
            string login = "welberel";

            currentWebClient.Headers["Authorization"] = "Basic " + RequestUtil.Base64Encode(login + ":" + apiKey);
            currentWebClient.Headers["User-Agent"] = USER_AGENT;
            currentWebClient.Headers["Content-Type"] = "multipart/form-data; charset=utf-8; boundary=0x45boundary";

            try
            {
                ThreadPool.QueueUserWorkItem(state => {
		            try
		            {
		                // Do conversion on the local thread, not UI thread
		                currentWebClient.UploadDataAsync(FILE_UPLOAD_URL, "POST", RequestUtil.PostBody(filename, intendedFilename), context);
		            }
		            catch (Exception e)
		            {
		            	DeleteIfTemporaryFile(context);
                		TriggerUploadFailed(context, e);
		            }
		         });
            }
            catch (Exception e)
            {
            	DeleteIfTemporaryFile(context);
            	TriggerUploadFailed(context, e);
            }
        }

        private void UploadText(TextUploadContext context) {
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            
            parameters.Add("method", "post");
            parameters.Add("object", "items");

            switch (context.Format) {
                case TextUploadContext.TextFormat.Code:
                    parameters.Add("format", "Code");
                    break;

                case TextUploadContext.TextFormat.Markdown:
                    parameters.Add("format", "Markdown");
                    break;

                default:
                    parameters.Add("format", "Plain Text");
                    break;
            }

            parameters.Add("fields[text]", context.Text);
            parameters.Add("fields[type]", "Text");

            // Use the account name to login. Just as they do.
            string login = "welberel";

            currentWebClient.Headers["Authorization"] = "Basic " + RequestUtil.Base64Encode(login + ":" + apiKey);
            currentWebClient.Headers["User-Agent"] = USER_AGENT;
            currentWebClient.Headers["Content-Type"] = "application/x-www-form-urlencoded";

            try
            {
                ThreadPool.QueueUserWorkItem(state => {
		            try
		            {
		                // Do conversion on the local thread, not UI thread
		                currentWebClient.UploadStringAsync(TEXT_UPLOAD_URL, "POST", RequestUtil.ParametersToString(parameters), context);
		            }
		            catch (Exception e)
		            {
                		TriggerUploadFailed(context, e);
		            }
		         });
            }
            catch (Exception e)
            {
            	TriggerUploadFailed(context, e);
            }
        }

        private void UploadLink(LinkUploadContext context) {
            IDictionary<string, string> parameters = new Dictionary<string, string>();

            parameters.Add("method", "post");
            parameters.Add("object", "items");

            parameters.Add("fields[link]", context.Link);
            parameters.Add("fields[type]", "Link");

            // Use the account name to login. Just as they do.
            string login = "welberel";

            currentWebClient.Headers["Authorization"] = "Basic " + RequestUtil.Base64Encode(login + ":" + apiKey);
            currentWebClient.Headers["User-Agent"] = USER_AGENT;
            currentWebClient.Headers["Content-Type"] = "application/x-www-form-urlencoded";

            try
            {
            	ThreadPool.QueueUserWorkItem(state => {
		            try
		            {
		                // Do conversion on the local thread, not UI thread
		                currentWebClient.UploadStringAsync(LINK_UPLOAD_URL, "POST", RequestUtil.ParametersToString(parameters), context);
		            }
		            catch (Exception e)
		            {
                		TriggerUploadFailed(context, e);
		            }
		         });
            }
            catch (Exception e)
            {
            	TriggerUploadFailed(context, e);
            }
        }

        /// <summary>
        /// Called when the upload has begun.
        /// </summary>
        /// <param name="context">The upload context.</param>
        private void TriggerUploadStarted(UploadContext context)
        {
            lock (mutex)
            {
                foreach (IUploadQueueEventListener listener in listeners)
                {
                    listener.UploadStarted(this, context);
                }
            }
        }

        /// <summary>
        /// Called when the upload has finished.
        /// </summary>
        /// <param name="context">The upload context</param>
        private void TriggerUploadCompleted(UploadContext context, string url)
        {
            lock (mutex)
            {
                currentWebClient.Dispose();
                currentWebClient = null;
                locked = false;
                cancelled = false;

                foreach (IUploadQueueEventListener listener in listeners)
                {
                    listener.UploadCompleted(this, context, url);
                }
            }
        }

        /// <summary>
        /// Called when the upload progress indicator changes.
        /// </summary>
        /// <param name="context">The upload context.</param>
        /// <param name="progress">The closure progress from 0 to 100.</param>
        private void TriggerProgressUpdate(UploadContext context, int progress)
        {
            lock (mutex)
            {
                foreach (IUploadQueueEventListener listener in listeners)
                {
                    listener.ProgressUpdate(this, context, progress);
                }
            }
        }

        /// <summary>
        /// Called when an unrecoverable error has occurred that caused the upload to terminate.
        /// </summary>
        /// <param name="context">The upload context.</param>
        /// <param name="e">The exception.</param>
        private void TriggerUploadFailed(UploadContext context, Exception e)
        {
            lock (mutex)
            {
                if (currentWebClient != null)
                {
                    currentWebClient.Dispose();
                    currentWebClient = null;
                }

                locked = false;

                Exception realException = cancelled ? UPLOAD_CANCELLED : e;
                cancelled = false;

                foreach (IUploadQueueEventListener listener in listeners)
                {
                    listener.UploadFailed(this, context, realException);
                }
            }
        }
        
        
        /// <summary>
        /// Create a web client & setup event listeners (and proxy if used).
        /// Assumes that the mutex is held.
        /// </summary>
        private WebClient CreateAndSetupWebClient() {
            WebClient newClient = new WebClient();

            // Add callback for completion.
            newClient.UploadDataCompleted += new UploadDataCompletedEventHandler(UploadDataCompleted);
            newClient.UploadStringCompleted += new UploadStringCompletedEventHandler(UploadStringCompleted);

            // Add callback for upload level
            newClient.UploadProgressChanged += new UploadProgressChangedEventHandler(UploadProgressChanged);

            if (!String.IsNullOrWhiteSpace(Properties.Settings.Default.ProxyHost)) {
                newClient.Proxy = new WebProxy(Properties.Settings.Default.ProxyHost, (int)Properties.Settings.Default.ProxyPort);

                if (!String.IsNullOrEmpty(Properties.Settings.Default.ProxyUsername)) {
                    newClient.Proxy.Credentials = new NetworkCredential(Properties.Settings.Default.ProxyUsername, Properties.Settings.Default.ProxyPassword);
                }
            }
            return newClient;
        }

        /// <summary>
        /// Called when we have uploaded the file.
        /// </summary>
        private void UploadDataCompleted(object sender, UploadDataCompletedEventArgs e)
        {
            UploadContext context = e.UserState as UploadContext;
            try {
                if (e.Error != null) {
                    TriggerUploadFailed(context, e.Error);
                } else {
                    string url = ResponseUtil.GetUrl(e.Result);
                    if (url == null) {
                        TriggerUploadFailed(context, UPLOAD_FAILED);
                    } else {
                        TriggerUploadCompleted(context, url);
                    }
                }
            } finally {
                (sender as WebClient).Dispose();
                DeleteIfTemporaryFile(context);
            }
        }

        /// <summary>
        /// Called when we have uploaded the string.
        /// </summary>
        private void UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            UploadContext context = e.UserState as UploadContext;
            if (e.Error != null) {
                TriggerUploadFailed(context, e.Error);
            } else {
                string url = ResponseUtil.GetUrl(e.Result);
                if (url == null) {
                    TriggerUploadFailed(context, UPLOAD_FAILED);
                } else {
                    TriggerUploadCompleted(context, url);
                }
            }
            (sender as WebClient).Dispose();
        }

        /// <summary>
        /// Called when progress has changed.
        /// </summary>
        private void UploadProgressChanged(object sender, UploadProgressChangedEventArgs e)
        {
            float percentage = ((float)e.BytesSent / (float)e.TotalBytesToSend) * 100.0f;
            TriggerProgressUpdate(e.UserState as UploadContext, (int)percentage);
        }

        private void ProcessNextRequest()
        {
        }
        
        
        private void ZipAndUpload(ArchiveUploadContext context) {
            ZipFile zip = new ZipFile();
            
            DateTime now = DateTime.Now;
            string date = now.ToShortDateString() + "_" + now.ToShortTimeString();
            date = date.Replace(':', '-').Replace('/', '-');
            
            string archiveBaseName = "archive_" + date;
            
            foreach (string file in context.Files) {
            	if (Directory.Exists(file)) {
            		int lastSlash = file.LastIndexOf(Path.DirectorySeparatorChar);
            		string name = file.Substring(lastSlash + 1);

            		if (context.Files.Length == 1)
            			archiveBaseName = name;

            		zip.AddDirectory(file, name);
            	} else if (File.Exists(file)) {
            		zip.AddFile(file, "");
            	}
            }
            
            // Assign name
    		context.ArchiveFile = System.IO.Path.GetTempFileName();
            context.ArchiveName = archiveBaseName + ".zip";
            
    		try {
    			ThreadPool.QueueUserWorkItem(state => {
		            try
		            {
		                zip.Save(context.ArchiveFile);
		                
		                // We are zipped.
		                ArchiveZipped(context, zip);
		            }
		            catch (Exception e)
		            {
		            	System.Console.WriteLine("Failed to zip archive: "+e.Message);
		            	DeleteIfTemporaryFile(context);
		                TriggerUploadFailed(context, e);
		            }
		            finally
		            {
		                zip.Dispose();
		            }
		         });
            }
            catch (Exception e)
            {
            	TriggerUploadFailed(context, e);
            }
		}
        
        private void ArchiveZipped(ArchiveUploadContext context, ZipFile zip) {
        	// Check file size
            FileInfo info = new FileInfo(context.ArchiveFile);
            
            if (info.Length > MAX_FILE_SIZE) {
            	try {
            		File.Delete(context.ArchiveFile);
            	} catch (Exception ex) {
            		System.Console.WriteLine("Failed to delete archive: "+ex.Message);
            	}
            	TriggerUploadFailed(context, FILE_TOO_LARGE);
            	return;
            }
            
            // Upload.
            try
            {
                CommonUploadFile(context.ArchiveFile, context.ArchiveName, context);
            }
            catch (Exception ex)
            {
                TriggerUploadFailed(context, ex);
            }
		}
        
        private void DeleteIfTemporaryFile(UploadContext context) {
            switch (context.Type) {
                case UploadContextType.Archive:
                    ArchiveUploadContext archiveContext = context as ArchiveUploadContext;
                    
                	if (archiveContext.ArchiveFile == null)
                		return;
                	try {
	            		File.Delete(archiveContext.ArchiveFile);
	            	} catch (Exception ex) {
	            		System.Console.WriteLine("Failed to delete archive: "+ex.Message);
	            	}
                	break;
                
                case UploadContextType.TemporaryFile:
                	TemporaryFileUploadContext tempfilecontext = context as TemporaryFileUploadContext;
                    
                	if (tempfilecontext.Filename == null)
                		return;
                	try {
	            		File.Delete(tempfilecontext.Filename);
	            	} catch (Exception ex) {
	            		System.Console.WriteLine("Failed to delete temporary file: "+ex.Message);
	            	}
                    break;
                
                default:
                    return;
            }
        }
    }
}
