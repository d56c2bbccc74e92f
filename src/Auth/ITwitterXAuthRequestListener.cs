/*
 * Callbacks through which a TwitterXAuthRequest reports the granted token and user details, or its
 * failure.
 */
using System;

namespace Welberel.Auth
{
    public interface ITwitterXAuthRequestListener
    {
        void RequestSuccessful(TwitterXAuthRequest request, string token, string tokenSecret, long userId, string screenName);
        void RequestFailed(TwitterXAuthRequest request, Exception e);
    }
}
