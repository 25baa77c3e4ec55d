/*
 * Turns an XML string into a feed with feed-level fields and one FeedEntry per item in Entries.
 * Parse checks the root path and picks a layout: a list named subscriptions, RSS 2.0 under
 * /rss/channel, or anything else read as Atom. Every lookup goes through SafeGetInnerText or
 * SafeGetAttribute, so a missing element gives "" instead of null. Exceptions are logged through
 * mcTools.LogError and not rethrown, so a failed parse leaves whatever was filled before the
 * error. Entries is never cleared, so calling Parse again on the same object appends to it.
 */
namespace GoogleReader.NET
{
	using brariZa;

	using System;
	using System.Xml;
	using System.Diagnostics;
	using System.Drawing;
	using System.Windows.Forms;
	

	public class Feed
	{
		#region - Private Members -

		private Icon _icon;
		private string _title = "";
		private string _id = "";
		private string _url = "";
		private string _author = "";
		private DateTime _updated = DateTime.Now;
		private FeedEntryCollection _entries = new FeedEntryCollection();
		/// <summary>
		/// RSS parsing also sets Unspecified, so this value alone does not tell an RSS feed from
		/// one that was never parsed.
		/// </summary>
		private Types.FormatType _formatType = Types.FormatType.Unspecified;

		#endregion

		#region - Constructors -

		public Feed()
		{

		}

		/// <summary>
		/// Parses at once; a bad document still yields an object, with the error only logged.
		/// </summary>
		public Feed(string xml)
		{
			Parse(xml);
		}

		~Feed()
		{
			
		}

		#endregion

		#region - Members -

		[System.Xml.Serialization.XmlIgnore]
		public Icon Icon
		{
			get { return _icon; }
			set { _icon = value; }
		}

		public string Title
		{
			get { return _title; }
			set { _title = value; }
		}

		public string ID
		{
			get { return _id; }
			set { _id = value; }
		}

		public string Url
		{
			get { return _url; }
			set { _url = value; }
		}

		public string Author
		{
			get { return _author; }
			set { _author = value; }
		}

		public DateTime Updated
		{
			get { return _updated; }
			set { _updated = value; }
		}

		public FeedEntryCollection Entries
		{
			get { return _entries; }
			set { _entries = value; }
		}

		public Types.FormatType FormatType
		{
			get { return _formatType; }
			set { _formatType = value; }
		}
		
		#endregion

		#region - Methods -
		

		public void Parse(string xml)
		{
			// Null or empty input leaves every field at its default.
			if(string.IsNullOrEmpty(xml))
				return;
			
			try
			{
				System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
				// With no resolver, LoadXml does not fetch external references such as DTDs.
				doc.XmlResolver = null;
				doc.LoadXml(xml);

				XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
				// XPath 1.0 has no default namespace, so Atom elements must carry this prefix, as
				// in x:feed.
				nsmgr.AddNamespace("x", "http://www.w3.org/2005/Atom");

				if(doc.SelectSingleNode("/object/list", nsmgr) != null)
				{
					// A list with no name attribute throws here, and the catch below only logs it.
					if(doc.SelectSingleNode("/object/list", nsmgr).Attributes["name"].Value == "subscriptions")
					{
						_formatType = Types.FormatType.GoogleFeedlist;
						ParseGoogleFeedList(doc, nsmgr);
					}
					else if(doc.SelectSingleNode("/object/list", nsmgr).Attributes["name"].Value == "unreadcounts")
					{
						
					}
				
				}
				else if (doc.SelectSingleNode("/rss/channel", nsmgr) != null)
				{
					_formatType = Types.FormatType.Unspecified;
					ParseExternalRSS(doc, nsmgr);
				}
				else
				{
					// Any other root, including non-feed XML, lands here; with no x:feed the
					// lookups return "" and no entries are added.
					_formatType = Types.FormatType.GoggleAtom;
					ParseGoogleAtom(doc, nsmgr);
				}

			}
			catch(Exception e)
			{
				mcTools.LogError("Feed::Parse " +  e.Message + "\r\n" + e.StackTrace, false, false);
			}
		}

		private void ParseExternalRSS(XmlDocument doc, XmlNamespaceManager nsmgr)
		{
			try
			{
				// The channel link serves as both ID and Url.
				_id = SafeGetInnerText(doc, "/rss/channel/link", nsmgr);
				_title = mcTools.HTMLDecode(SafeGetInnerText(doc, "/rss/channel/title", nsmgr));
				_url = SafeGetInnerText(doc, "/rss/channel/link", nsmgr);
				_author = SafeGetInnerText(doc, "/rss/channel/generator", nsmgr);

				XmlNodeList nodes = doc.SelectNodes("/rss/channel/item", nsmgr);
				FeedEntry fe = null;

				foreach(XmlNode entryNode in nodes)
				{
					fe = new FeedEntry();
					// RSS items have only a description, so it fills both Summary and Content.
					fe.Summary		= mcTools.HTMLDecode(SafeGetInnerText(entryNode, "./description", nsmgr));
					fe.Content		= mcTools.HTMLDecode(SafeGetInnerText(entryNode, "./description", nsmgr));
					fe.Title		= mcTools.HTMLDecode(SafeGetInnerText(entryNode, "./title", nsmgr));
					fe.Url			= SafeGetInnerText(entryNode, "./link", nsmgr);
					fe.ID			= SafeGetInnerText(entryNode, "./guid", nsmgr);

					// Each item's source is the channel itself, matching the source data Atom
					// entries carry.
					fe.EntrySource.ID		= _id;
					fe.EntrySource.Title	= _title;
					fe.EntrySource.Url		= _url;

					_entries.Add(fe);

				}

				
			}
			catch(Exception e)
			{
				mcTools.LogError(e.Message + "\r\n" + e.StackTrace, false, false);
			}

		}

