/*
 * A Text-typed upload context that holds a string and the format it should be treated as. Both
 * values are fixed at construction. The constructor without an id uses "text".
 */
namespace Welberel
{
    public class TextUploadContext : UploadContext
    {
        public enum TextFormat
        {
            PlainText = 0,
            Markdown = 1,
            Code = 2
        }

        private readonly string text;
        private readonly TextFormat format;

        /// <summary>
        /// Delegates to the full constructor with the default id "text".
        /// </summary>
        public TextUploadContext(string text, TextFormat format) : this("text", text, format)
        {
        }

        public TextUploadContext(string id, string text, TextFormat format) : base(id, UploadContextType.Text)
        {
            this.text = text;
            this.format = format;
        }

        public string Text
        {
            get { return this.text; }
        }

        public TextFormat Format
        {
            get { return this.format; }
        }
    }
}
