/*
 * The kinds of upload context, with numeric values fixed from zero.
 */
namespace Welberel
{
    public enum UploadContextType
    {
        Text = 0,
        Link = 1,
        Archive = 2,
        File = 3,
        TemporaryFile = 4
    }
}
