using System;
using System.IO.Compression;
using System.Windows.Threading;
using Welberel.Util;

namespace Welberel
{
    /// <summary>
    /// This class houses Link Upload contexts, which are used to indicate that we are trying to link upload
    /// </summary>
    public class LinkUploadContext : UploadContext
    {
        /// <summary>
        /// Stored as given, and null or empty are accepted. Every context built with the
        /// one-argument constructor gets the same id, "link".
        /// </summary>
        private readonly String link;

        /// <summary>
        /// Constructor for Link upload context
        /// </summary>
        /// <param name="link">Link to upload</param>
        public LinkUploadContext(String link) : this("link", link) { }

        /// <summary>
        /// Constructor for link upload context
        /// </summary>
        /// <param name="id">file id</param>
        /// <param name="link">The link to upload</param>
        public LinkUploadContext(String id, String link) : base(id, UploadContextType.Link)
        {
            this.link = link;
        }

        /// <summary>
        /// Provides the link for the file
        /// </summary>
        public string Link
        {
            get { return link; }
        }
    }
}
