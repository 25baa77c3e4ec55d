/*
 * Enumerations of feed kinds and formats. GoogleReader.GetFeed turns FeedType names into URL
 * segments, so renaming a member such as KeptUnread (kept-unread) changes which stream is
 * requested.
 */
namespace GoogleReader.NET
{
    public class Types
    {
        

        public enum FeedType
        {
            ReadingList,
            Starred,
            Created,
            Self,
            Broadcast,
            Read,
            KeptUnread,
            Fresh,
            TrackingBodyLinkUsed,
            TrackingEmailed,
            TrackingItemLinkUsed,
            TrackingKeptUnread,
            Subscriptions,
            UnreadCount
        }


        public enum FormatType
        {
            GoggleAtom,
            GoogleFeedlist,
            Unspecified

        }
    }
}
