using System;

namespace Welberel
{
    /// <summary>
    /// Receives lifecycle callbacks from an upload queue. For a context that starts uploading,
    /// either UploadCompleted or UploadFailed follows.
    /// </summary>
    public interface IUploadQueueEventListener
    {
        /// <summary>
        /// Called when uploading an image starts. This is called after <see cref="Welberel.UploadQueue.ConsiderTopImage()"/>
        /// has been called.
        /// </summary>
        /// <param name="queue">Upload queue which just uploaded the image</param>
        /// <param name="context">Context of the uploaded image</param>
        void UploadStarted(UploadQueue queue, UploadContext context);

        /// <summary>
        /// Called when an image was uploaded successfully.
        /// </summary>
        /// <param name="queue">Upload queue which just uploaded the image</param>
        /// <param name="context">Context of the uploaded image</param>
        /// <param name="url">Resulting URL</param>
        void UploadCompleted(UploadQueue queue, UploadContext context, String url);

        /// <summary>
        /// Called when an upload's progress has updated.
        /// </summary>
        /// <param name="queue">Queue which has been updated</param>
        /// <param name="context">Context which has been updated</param>
        /// <param name="progress">Progress percentage</param>
        void ProgressUpdate(UploadQueue queue, UploadContext context, int progress);

        /// <summary>
        /// Called when an upload fails.
        /// </summary>
        /// <param name="queue">Queue which ran the upload</param>
        /// <param name="context">Context which wasn't uploaded</param>
        /// <param name="e">Optional exception which caused the error</param>
        void UploadFailed(UploadQueue queue, UploadContext context, Exception e);
    }
}
