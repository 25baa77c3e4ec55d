/*
 * Callbacks that hand listeners a parsed feed or a success flag.
 */
namespace GoogleReader.NET
{
    public delegate void FeedReadEventHandler(object sender, Feed feed);
    public delegate void SuccessEventHandler(object sender, bool success);
}
