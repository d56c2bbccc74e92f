/*
 * Describes a recent upload by its link type, a shortened display text and the resulting URL, and
 * turns it into and back from a single separator-joined line. Uploads are converted by inspecting
 * the upload context, and file names are classified by their extension.
 */
namespace Welberel.Util
{
  using System;
  using System.IO;

  public class RecentDrop
  {
    private static readonly char SEP = '|';
    private static readonly int MAX_LENGTH = 35;
    private readonly string url;
    private readonly LinkType type;
    private readonly string text;

    private RecentDrop(string url, LinkType type, string text)
    {
      this.url = url;
      this.type = type;
      this.text = text;
    }

    /// <summary>
    /// Information on a given link upload type.
    /// </summary>
    public enum LinkType { Image, Video, Audio, File, Archive, Link, Note }

    public static RecentDrop CreateFromUploadContextAndUrl(UploadContext context, string url)
    {
      // Each case relies on the Type value matching the context's concrete class for the as-cast;
      // unrecognised types produce null.
      switch (context.Type)
      {
        case UploadContextType.Archive: {
            ArchiveUploadContext archiveContext = context as ArchiveUploadContext;
            return new RecentDrop(url, LinkType.Archive, ChopString(archiveContext.ArchiveName));
          }

        case UploadContextType.TemporaryFile:
          {
            TemporaryFileUploadContext tempContext = context as TemporaryFileUploadContext;
            // The intended name, not the temp path, decides the type, so a screenshot named with
            // ".png" is recorded as an image.
            string filename = tempContext.IntendedFilename;
            LinkType type = GetTypeFromExtension(filename);

            return new RecentDrop(url, type, ChopString(filename));
          }

        case UploadContextType.File:
          {
            SingleFileUploadContext fileContext = context as SingleFileUploadContext;
            // Only the file name, without its directory, is classified and shown.
            string filename = Path.GetFileName(fileContext.Filename);
            LinkType type = GetTypeFromExtension(filename);

            return new RecentDrop(url, type, ChopString(filename));
          }

        case UploadContextType.Link: {
            LinkUploadContext linkContext = context as LinkUploadContext;
            return new RecentDrop(url, LinkType.Link, ChopString(linkContext.Link));
          }

        case UploadContextType.Text: {
            TextUploadContext textContext = context as TextUploadContext;
            return new RecentDrop(url, LinkType.Note, ChopString(textContext.Text));
          }
        default:
          return null;
      }
    }

    public static RecentDrop CreateFromString(string s)
    {
      string[] split = s.Split(new char[] { SEP });
      // Text that contains the separator splits into more than three parts and is rejected with
      // null, as is any line without exactly two separators.
      if (split.Length != 3)
      {
        return null;
      } else
      {
        return new RecentDrop(split[2], RecentDrop.StringToLinkType(split[0]), split[1]);
      }
    }

    public static LinkType StringToLinkType(string s)
    {
      // Matches the enum names that ToString writes; the match is case-sensitive, so any other
      // value, including "image", falls back to File.
      switch (s)
      {
        case "Archive": return LinkType.Archive;
        case "Image": return LinkType.Image;
        case "Video": return LinkType.Video;
        case "Audio": return LinkType.Audio;
        case "File": return LinkType.File;
        case "Link": return LinkType.Link;
        case "Note": return LinkType.Note;
        default:
          return LinkType.File;
      }
    }

    private static LinkType GetTypeFromExtension(string file)
    {
      // Lower-casing lets ".PNG" match ".png"; a name with no extension gives an empty string and
      // falls through to File.
      string extension = Path.GetExtension(file).ToLower();
      switch (extension)
      {
        // video
        case ".avi":
        case ".mov":
        case ".mp4":
          return LinkType.Video;

        // audio
        case ".mp3":
        case ".wav":
        case ".ogg":
        case ".flac":
          return LinkType.Audio;

        // image
        case ".jpg":
        case ".png":
        case ".jpeg":
        case ".bmp":
        case ".gif":
        case ".tiff":
        case ".tif":
        case ".ico":
          return LinkType.Image;

        // archive
        case ".zip":
        case ".rar":
        case ".bz2":
        case ".gz":
        case ".7z":
          return LinkType.Archive;

        default:
          return LinkType.File;
      }
    }

    /// <summary>
    /// Shortens the given string to MAX_LENGTH characters
    /// </summary>
    public static string ChopString(string s)
    {
      // Newlines and tabs are removed for a single-line display. Longer input keeps 32 characters
      // plus "...", 35 in total.
      string normalized = s.Replace("\n", "").Replace("\r", "").Replace("\t", "");
      // The length is checked after newline and tab removal, so a 40-character string containing
      // five line breaks is returned whole.
      if (normalized.Length <= MAX_LENGTH)
      {
        return normalized;
      } else
      {
        return normalized.Substring(0, MAX_LENGTH - 3) + "...";
      }
    }

    public LinkType Type { get { return this.type; } }
    public string Url { get { return this.url; } }
    public string Text { get { return this.text; } }

    public override string ToString()
    {
      // The enum's name is written here, which StringToLinkType maps back when the line is parsed
      // by CreateFromString.
      return "" + this.type + SEP + this.text + SEP + this.url;
    }
  }
}