		private void ParseGoogleFeedList(XmlDocument doc, XmlNamespaceManager nsmgr)
		{
			// This identity is fixed and not read from the document.
			_id  = "subscriptions/com.google";
			_title = "Subscriptions";
			_url = "https://www.google.com/reader/api/0/subscription/list";

			// Each object child is one subscription; with no try here, errors go to the catch in
			// Parse.
			XmlNodeList nodes = doc.SelectNodes("/object/list/object", nsmgr);
			FeedEntry fe = null;

			foreach(XmlNode entryNode in nodes)
			{
				fe = new FeedEntry();
				fe.ID			= SafeGetInnerText(entryNode, "./string[@name='id']", nsmgr);
				fe.Title		= mcTools.HTMLDecode(SafeGetInnerText(entryNode, "./string[@name='title']", nsmgr));
				fe.Url			= SafeGetInnerText(entryNode, "./string[@name='htmlUrl']", nsmgr);
				
				_entries.Add(fe);
			}
		}

		private void ParseGoogleAtom(XmlDocument doc, XmlNamespaceManager nsmgr)
		{
			try
			{
				_id = SafeGetInnerText(doc, "/x:feed/x:id", nsmgr);
				_title = mcTools.HTMLDecode(SafeGetInnerText(doc, "/x:feed/x:title", nsmgr));
				// The feed URL is the href of the rel='self' link.
				_url = SafeGetAttribute(doc, "/x:feed/x:link[@rel='self']", "href", nsmgr);
				_author = SafeGetInnerText(doc, "/x:feed/x:author/x:name", nsmgr);

				XmlNodeList nodes = doc.SelectNodes("/x:feed/x:entry", nsmgr);
				FeedEntry fe = null;

				foreach(XmlNode entryNode in nodes)
				{
					fe = new FeedEntry();
					fe.Summary		= mcTools.HTMLDecode(SafeGetInnerText(entryNode, "./x:summary", nsmgr));
					fe.Content		= mcTools.HTMLDecode(SafeGetInnerText(entryNode, "./x:content", nsmgr));
					fe.Title		= mcTools.HTMLDecode(SafeGetInnerText(entryNode, "./x:title", nsmgr));
					fe.Url			= SafeGetAttribute(entryNode, "./x:link[@rel='alternate']", "href", nsmgr);
					fe.ID			= SafeGetInnerText(entryNode, "./x:id", nsmgr);
					// An entry without a published element keeps DateTime.MaxValue, no date.
					string published = SafeGetInnerText(entryNode, "./x:published", nsmgr);
					if (published != "")
						fe.Published	= DateTime.Parse(published);
					fe.Author		= SafeGetInnerText(entryNode, "./x:author/x:name", nsmgr).Replace("(author unknown)", "Unknown Author");

					fe.EntrySource.ID		= SafeGetInnerText(entryNode, "./x:source/x:id", nsmgr);
					fe.EntrySource.Title	= mcTools.HTMLDecode(SafeGetInnerText(entryNode, "./x:source/x:title", nsmgr));
					// An entry with no source element or no gr:stream-id attribute has no source URL.
					fe.EntrySource.Url		= SafeGetAttribute(entryNode, "./x:source", "gr:stream-id", nsmgr);
                    
					XmlNodeList cats = entryNode.SelectNodes("./x:category", nsmgr);
					foreach(XmlNode cat in cats)
					{
						// An unlabeled category adds its term as a plain category; a missing term
						// attribute throws.
						if(cat.Attributes["label"] == null)
						{
							fe.Categories.Add(cat.Attributes["term"].Value);
						}
						else
						{
							// Categories are applied in document order, so a read category
							// followed by kept-unread leaves Read false.
							if(cat.Attributes["label"].Value == "read")
								fe.Read = true;
							if(cat.Attributes["label"].Value == "kept-unread")
								fe.Read = false;
							if(cat.Attributes["label"].Value == "starred")
								fe.Starred = true;
							if(cat.Attributes["label"].Value == "like")
								fe.Like = true;
							if(cat.Attributes["label"].Value == "broadcast")
								fe.Shared = true;
							// Only labels whose term contains /label/ become tags.
							if(cat.Attributes["term"].Value.IndexOf("/label/") >= 0)
								fe.Tags.Add(cat.Attributes["label"].Value);
						}

					}

					_entries.Add(fe);

				}

			}
			catch(Exception e)
			{
				mcTools.LogError(e.Message + "\r\n" + e.StackTrace, false, false);
			}

		}

		#endregion

		public override string ToString()
		{
			// Lists and combo boxes that show a Feed display its ID.
			return ID;
		}

		public static string SafeGetInnerText(XmlNode node, string xpath, XmlNamespaceManager nsmgr)
		{
			// Returns the text of the first match, including the text of all its descendants.
			if(node.SelectSingleNode(xpath, nsmgr) != null)
				return node.SelectSingleNode(xpath, nsmgr).InnerText;

			return "";
		}

		public static string SafeGetAttribute(XmlNode node, string xpath, string attribute, XmlNamespaceManager nsmgr)
		{
			// Returns "" when either the node or the attribute is absent.
			if(node.SelectSingleNode(xpath, nsmgr) != null && node.SelectSingleNode(xpath, nsmgr).Attributes[attribute] != null)
				return node.SelectSingleNode(xpath, nsmgr).Attributes[attribute].Value;

			return "";

		}
	}
}
