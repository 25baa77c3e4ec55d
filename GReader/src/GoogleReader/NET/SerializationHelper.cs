using System;
using System.IO;
using System.Xml.Serialization;
using brariZa;

namespace GoogleReader.NET
{
	/// <summary>
	/// Stores objects as XML files beside the program and reads them back.
	/// </summary>
	public static class SerializationHelper
	{
		// Saves come from the UI thread, worker threads and finalizers; one at a time.
		private static readonly object fileLock = new object();

		/// <summary>
		/// Writes the object to the named file; a null object writes nothing.
		/// </summary>
		public static void SerializeToXML(object obj, string name)
		{
			if (obj == null)
				return;
			lock (fileLock)
			{
				try
				{
					XmlSerializer serializer = new XmlSerializer(obj.GetType());
					using (StreamWriter writer = new StreamWriter(Path.Combine(mcTools.ExecutablePath, name)))
					{
						serializer.Serialize(writer, obj);
					}
				}
				catch (Exception ex)
				{
					mcTools.LogError(string.Format("SerializationHelper::SerializeToXML {0} thrown : {1}\r\n{2}", name, ex.Message, ex.StackTrace), false, false);
				}
			}
		}

		/// <summary>
		/// Reads the object stored in the named file; null when nothing is stored or the file
		/// can't be read.
		/// </summary>
		public static T DeserializeCache<T>(string name) where T : class
		{
			string path = Path.Combine(mcTools.ExecutablePath, name);
			lock (fileLock)
			{
				if (!File.Exists(path))
					return null;
				try
				{
					XmlSerializer serializer = new XmlSerializer(typeof(T));
					using (StreamReader reader = new StreamReader(path))
					{
						return (T)serializer.Deserialize(reader);
					}
				}
				catch (Exception ex)
				{
					mcTools.LogError(string.Format("SerializationHelper::DeserializeCache {0} thrown : {1}\r\n{2}", name, ex.Message, ex.StackTrace), false, false);
					return null;
				}
			}
		}
	}
}
