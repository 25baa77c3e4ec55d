/*
 * Holds the reader's user preferences, which XmlSerializer writes to and reads from XML under a
 * Manifest root. Each preference is a property over a private field, and the field's initializer
 * supplies the default value. The password is kept only in encrypted form. Password encrypts on
 * set and decrypts on get, while EncodedPassword exposes the Base64 ciphertext, which is the value
 * actually serialized as the password element.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

namespace GReader
{
	[XmlRoot(ElementName = "Manifest", IsNullable = false)]
	public class Settings
	{
		private string _username = string.Empty;
		private string _password = string.Empty;

		[XmlElement("username")]
		public string Username
		{
			get{return _username;}
			set{_username = value;}
		}

		/// <summary>
		/// Excluded from XML so the clear text is never written. An empty value is stored as empty
		/// rather than encrypted, and reading an empty value skips decryption.
		/// </summary>
		[XmlIgnore()]
		public string Password
		{
			get
			{
				if (String.IsNullOrEmpty(_password))
					return string.Empty;
				
				return Decrypt(_password, "123");
			}
			set
			{
				if (!String.IsNullOrEmpty(value))
					_password = Encrypt(value, "123");
				else
					_password = string.Empty;
			}
		}

		[XmlElement("password")]
		public string EncodedPassword
		{
			get { return _password; }
			set { _password = value; }
		}


		/// <summary>
		/// Encodes the text as UTF-16, encrypts it in one final block with the default padding and
		/// returns Base64. For example, five characters give 10 bytes, padded to 16, which Base64
		/// turns into 24 characters.
		/// </summary>
		public static string Encrypt(string PlainText, string key)
		{
			TripleDES des = CreateDES(key);
			ICryptoTransform ct = des.CreateEncryptor();
			byte[] input = Encoding.Unicode.GetBytes(PlainText);
			byte[] output = ct.TransformFinalBlock(input, 0, input.Length);
			return Convert.ToBase64String(output);
		}


		public static string Decrypt(string CypherText, string key)
		{
			// Invalid Base64 in the stored value throws here, so a hand-edited password element
			// makes the Password getter throw.
			byte[] input = Convert.FromBase64String(CypherText);
			TripleDES des = CreateDES(key);
			ICryptoTransform ct = des.CreateDecryptor();
			byte[] output = ct.TransformFinalBlock(input, 0, input.Length);
			return Encoding.Unicode.GetString(output, 0, output.Length);
		}


		/// <summary>
		/// Encrypt and Decrypt each call this, and it derives the same 16-byte key and block-sized
		/// IV from the same string, so ciphertext can be read back without storing either.
		/// </summary>
		private static TripleDES CreateDES(string key)
		{
			MD5 md5 = new MD5CryptoServiceProvider();
			TripleDES des = new TripleDESCryptoServiceProvider();
			des.Key = md5.ComputeHash(Encoding.Unicode.GetBytes(key));
			des.IV = new byte[des.BlockSize / 8];
			return des;
		}

		
		[XmlElement("feedentrycount")]
		private int _feedEntryCount = 10;

		public int FeedEntryCount
		{
			get { return _feedEntryCount; }
			set { _feedEntryCount = value; }
		}

		private string _locale = "English";
		[XmlElement("locale")]
		public string Locale
		{
			get { return _locale; }
			set
			{ _locale = value; }
		}
	
		private string _theme = "Simple White";
		[XmlElement("theme")]
		public string Theme
		{
			get { return _theme; }
			set
			{ _theme = value; }
		}


		private bool _internalBrowser = false;
		[XmlElement("internalBowser")]
		public bool InternalBrowser
		{
			get { return _internalBrowser; }
			set
			{ _internalBrowser = value; }
		}


		private bool _showReadItems = false;
		[XmlElement("hideReadItems")]
		public bool ShowReadItems
		{
			get { return _showReadItems; }
			set
			{ _showReadItems = value; }
		}

		private string _viewType = "Tiles";
		[XmlElement("viewType")]
		public string ViewType
		{
			get { return _viewType; }
			set
			{ _viewType = value; }
		}

		private bool _loadTileImages = false;
		[XmlElement("loadTileImages")]
		public bool LoadTileImages
		{
			get { return _loadTileImages; }
			set
			{ _loadTileImages = value; }
		}

		private bool _loginOnStartup = true;
		[XmlElement("loginOnStartup")]
		public bool LoginOnStartup
		{
			get { return _loginOnStartup; }
			set
			{ _loginOnStartup = value; }
		}

		private int _initialView = 0;
		[XmlElement("initialView")]
		public int InitialView
		{
			get { return _initialView; }
			set
			{ _initialView = value; }
		}
	}
}
