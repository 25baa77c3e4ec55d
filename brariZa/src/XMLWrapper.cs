using System;
using System.Xml;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace brariZa
{
    namespace Misc
    {
        /// <summary>
        /// 1: XMLWrapper wraps all usefull methods from XmlDocument class
        /// 2: Get and Set values directly from/to xml
        /// 3: Load and/or Save expicit
        /// 4: Can be build from filename
        /// 5: All working commands occures in application working directory.
        /// </summary>
        public class XMLWrapper
        {
            private string FullFileName = string.Empty;

            /// <summary>
            /// Init an empty Class
            /// </summary>
            public XMLWrapper()
            {
            }

            /// <summary>
            /// Wrap an XML file
            /// </summary>
            /// <param name="fileName">Name of the file</param>
            public XMLWrapper(string fileName)
            {
                // Setting the file name builds the full path, and the file is loaded straight
                // away.
                FileName = fileName;
                Load();
            }

            /// <summary>
            /// Each XMLWrapper instance has its own document, for its own file.
            /// </summary>
            XmlDocument doc = new XmlDocument();

            /// <summary>
            /// XML Filename
            /// </summary>
            public string FileName
            {
                get
                {
                    return Path.GetFileName(FullFileName);
                }
                set
                {
                    // The full path is built by joining the base path, a fixed part and the given
                    // name.
                    FullFileName = mcTools.ExecutablePath + Chars.htmlmcSettings_xml + value; 
                }
            }
            
            /// <summary>
            /// Lade die XML aus dem Dateisystem
            /// </summary>
            public void Load()
            {
                try
                {
                    // A missing file keeps the previous document.
                    if (File.Exists(FullFileName) == true)
                    {
                        // Clearing the resolver stops external DTDs and entities from being
                        // fetched during the load.
                        doc.XmlResolver = null;
                        // Parse errors are swallowed by the empty catch, and the document may be
                        // left partly loaded.
                        doc.Load(FullFileName);
                    }
                }
                catch
                {
                }
            }

            /// <summary>
            /// Load the XML File from a given filename. This updates the wrapped Property FileName
            /// </summary>
            /// <param name="fileName">XML Filename</param>
            public void Load(string fileName)
            {
                FileName = fileName;
                Load();
            }

            /// <summary>
            /// Speichere die XML im Dateisystem
            /// </summary>
            public void Save()
            {
                try
                {
                    // Write errors are shown to the user in a message box and not thrown.
                    doc.Save(FullFileName);
                    // Blocks the calling thread for one second after every successful save.
                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            /// <summary>
            /// Speichere die XML unter einem bestimmten Dateinamen. Setzt die Eigenschaft FileName
            /// </summary>
            /// <param name="fileName">XML Dateiname unter dem gespeichert werden soll</param>
            public void Save(string fileName)
            {
                FileName=fileName;
                Save();
            }

            /// <summary>
            /// GetValue
            /// </summary>
            /// <param name="key">Name des Schlüssels</param>
            /// <param name="defaultValue">Standardwert, falls der Schlüssel nicht gefunden wird</param>
            /// <returns></returns>
            public string GetValue(string key, string defaultValue)
            {
                if (string.IsNullOrEmpty(key))
                {
                    // An empty key gives null; a missing node gives the default value.
                    return null;
                }

                // The fixed prefix is removed first so that both prefixed and unprefixed keys
                // resolve to the same node.
                key = key.Replace(Chars.htmlconfiguration, string.Empty);
                // The key is used as an XPath expression, so characters with XPath meaning change
                // the lookup.
                XmlNode nodes = doc.SelectSingleNode(key);
                if (nodes == null)
                {
                    return defaultValue;
                }
                else
                {
                    // InnerText joins the text of all descendants.
                    return nodes.InnerText;
                }
            }

            /// <summary>
            /// Setzt einen Schlüssel in der XML-Datenbank.
            /// </summary>
            /// <param name="key">Schlüssel "/settings/user/startpage"</param>
            /// <param name="value">Wert des Schlüssels "index.htm"</param>
            public void SetValue(string key, string value)
            {
                if (string.IsNullOrEmpty(key))
                {
                    return;
                }

                key = key.Replace(Chars.htmlconfiguration, string.Empty);
                // Missing ancestors are created before the target node is looked up.
                XmlNode parent = CreatePath(key);
                XmlNode node = doc.SelectSingleNode(key);
                if (node == null)
                {
                    // After CreatePath the node normally exists; this branch creates an element
                    // named with the whole key.
                    node = doc.CreateNode(XmlNodeType.Element, key, null);
                    parent.AppendChild(node);
                }

                // Assigning InnerText replaces all child nodes, so the write is skipped when the
                // text is already the same.
                if (node.InnerText != value)
                {
                    node.InnerText = value;
                }
            }

            /// <summary>
            /// Neuen Knoten erstellen
            /// </summary>
            /// <param name="path"></param>
            /// <returns></returns>
            private XmlNode CreatePath(string path)
            {
                // Returns the existing node for a path that is already there without changing
                // anything.
                XmlNode retNode = doc.SelectSingleNode(path);
                XmlNode parent = doc;
                string parentPath = string.Empty;

                if (retNode == null)
                {
                    // Each non-empty step is looked up cumulatively, and an element is created
                    // under the last parent when it is missing.
                    foreach (string node in path.Split('/'))
                    {
                        if (!string.IsNullOrEmpty(node))
                        {
                            parentPath += Chars._7619622481a79 + node;

                            // Only existing nodes are found by lookup; a newly created one leaves
                            // retNode null, so callers must not rely on the return value.
                            retNode = doc.SelectSingleNode(parentPath);

                            if (retNode == null)
                            {
                                parent = parent.AppendChild(doc.CreateElement(node));
                            }
                            else
                            {
                                parent = retNode;
                            }
                        }
                    }
                }

                return retNode;
            }
                
        }
    }
}
