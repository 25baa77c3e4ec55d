using System.Collections.Generic;

namespace GoogleReader.NET
{
	/// <summary>
	/// The entries of a feed, in the order they were read.
	/// </summary>
	public class FeedEntryCollection : List<FeedEntry>
	{
	}
}
