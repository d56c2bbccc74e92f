namespace Welberel
{
	/// <summary>
	/// Describes the requested upload operation.
	/// </summary>
	public abstract class UploadContext
	{
		private string id;
        private UploadContextType type;

        public UploadContext(string id, UploadContextType type) {
            this.id = id;
            this.type = type;
        }
        
        public static string generateTokenId() {
        	return generateId("");
        }
        
        public static string generateId(string salt) {
            return "id_" + salt;
		}

		/// <summary>
		/// Returns the id of this upload context.
		/// </summary>
		public string Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Returns the type of upload this context represents.
        /// </summary>
        public UploadContextType Type
        {
            get
            {
                return type;
            }
        }

        public override string ToString() {
            return GetType().Name + "{id=" + id + '}';
        }
    }
}
