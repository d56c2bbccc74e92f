/*
 * Checks how RecentDrop builds an entry from each kind of upload context and a URL, and that
 * ToString output reads back through CreateFromString.
 */
using Welberel.Util;
using Xunit;

namespace Welberel.Tests
{
    public class RecentDropTests
    {
        [Fact]
        public void SurvivesTheSavedFormWithTypeFromExtensionAndChoppedText()
        {
            // The 38-character name keeps its first 32 characters plus "...", loses its directory,
            // and the upper-case .PNG still gives Image.
            SingleFileUploadContext context = new SingleFileUploadContext("/home/user/a rather long holiday picture name.PNG");
            RecentDrop drop = RecentDrop.CreateFromUploadContextAndUrl(context, "http://d.example/abc");

            RecentDrop read = RecentDrop.CreateFromString(drop.ToString());

            Assert.Equal(RecentDrop.LinkType.Image, read.Type);
            Assert.Equal("a rather long holiday picture na...", read.Text);
            Assert.Equal("http://d.example/abc", read.Url);

            // Line breaks are dropped rather than replaced, so the two lines run together.
            RecentDrop note = RecentDrop.CreateFromUploadContextAndUrl(new TextUploadContext("a short\r\nnote", TextUploadContext.TextFormat.PlainText), "u");
            Assert.Equal("a shortnote", RecentDrop.CreateFromString(note.ToString()).Text);
        }

        [Fact]
        public void EachContextGivesItsOwnTypeAndText()
        {
            // /tmp/x has no extension, so the type comes from the second name; a name with no
            // extension, such as README, gives File.
            Assert.Equal(RecentDrop.LinkType.Audio, RecentDrop.CreateFromUploadContextAndUrl(new TemporaryFileUploadContext("/tmp/x", "song.flac"), "u").Type);
            Assert.Equal(RecentDrop.LinkType.File, RecentDrop.CreateFromUploadContextAndUrl(new SingleFileUploadContext("README"), "u").Type);
            Assert.Equal("note", RecentDrop.CreateFromUploadContextAndUrl(new TextUploadContext("note", TextUploadContext.TextFormat.Markdown), "u").Text);
            Assert.Equal(RecentDrop.LinkType.Link, RecentDrop.CreateFromUploadContextAndUrl(new LinkUploadContext("http://x"), "u").Type);
            ArchiveUploadContext archive = new ArchiveUploadContext(new[] { "/a", "/b" }) { ArchiveName = "a.zip" };
            RecentDrop drop = RecentDrop.CreateFromUploadContextAndUrl(archive, "u");
            Assert.Equal(RecentDrop.LinkType.Archive, drop.Type);
            Assert.Equal("a.zip", drop.Text);
        }

        [Fact]
        public void StrayBarGivesNullAndUnknownTypeReadsAsFile()
        {
            // The saved form is type, text and URL split by bars; a fourth field makes the line
            // unreadable, but an unknown type name reads as File.
            Assert.Null(RecentDrop.CreateFromString("Note|a|b|http://d.example/x"));
            Assert.Equal(RecentDrop.LinkType.File, RecentDrop.CreateFromString("Hologram|t|http://d.example/x").Type);
        }
    }
}
