using System;

namespace MelroLix
{
    /// <summary>
    /// Kinds of messages a Twitter stream can deliver, passed to stream callbacks.
    /// </summary>
    public enum StreamMessageType
    {
        Tweet,
        StatusDeletionNotice,
        LocationDeletionNotice,
        LimitNotice,
        WithheldContentNotice,
        DisconnectMessage,
        StallWarning,
        FriendsList,
        FriendsListStr,
        DirectMessage,
        StreamEvent,
        /// <summary>
        /// None is last, so adding a member before it shifts its numeric value.
        /// </summary>
        None
    }

    public enum StreamType
    {
        PublicFilter,
        PublicSample,
        User,
        Site
    }

    /// <summary>
    /// ResponseCallback of Twitter
    /// </summary>
    /// <param name="success">Success flag</param>
    /// <param name="response">JSON String</param>
    public delegate void TwitterCallback(bool success, string response);

    /// <summary>
    /// ResponseCallback of Twitter
    /// </summary>
    /// <param name="response">JSON String</param>
    /// <param name="messageType">Stream Message</param>
    public delegate void TwitterStreamCallback(string response, StreamMessageType messageType);
}
