/*
 * Represents one reader entry: its text, source feed, tags, read, star, share and like flags, and
 * a small teaser image taken from its HTML. The tag methods send the entry's ID and a tag name to
 * GoogleReader. GetTeaserImage finds the first img source in Summary plus Content and loads it
 * from a cache file named t_ plus a hash, or queues a download whose callback caches it.
 * PrepareTeaserImage then scales and brightens the image and raises Changed. "n/a" in
 * TeaserImageSourceMD5 marks an entry with no usable image, and CreatingTeaserImage stays true
 * while that work runs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

using brariZa;

namespace GoogleReader.NET
{
	#region FeedEntry Class

	public class FeedEntry
	{
		#region Members

		#region Fields

		/// <summary>
		/// NonSerialized covers binary serialization only, and the TeaserImage property carries
		/// XmlIgnore, so the bitmap is not stored while TeaserImageSourceMD5 is, and GetTeaserImage
		/// uses that to find the cached file.
		/// </summary>
		[NonSerialized]
		private Bitmap _teaserImage = null;
		/// <summary>
		/// Either null, the hash naming a cache file t_ plus hash, or "n/a" when no image could be
		/// found or loaded.
		/// </summary>
		private string _teaserImageSourceMD5 = null;
		FeedEntry.Source _entrySource = new FeedEntry.Source();
		private DateTime _published = DateTime.MaxValue;
		private string _summary = "";
		private string _content = "";
		private string _id = "";
		/// <summary>
		/// Both counts start at -1 until set, and setting UnreadCount also raises Changed.
		/// </summary>
		private int _unreadCount = -1;
		private int _count = -1;
		private string _title = "";
		private string _url = "";
		private string _author = "";
		private List<string> _categories = new List<string>();
		private List<string> _tags = new List<string>();

		private bool _read, _starred, _shared, _like;
		/// <summary>
		/// Default target size, which each GetTeaserImage call replaces before any scaling happens.
		/// </summary>
		private Size _teaserImageSize = new Size(30, 30);

		private bool _creatingTeaserImage = false;

		#endregion

		#region Events
		public delegate void ChangedEventHandler(object sender, string action);

		public event ChangedEventHandler Changed;

		#endregion

		#endregion

		#region CTOR

		public FeedEntry()
		{
		}

		public FeedEntry(string ID)
		{
			_id = ID;
		}
		#endregion

		#region Properties

		[XmlIgnore()]
		public Bitmap TeaserImage
		{
			get { return _teaserImage; }
			set { _teaserImage = value; }
		}

		public string TeaserImageSourceMD5
		{
			get { return _teaserImageSourceMD5; }
			set { _teaserImageSourceMD5 = value; }
		}

		public FeedEntry.Source EntrySource
		{
			get { return _entrySource; }
			set { _entrySource = value; }
		}

		public DateTime Published
		{
			get { return _published; }
			set { _published = value; }
		}

		/// <summary>
		/// Summary of the entry content.
		/// </summary>
		public string Summary
		{
			get { return _summary; }
			set { _summary = value; }
		}

		/// <summary>
		/// HTML version of the entry content.
		/// </summary>
		public string Content
		{
			get { return _content; }
			set { _content = value; }
		}

		public string ID
		{
			get { return _id; }
			set { _id = value; }
		}

		public int UnreadCount
		{
			get { return _unreadCount; }
			set { _unreadCount = value; InvokeChange("");}
		}

		public int Count
		{
			get { return _count; }
			set { _count = value; }
		}

		public string Title
		{
			get { return _title; }
			set { _title = value; }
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
	
		/// <summary>
		/// A collection of category URIs. 
		/// </summary>
		public List<string> Categories
		{
			get { return _categories; }
			set { _categories = value; }
		}

		public List<string> Tags
		{
			get { return _tags; }
			set { _tags = value; }
		}

		public bool Read
		{
			get { return _read; }
			set { _read = value; }
		}

		public bool Starred
		{
			get { return _starred; }
			set { _starred = value; }
		}

		public bool Shared
		{
			get { return _shared; }
			set { _shared = value; }
		}


		public bool Like
		{
			get { return _like; }
			set { _like = value; }
		}

		#endregion

		#region Private
		/// <summary>
		/// Sends the tag change for this entry's ID only; Read, Starred, Shared and Like are not
		/// updated here.
		/// </summary>
		private void AddTag(string tag)
		{
			GoogleReader.AddTag(_id, tag);
		}

		private void RemoveTag(string tag)
		{
			GoogleReader.RemoveTag(_id, tag);
		}
		#endregion

		#region Methods

		public void MarkAsRead()
		{
			AddTag("read");
		}

		public void MarkAsUnRead()
		{
			RemoveTag("read");
		}

		internal void AddStar()
		{
			AddTag("starred");
		}

		internal void RemoveStar()
		{
			RemoveTag("starred");
		}

		internal void MarkUnlike()
		{
			RemoveTag("like");
		}

		internal void MarkLike()
		{
			AddTag("like");
		}
	
		internal void Share()
		{
			AddTag("broadcast");
		}

		internal void Unshare()
		{
			RemoveTag("broadcast");
		}

		public bool CreatingTeaserImage
		{
			get { return _creatingTeaserImage;}
		}


		#region GetImageFromSummary
		/// <summary>
		/// Extracts an image from the HTML summary and content using a regular expression to retrieve the IMG 
		/// tag's SRC attribute, and loads it from the cache or from its source.
		/// </summary>
		/// <param name="sz">The size the teaser image is scaled down to.</param>
		public void  GetTeaserImage(Size sz)
		{
			// An image already loaded, or the "n/a" marker, ends the call without work, so
			// repeated calls are cheap.
			if (TeaserImage != null)
			{
				// TeaserImage already exists
				return;
			}
			_teaserImageSize = sz;
			if (!String.IsNullOrEmpty(_teaserImageSourceMD5) && _teaserImageSourceMD5.Equals("n/a"))
			{
				// flag says no image available
				return;
			}
			
			_creatingTeaserImage = true;
			try
			{
				// A hash stored by an earlier call lets the cache file be opened directly without
				// scanning the HTML again.
				if (!String.IsNullOrEmpty(TeaserImageSourceMD5) && File.Exists(mcTools.ExecutablePath + "/cache/t_" + TeaserImageSourceMD5))
				{
					// Previously cached image exists...
					using (FileStream stream = new FileStream(mcTools.ExecutablePath + "/cache/t_" + TeaserImageSourceMD5, FileMode.Open, FileAccess.Read))
					{
						TeaserImage = new Bitmap(stream);
						PrepareTeaserImage();
						stream.Close();
					}

					return;
				}

				
				// Either no cached image exists or we haven't checked yet

				string allText = Summary + Content;		// Search for images in all/either summary or content

				// Group 1 captures the opening quote and \1 requires the same quote to close, so
				// group 2 is the URL. For example, <img class="a" src='p.jpg'> yields p.jpg. The
				// tag needs a space right after img.
				Regex imgReg = new Regex("<\\s*img [^\\>]*src\\s*=\\s*([\"\'])(.*?)\\1");
				MatchCollection mc = imgReg.Matches(allText);

				foreach (Match m in mc)
				{
					if (m.Groups.Count >= 2)
					{
						string url = m.Groups[2].Value;

						// An empty src, as in src="", moves on to the next match; the first
						// non-empty one decides the outcome and the method returns after it.
						if (!String.IsNullOrEmpty(m.Groups[2].Value))
						{
							// We have an image source url

							// Create an MD5 hash of the image source
							string hashString = mcTools.HashMD5String(url);

							if (!File.Exists(mcTools.ExecutablePath + "/cache/t_" + hashString))
							{
								// Cached image doesn't exist, so we need to get it from source...

								// retrieve the image data
								brariZa.Network.mcQueuedWebRequest.Get(url, 
									delegate(brariZa.Network.mcQueuedWebRequest.ResponseObject response)
									{
										// An empty response or missing bytes only clears the flag.
										// No hash is stored and Changed is not raised, so a later
										// call tries the download again.
										if (!response.Response.Equals(String.Empty) && response.Bytes != null)
										{
											// store the image data
											using (MemoryStream stream = new MemoryStream(response.Bytes))
											{
												try
												{
													// The bitmap is cloned so the copy does not depend
													// on the memory stream, which is disposed when this
													// block ends.
													using (Bitmap fromStream = new Bitmap(stream))
														_teaserImage = (Bitmap)fromStream.Clone();
													// The cache name comes from the response URL, and
													// the file is always written as JPEG whatever the
													// source format.
													_teaserImageSourceMD5 = mcTools.HashMD5String(response.Url);
													_teaserImage.Save(mcTools.ExecutablePath + "/cache/t_" + _teaserImageSourceMD5, System.Drawing.Imaging.ImageFormat.Jpeg);
													PrepareTeaserImage();
												}
												catch (Exception ex)
												{
													// A decode or save failure marks the entry as having
													// no image and raises Changed so listeners see the
													// flag cleared.
													mcTools.LogError(String.Format("FeedEntry::asyncResponse_Response thrown : {0}\r\n{1}", ex.Message, ex.StackTrace), false, false);
													_teaserImageSourceMD5 = "n/a";
													_creatingTeaserImage = false;
													InvokeChange("");
												}
											}
										}
										else
											_creatingTeaserImage = false;
									});
							}
							else
							{
								// cached image exists, so use it
								_teaserImageSourceMD5 = hashString;
								// Recording the hash just before this lets the next call take the
								// direct cache path near the top of the method.
								using (FileStream stream = new FileStream(mcTools.ExecutablePath + "/cache/t_" + hashString, FileMode.Open, FileAccess.Read))
								{
									TeaserImage = new Bitmap(stream);
									PrepareTeaserImage();
									stream.Close();
								}
								_creatingTeaserImage = false;
							}
							
							// A download still running clears the flag when its answer comes.
							return;
						}
					}
				}

				// Reached when no match has a non-empty src; "n/a" stops later calls from scanning
				// this entry again.
				_creatingTeaserImage = false;
				_teaserImageSourceMD5 = "n/a";	// flag no source images

			}
			catch (Exception ex)
			{
				// Any failure in the try block, such as an unreadable cache file, marks the entry
				// as having no image.
				mcTools.LogError(String.Format("FeedEntry::CreateTeaserImage thrown : {0}\r\n{1}", ex.Message, ex.StackTrace), false, false);

				_teaserImageSourceMD5 = "n/a";
				_creatingTeaserImage = false;
			}
		}

		private void PrepareTeaserImage()
		{
			// Scale down the teaser image & rebroadcast for flag update...
			TeaserImage = mcControl.ScaleDownImage(TeaserImage, _teaserImageSize);
			// A null result from scaling is treated as no image; otherwise the scaled picture is
			// brightened by 50 through GDIWrapper.
			if (_teaserImage != null)
			{
				_teaserImage = GDIWrapper.AdjustBrightness(_teaserImage, 50);
			}
			else
			{
				_teaserImageSourceMD5 = "n/a";
			}
			
			// Clearing the flag before InvokeChange means handlers already see the finished state
			// when they run.
			_creatingTeaserImage = false;
			
			InvokeChange("");
		}
		#endregion

		/// <summary>
		/// Raises Changed with the given tag; with no subscribers it does nothing.
		/// </summary>
		public void InvokeChange(string tag)
		{
			if (Changed != null)
			{ Changed(this, tag); }
		}

		internal void Email()
		{
			// Content, stripped of tags, becomes the body; Summary is used only when Content is
			// null or empty.
			string content = (string.IsNullOrEmpty(Content)) ? GetPlainFromHTML(Summary) : GetPlainFromHTML(Content);
			// Subject, body and address are escaped, so '&', '?' or '#' in them can't cut the link.
			string text = @"Sent by 'tiny GReader' for Windows Mobile.%0D%0AOriginal Entry: " + Uri.EscapeDataString(Url.Replace("&amp;", "&")) + @"%0D%0A%0D%0A";
			text += Uri.EscapeDataString(content);
			// Opens whatever handles mailto links, passing an empty argument string; no recipient
			// is filled in.
			System.Diagnostics.Process.Start(String.Format("mailto:?subject={0}&body={1}", Uri.EscapeDataString("tiny GReader: " + Title), text), "");
		}

		#region Misc..
		private string GetPlainFromHTML(string text)
		{
			// Removes every <...> span lazily, across newlines, leaving entities untouched, so
			// "<b>Hi</b> &amp; x" becomes "Hi &amp; x".
			return System.Text.RegularExpressions.Regex.Replace(text, @"<(.|\n)*?>", string.Empty);
		}
		#endregion

		#endregion

		#region Source Class
		/// <summary>
		/// Identifies the feed an entry came from.
		/// </summary>
		public class Source
		{
			private string _id = "";
			private string _title = "";
			private string _url = "";

			public string ID
			{
				get { return _id; }
				set { _id = value; }
			}

			public string Title
			{
				get { return _title; }
				set { _title = value; }
			}

			public string Url
			{
				get { return _url; }
				set { _url = value.Replace("feed/http", "http"); }
			}

			public override string ToString()
			{
				return String.Format("ID:[{0}] Title:[{1}] Url:[{2}]", ID, Title, Url);
			}
		}

		#endregion
	}
	#endregion
}
