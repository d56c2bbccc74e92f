namespace Welberel
{
	/// <summary>
	/// Upload context for files and folders that are zipped into one archive before the upload.
	/// UploadQueue sets the archive's temporary file and its upload name.
	/// </summary>
	public class ArchiveUploadContext : UploadContext
	{
		private readonly string[] files;

		/// <summary>
		/// Creates a new archive upload context with default id.
		/// </summary>
		/// <param name="files">The files and folders to put in the archive.</param>
		public ArchiveUploadContext(string[] files) : base("archive", UploadContextType.Archive)
		{
			this.files = files;
		}

		/// <summary>
		/// Returns the files and folders to put in the archive.
		/// </summary>
		public string[] Files
		{
			get
			{
				return files;
			}
		}

		/// <summary>
		/// The temporary file the archive is saved to.
		/// </summary>
		public string ArchiveFile { get; set; }

		/// <summary>
		/// The file name the archive is uploaded under.
		/// </summary>
		public string ArchiveName { get; set; }
	}
}
