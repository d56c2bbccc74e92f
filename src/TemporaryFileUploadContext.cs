namespace Welberel
{
	/// <summary>
	/// Upload context for a temporary file (a screenshot, a clipboard image), uploaded under
	/// another name and deleted once the upload is over.
	/// </summary>
	public class TemporaryFileUploadContext : UploadContext
	{
		private readonly string filename;
		private readonly string intendedFilename;

		/// <summary>
		/// Creates a new temporary file upload context with default id.
		/// </summary>
		/// <param name="filename">The temporary file to upload.</param>
		/// <param name="intendedFilename">The name to upload it under.</param>
		public TemporaryFileUploadContext(string filename, string intendedFilename) : base("temporaryFile", UploadContextType.TemporaryFile)
		{
			this.filename = filename;
			this.intendedFilename = intendedFilename;
		}

		/// <summary>
		/// Returns the temporary file to upload.
		/// </summary>
		public string Filename
		{
			get
			{
				return filename;
			}
		}

		/// <summary>
		/// Returns the name the file is uploaded under.
		/// </summary>
		public string IntendedFilename
		{
			get
			{
				return intendedFilename;
			}
		}
	}
}
