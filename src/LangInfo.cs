using System;
using System.Collections.Generic;
using System.Xml;

namespace Zenvitor.CommUtilities
{
	// One language as PrivateLang loads it: a local file, an embedded resource, or both.
	public class LangInfo : IComparable
	{
		private string _LanguageName;
		public string LanguageName {
			get { return _LanguageName; }
			set { _LanguageName = value; }
		}

		private string _DisplayName;
		public string DisplayName {
			get { return _DisplayName; }
			set { _DisplayName = value; }
		}

		private string _File;
		public string File {
			get { return _File; }
			set { _File = value; }
		}

		private XmlDocument _LocalXMLDocument;
		public XmlDocument LocalXMLDocument {
			get { return _LocalXMLDocument; }
			set { _LocalXMLDocument = value; }
		}

		private XmlDocument _ResourceXMLDocument;
		public XmlDocument ResourceXMLDocument {
			get { return _ResourceXMLDocument; }
			set { _ResourceXMLDocument = value; }
		}

		private System.Drawing.Image _Image;
		public System.Drawing.Image Image {
			get { return _Image; }
			set { _Image = value; }
		}

		private System.Drawing.Image _Image2x;
		public System.Drawing.Image Image2x {
			get { return _Image2x; }
			set { _Image2x = value; }
		}

		private Dictionary<string, string> _Attributes;
		public Dictionary<string, string> Attributes {
			get { return _Attributes; }
			set { _Attributes = value; }
		}

		// The local file is searched first, then the embedded resource.
		public List<KeyValuePair<string, XmlDocument>> XMLDocuments {
			get {
				List<KeyValuePair<string, XmlDocument>> docs = new List<KeyValuePair<string, XmlDocument>>();
				docs.Add(new KeyValuePair<string, XmlDocument>("local", LocalXMLDocument));
				docs.Add(new KeyValuePair<string, XmlDocument>("resource", ResourceXMLDocument));
				return docs;
			}
		}

		private Dictionary<string, Dictionary<string, string>> m_items = new Dictionary<string, Dictionary<string, string>>();
		public Dictionary<string, string> GetItems(string docKey)
		{
			Dictionary<string, string> items = null;
			m_items.TryGetValue(docKey, out items);
			return items;
		}

		public void SetItems(string docKey, Dictionary<string, string> items)
		{
			m_items[docKey] = items;
		}

		public int CompareTo(object obj)
		{
			return string.Compare(LanguageName, ((LangInfo)obj).LanguageName, StringComparison.Ordinal);
		}
	}
}
