namespace Welberel
{
	/// <summary>
	/// Upload context for an item to upload specified by AbsoluteFilename.
	/// </summary>
	public class SingleFileUploadContext : UploadContext
	{
		private readonly string filename;

		/// <summary>
		/// Creates a new single file upload context with default id.
		/// </summary>
		/// <param name="filename">The item to upload.</param>
		public SingleFileUploadContext(string filename) : this("singleFile", filename)
        {
        }

        /// <summary>
        /// Creates a new single file upload context.
        /// </summary>
        /// <param name="id">The unique id of the item to upload.</param>
        /// <param name="filename">The item to upload.</param>
        public SingleFileUploadContext(string id, string filename) : base(id, UploadContextType.File)
		{
			this.filename = filename;
		}

		/// <summary>
		/// Returns the filename of the item to upload.
		/// </summary>
		public string Filename
		{
			get 
			{
				return filename;
			}
		}
	}
}
