/*
 * Starts the desktop application as a single running copy and turns command-line arguments into
 * upload requests. Main asks SingleInstance whether this process is first. If it is, Launch
 * applies the debug and locale switches, parses the arguments into an UploadContext, and
 * subscribes to arguments forwarded from later copies. It then shows the main window, submits any
 * initial upload to the shared UPLOAD_QUEUE and runs the message loop. A later copy only forwards
 * its arguments, which HandleArgumentsReceived parses with the same
 * ParseArgumentsToFindUploadRequest and submits to that same queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Net;
using System.Globalization;
using System.Linq;
using System.IO;

using Welberel.Util;

namespace Welberel {
	/// <summary>
	/// Application main entry point.
	/// </summary>
	class App : Application {

		/// <summary>
		/// Welberel Version
		/// </summary>
		public static readonly Util.Version VERSION = new Util.Version(1, 3, 2);

		/// <summary>
		/// Welberel URL
		/// </summary>
		public static readonly string URL = "http://app-homepage.example/";

		/// <summary>
		/// This upload queue is registered as the default upload listener by the application.
		/// It is made available to all other classes for programmatic submission of upload requests.
		/// </summary>
		public static readonly UploadQueue UPLOAD_QUEUE = new UploadQueue(Welberel.Properties.Settings.Default.DroplrApiKey);

		public static HotKey HIDESHOW_HOTKEY;
        public static HotKey SCREENSHOT_HOTKEY;
        public static HotKey COMPOSER_HOTKEY;
        public static HotKey CLIPBOARDUPLOAD_HOTKEY;
        
        /// <summary>
        /// If true, enables verbose debug logging.
        /// False by default, reset to false at every start of the app.
        /// Not a setting, mainly offered for developers.
        /// </summary>
        public static bool DEBUG = false;
        
        /// <summary>
		/// Application Entry Point.
		/// </summary>
		[STAThreadAttribute]
		public static void Main(string[] args) {
			// The using block disposes the instance only after Launch returns, which happens once
			// Run has ended.
			using (SingleInstance instance = new SingleInstance()) {
                if (instance.IsFirstInstance) {
                    Launch(instance, args);
                } else {
                    // A second copy opens no window; its whole argument list is handed to the
                    // first copy.
                    instance.PassArgumentsToFirstInstance(args);
                }
            }
		}
		
		private static void Launch(Util.SingleInstance instance, string[] args) {
			// There's an issue with servers which are HTTP/1.0 and not 1.1
            ServicePointManager.Expect100Continue = false;
     		
     		// Handle debug mode and fixed locale.
     		string locale = null;
			// Each argument is checked on its own. "-debug" ignores case but "-locale=" does not,
			// and a later -locale= overrides an earlier one; for example, "-locale=de-DE" yields
			// "de-DE".
			foreach (string arg in args) {
				if ("-debug".Equals(arg, StringComparison.OrdinalIgnoreCase)) {
					DEBUG = true;
				} else if (arg.StartsWith("-locale=")) {
					locale = arg.Substring("-locale=".Length);
				}
			}
			
			// A locale given on the command line takes precedence over the ForceLocale setting,
			// and an empty setting forces nothing.
			if (locale == null && !String.IsNullOrEmpty(Welberel.Properties.Settings.Default.ForceLocale)) {
				locale = Welberel.Properties.Settings.Default.ForceLocale;
			}
			
			if (locale != null) {
				Console.WriteLine("Setting locale to: "+locale);
				// An unknown culture name throws CultureNotFoundException, which is logged, and
				// the thread keeps its default culture.
				try {
					Thread.CurrentThread.CurrentCulture = new CultureInfo(locale);
					Thread.CurrentThread.CurrentUICulture = new CultureInfo(locale);
				} catch (CultureNotFoundException ex) {
					Console.WriteLine("Ignored unknown locale '"+locale+"': "+ex.Message);
				}
			} else {
				Console.WriteLine("Assuming default locale: "+Thread.CurrentThread.CurrentUICulture);
			}
			
			// Parse args.
			UploadContext initialUploadRequest = ParseArgumentsToFindUploadRequest(args);
			
            // We need 1 listener after app start.
            instance.ArgumentsReceived += HandleArgumentsReceived;
            // The handler is attached before listening begins, so arguments forwarded from then on
            // already have a subscriber.
            instance.ListenForArgumentsFromOtherInstances();

            // Start application.
            App application = new App();

            // Start.
            application.MainWindow = Ui.MainWindow.Instance;
            application.MainWindow.Show();
            
            if (initialUploadRequest != null) {
            	// The return value of SubmitUpload is not checked here, unlike in
            	// HandleArgumentsReceived.
            	App.UPLOAD_QUEUE.SubmitUpload(initialUploadRequest);
                Console.WriteLine("Received upload request: "+initialUploadRequest);
            }
            
            // Run blocks until the application shuts down, after which control returns to Main.
            application.Run();
		}
		
		/// <summary>
		/// Returns the first recognised request. Any URL, and any "-upload=" argument except one of
		/// unknown kind, returns at once, so later arguments are ignored. Plain existing paths are
		/// collected and resolved after the loop: {"a.txt"} gives a SingleFileUploadContext, while
		/// {"a.txt","b.txt"} or a single directory gives an ArchiveUploadContext.
		/// </summary>
		private static UploadContext ParseArgumentsToFindUploadRequest(string[] args) {
			IList<string> files = new List<string>();
			foreach (string arg in args) {
	    		// A "-upload=" argument of an unknown kind other than "note-" matches no branch,
	    		// so it is skipped and the loop continues.
	    		if (arg.StartsWith("-upload=")) {
	    			// The text after the prefix is Base64-decoded by RequestUtil. A decode failure
	    			// is logged and null is returned, so all remaining arguments are abandoned.
	    			if (arg.StartsWith("-upload=link;")) {
	    				try {
	    					return new LinkUploadContext(
	    						RequestUtil.Base64Decode(arg.Substring("-upload=link;".Length))
	    						);
	    				} catch (Exception ex) {
	    					Console.WriteLine("Failed to parse upload link argument '"+arg+"': "+ex.Message);
	    					return null;
	    				}
	    			} else if (arg.StartsWith("-upload=file;")) {
	    				try {
	    					return new SingleFileUploadContext(
	    						RequestUtil.Base64Decode(arg.Substring("-upload=file;".Length))
	    						);
	    				} catch (Exception ex) {
	    					Console.WriteLine("Failed to parse upload single file argument '"+arg+"': "+ex.Message);
	    					return null;
	    				}
	    			} else if (arg.StartsWith("-upload=files;")) {
	    				String[] filenames;
	    				try {
	    					// The decoded payload is treated as a comma-separated list of paths.
	    					filenames = RequestUtil.Base64Decode(arg.Substring("-upload=files;".Length)).Split(',');
	    				} catch (Exception ex) {
	    					Console.WriteLine("Failed to parse upload files argument '"+arg+"': "+ex.Message);
	    					return null;
	    				}
	    				// validate files
	    				foreach (string filename in filenames) {
	    					// Paths that are neither an existing file nor an existing directory
	    					// are dropped without a message.
	    					if (IsFileOrDir(filename))
                            	files.Add(filename);
	    				}
	    				// The list also holds any plain paths seen earlier in args, so those join
	    				// the archive, and it is empty if none of the paths exist.
	    				return new ArchiveUploadContext(files.ToArray());
	    			} else if (arg.StartsWith("-upload=note-")) {
	    				// The three note prefixes map to PlainText, Code and Markdown; any other
	    				// "-upload=note-" argument is logged and ends parsing with null.
	    				String textToUpload;
	    				TextUploadContext.TextFormat format;
	    				if (arg.StartsWith("-upload=note-text;")) {
	    					try {
                                textToUpload = RequestUtil.Base64Decode(arg.Substring("-upload=note-text;".Length));
                                format = TextUploadContext.TextFormat.PlainText;
                                return new TextUploadContext(textToUpload, format);
	    					} catch (Exception ex) {
	    						Console.WriteLine("Failed to parse upload note argument '"+arg+"': "+ex.Message);
	    						return null;
	    					}
	    				} else if (arg.StartsWith("-upload=note-code;")) {
	    					try {
    							textToUpload = RequestUtil.Base64Decode(arg.Substring("-upload=note-code;".Length));
                                format = TextUploadContext.TextFormat.Code;
                                return new TextUploadContext(textToUpload, format);
	    					} catch (Exception ex) {
	    						Console.WriteLine("Failed to parse upload note argument '"+arg+"': "+ex.Message);
	    						return null;
	    					}
                        } else if (arg.StartsWith("-upload=note-md;")) {
	    					try {
                                textToUpload = RequestUtil.Base64Decode(arg.Substring("-upload=note-md;".Length));
                                format = TextUploadContext.TextFormat.Markdown;
                                return new TextUploadContext(textToUpload, format);
	    					}catch (Exception ex) {
	    						Console.WriteLine("Failed to parse upload note argument '"+arg+"': "+ex.Message);
	    						return null;
	    					}
                        } else {
                        	Console.WriteLine("Ignored invalid argument: "+arg);
                        	return null;
                        }
	    			}
	    		} else if (arg.StartsWith("http://") || arg.StartsWith("https://")) {
	    			// A URL argument is used as is, without Base64 decoding.
	    			return new LinkUploadContext(arg);
	    		} else {
	    			// Should be some kind of file
	    			if (!arg.StartsWith("-") && IsFileOrDir(arg)) {
	    				files.Add(arg);
	    			}
	    		}
	    	}
	    	// A single directory is zipped like a multi-file selection, while a single file is
	    	// uploaded directly.
	    	if (files.Count == 1) {
	    		if (IsDir(files[0])) {
	    			// We will zip it up
	    			return new ArchiveUploadContext(files.ToArray());
	    		} else {
	    			return new SingleFileUploadContext(files[0]);
	    		}
	    	} else if (files.Count > 1) {
	    		return new ArchiveUploadContext(files.ToArray());
	    	}
	    	// Null means the arguments held nothing usable, and callers then submit nothing.
	    	return null;
		}
		
		private static bool IsDir(string arg) {
			return Directory.Exists(arg);
		}
		
		private static bool IsFileOrDir(string arg) {
			return File.Exists(arg) || Directory.Exists(arg);
		}
		
		/// <summary>
	    /// Handles input received from other welberel instances (just like console arguments).
	    /// </summary>
        private static void HandleArgumentsReceived(object sender, SingleInstance.ArgumentsReceivedEventArgs e) {
            Console.WriteLine("Received args from other instance...");
            foreach (string arg in e.Args) {
                Console.WriteLine(arg);
            }
            
	    	// Forwarded -debug and -locale= switches have no effect here, because only Launch
	    	// reads them.
	    	UploadContext uploadRequest = ParseArgumentsToFindUploadRequest(e.Args);
	    	if (uploadRequest == null) {
	    		Console.WriteLine("Couldn't find any usable arguments to generate upload.");
	    		return;
	    	}
	    	Console.WriteLine("Other instance requested upload: "+uploadRequest);

			// Queue the upload request now.
	    	if (!UPLOAD_QUEUE.SubmitUpload(uploadRequest)) {
                 Console.WriteLine("Failed to upload file, another upload is already in progress.");
		    }
	    }
	}
}
