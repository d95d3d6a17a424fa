/*
 * Manages translations as XML documents, one LangInfo per language, loaded from *.xml files in a
 * directory and from embedded resources. Init must run first. It reads the saved language name
 * from Config, builds m_langInfos and selects the current LangInfo. Get asks GetLangVal to search
 * the current language's documents, falls back to English if asked, and returns "#Key#" when
 * nothing is found. Setting CurrentLanguageName saves the choice through Config.SetLang and
 * switches the current entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using Microsoft.VisualBasic.CompilerServices;

namespace Zenvitor.CommUtilities
{
	// A simple language manager.
	internal class PrivateLang
	{
		/// <summary>
		/// Used with ApplicationDefaultNamespace by Utils.GetResource to find embedded XML and flag
		/// images, so set both before Init.
		/// </summary>
		private System.Reflection.Assembly _ApplicationAssembly;
		public System.Reflection.Assembly ApplicationAssembly {
			get { return _ApplicationAssembly; }
			set { _ApplicationAssembly = value; }
		}

		/// <summary>
		/// When set, it prefixes resource names, so sub dir "Res" and language "de" look up
		/// "Res.de.xml".
		/// </summary>
		private string _ApplicationAppResourceSubDir;
		public string ApplicationAppResourceSubDir {
			get { return _ApplicationAppResourceSubDir; }
			set { _ApplicationAppResourceSubDir = value; }
		}

		private string _ApplicationDefaultNamespace;
		public string ApplicationDefaultNamespace {
			get { return _ApplicationDefaultNamespace; }
			set { _ApplicationDefaultNamespace = value; }
		}

		public PrivateLang()
		{
			ApplicationAssembly = null;
			ApplicationAppResourceSubDir = null;
			ApplicationDefaultNamespace = null;
			m_curLanguageName = string.Empty;
			m_curLangInfo = null;
			m_langInfos = new List<LangInfo>();
			m_langDir = string.Empty;
			m_rootNodeName = string.Empty;
			m_englishLangInfo = null;
		}

		// DEFAULT LANGUAGE INFO
		private LangInfo m_englishLangInfo;
		private LangInfo EnglishLangInfo {
			get {
				// A found entry is cached. Without a LanguageName equal to "english" in any case,
				// this stays null and every access searches again.
				if (!ReferenceEquals(m_englishLangInfo, null)) {
				} else {
					foreach (LangInfo langInfo in m_langInfos) {
						if (langInfo.LanguageName.ToLower() == "english") {
							m_englishLangInfo = langInfo;
							break;
						}
					}
				}
				return m_englishLangInfo;
			}
		}

		// EXPOSE LANGUAGE INFOS
		public LangInfo[] LangInfos {
			get {
				if (m_langInfos != null) {
					// Returns a sorted copy, so callers cannot reorder the internal list. The
					// order comes from LangInfo's own comparison.
					LangInfo[] langInfosSortered = m_langInfos.ToArray();
					Array.Sort(langInfosSortered);
					return langInfosSortered;
				} else {
					return null;
				}
			}
		}

		// LOAD ALL LANGUAGES FROM LANG DIRECTORY AND RESOURCE STREAM
		public void Init(string LangDir = "", bool ReadImage = true, string[] AppResourceLanguages = null)
		{
			// Read before loading so that UpdateCurrentLangInfo can match it against the finished
			// list.
			m_curLanguageName = Config.GetLang();

			// LOAD FROM LANG DIRECTORY
			if (string.IsNullOrEmpty(LangDir)) {
				// default directory
				LangDir = Path.Combine(Application.StartupPath, "Lang");
			}

			// A missing directory is skipped silently, and m_langDir then stays empty for
			// GetCountryImage.
			if (Directory.Exists(LangDir)) {
				m_langDir = LangDir;

				// Each top-level element with a LangName attribute creates an entry named after
				// the file, so "de.xml" becomes "de" and LangName becomes the display name. A
				// malformed file makes Load throw out of Init.
				string[] fileArray = System.IO.Directory.GetFiles(LangDir, "*.xml", System.IO.SearchOption.TopDirectoryOnly);

				for (int i = 0; i < fileArray.Length; i++) {
					string langFileName = fileArray[i];
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.Load(langFileName);
					XmlNode rootNode = xmlDoc.SelectSingleNode("/");
					if (rootNode.HasChildNodes) {
						foreach (XmlNode node in rootNode.ChildNodes) {
							if (node.NodeType == XmlNodeType.Element) {
								if (node.Attributes["LangName"] != null) {
									m_rootNodeName = node.Name;

									LangInfo langInfo = new LangInfo();
									string languageName = Path.GetFileNameWithoutExtension(langFileName);

									langInfo.LocalXMLDocument = xmlDoc;
									langInfo.File = langFileName;
									langInfo.LanguageName = languageName;
									langInfo.DisplayName = node.Attributes["LangName"].Value;
									if (ReadImage) {
										langInfo.Image = this.GetCountryImage(languageName);
										langInfo.Image2x = this.GetCountryImage(languageName, true);
									}
									langInfo.Attributes = this.GetAttributesDict(node);

									this.m_langInfos.Add(langInfo);
								}
							}
						}
					}
				}
			}

			// LOAD FROM RESOURCE DIRECTORY
			if (ReferenceEquals(AppResourceLanguages, null)) {
			} else if (AppResourceLanguages.Length == 0) {
			} else {
				// A resource that is not found leaves xmlDoc empty; the root then has no children
				// and the language is skipped.
				foreach (string appResourceLanguageName in AppResourceLanguages) {
					XmlDocument xmlDoc = new XmlDocument();

					// sample: xxx.zh-Hans.xml
					string resourceName = string.Format("{0}.xml", appResourceLanguageName);
					if (!string.IsNullOrEmpty(ApplicationAppResourceSubDir)) {
						resourceName = string.Format("{0}.{1}.xml", ApplicationAppResourceSubDir, appResourceLanguageName);
					}
					Stream resStream = Utils.GetResource(resourceName, ApplicationAssembly, ApplicationDefaultNamespace);
					if (resStream != null) {
						xmlDoc.Load(resStream);
						resStream.Dispose();
					}
					XmlNode node = null;

					XmlNode rootNode = xmlDoc.SelectSingleNode("/");
					if (rootNode.HasChildNodes) {
						foreach (XmlNode childNode in rootNode.ChildNodes) {
							if (childNode.NodeType == XmlNodeType.Element) {
								if (childNode.Attributes["LangName"] != null) {
									node = childNode;
									break;
								}
							}
						}
					}
					if (!ReferenceEquals(node, null)) {
						bool langInfo_exists = false;
						foreach (LangInfo langInfo in m_langInfos) {
							// CompareString with false compares case-sensitively, so "de" and "DE"
							// are treated as different languages. A match from the directory gets
							// the resource document added, and its attributes are replaced by the
							// resource's.
							if (Operators.CompareString(langInfo.LanguageName, appResourceLanguageName, false) == 0) {
								langInfo.ResourceXMLDocument = xmlDoc;
								langInfo.Attributes = this.GetAttributesDict(node);
								langInfo_exists = true;
								break;
							}
						}
						// A language found only in resources gets an entry with no File.
						if (!langInfo_exists) {
							LangInfo langInfo = new LangInfo();
							langInfo.LanguageName = appResourceLanguageName;
							langInfo.DisplayName = node.Attributes["LangName"].Value;
							langInfo.ResourceXMLDocument = xmlDoc;
							if (ReadImage) {
								langInfo.Image = this.GetCountryImage(appResourceLanguageName);
								langInfo.Image2x = this.GetCountryImage(appResourceLanguageName, true);
							}
							langInfo.Attributes = this.GetAttributesDict(node);
							this.m_langInfos.Add(langInfo);
						}
					}

				}
			}

			UpdateCurrentLangInfo();
		}

		// MAIN EXPOSE METHOD
		public string Get(string Key, bool isAttrib = false, bool ReturnEnglishIfDoesnExist = false)
		{
			try {
				if (m_langInfos != null) {
					// If no current entry was matched, the lookup fails inside GetLangVal. The
					// result is then empty, or English when fallback is on.
					string ret = this.GetLangVal(m_curLangInfo, Key, isAttrib);
					if (string.IsNullOrEmpty(ret)) {
						if (ReturnEnglishIfDoesnExist)
							ret = this.GetLangVal(EnglishLangInfo, Key, isAttrib);
					}
					// An empty result and the sentinel both try English when allowed. Only the
					// sentinel turns into a marker, so a missing "Title" with fallback off gives
					// "#Title#".
					if (!string.IsNullOrEmpty(ret) && ret == "KEY_NOT_EXIST") {
						if (ReturnEnglishIfDoesnExist)
							ret = this.GetLangVal(EnglishLangInfo, Key, isAttrib);
						if (!ReturnEnglishIfDoesnExist || ret == "KEY_NOT_EXIST")
							return "#" + Key + "#";
					}

					return ret;
				} else {
					throw new Exception("Need to init first");
				}
			} catch (Exception ex) {
				Logger.e(ex);
			}
			return string.Empty;
		}

		/// <summary>
		/// Searches the LangInfo's XMLDocuments in order. "KEY_NOT_EXIST" is returned only when the
		/// last document misses; earlier misses move on to the next document, and an empty
		/// collection returns an empty string. isAttrib looks only at the root attributes gathered
		/// by Init.
		/// </summary>
		private string GetLangVal(LangInfo langInfo, string key, bool isAttrib)
		{
			if (isAttrib) {
				if (langInfo.Attributes.ContainsKey(key)) {
					return langInfo.Attributes[key];
				} else {
					return "KEY_NOT_EXIST";
				}
			} else {
				try {
					int loopCount = 0;
					foreach (var kv in langInfo.XMLDocuments) {
						if (kv.Value != null) {
							var xmlNode = kv.Value.DocumentElement;

							// A colon key is an XPath from the document element, so
							// "Form:Button:Text" first tries element Form/Button/Text.
							if (key.Contains(":")) {
								string xlnPath = key.Replace(":", "/");
								XmlNode node = xmlNode.SelectSingleNode(xlnPath);
								if (node != null) {
									return node.InnerText;
								} else {
									// It then tries attribute Text on element Form/Button.
									string lastKey = xlnPath.Substring(xlnPath.LastIndexOf("/") + 1);
									xlnPath = xlnPath.Substring(0, xlnPath.LastIndexOf("/"));
									node = xmlNode.SelectSingleNode(xlnPath);
									if (node != null) {
										if (node.Attributes[lastKey] != null) {
											return node.Attributes[lastKey].Value;
										} else {
											if (loopCount == langInfo.XMLDocuments.Count - 1)
												return "KEY_NOT_EXIST";
										}
									} else {
										if (loopCount == langInfo.XMLDocuments.Count - 1)
											return "KEY_NOT_EXIST";
									}
								}
							} else {
								try {
									// The first plain-key lookup in each document builds a
									// dictionary from child elements that have a name attribute,
									// mapping name to inner text and keeping the first of any
									// duplicate names. The dictionary is cached through SetItems
									// for later lookups.
									if (langInfo.GetItems(kv.Key) == null) {
										Dictionary<string, string> itemsDict = new Dictionary<string, string>();
										foreach (System.Xml.XmlNode n in xmlNode.ChildNodes) {
											if (n.Attributes != null) {
												System.Xml.XmlAttribute attrKey = n.Attributes["name"];
												if (attrKey != null) {
													if (!itemsDict.ContainsKey(attrKey.Value)) {
														itemsDict.Add(attrKey.Value, n.InnerText);
													}
												}
											}
										}
										langInfo.SetItems(kv.Key, itemsDict);
									}
								} catch (Exception) {
								}
								if (langInfo.GetItems(kv.Key).ContainsKey(key)) {
									return langInfo.GetItems(kv.Key)[key];
								} else {
									if (loopCount == langInfo.XMLDocuments.Count - 1)
										return "KEY_NOT_EXIST";
								}
							}
						} else {
							if (loopCount == langInfo.XMLDocuments.Count - 1)
								return "KEY_NOT_EXIST";
						}

						// Null documents are counted as well, so the last-document test stays
						// aligned with XMLDocuments.Count.
						loopCount += 1;
					}
				} catch (Exception ex) {
					Logger.e(ex);
				}
			}
			return string.Empty;
		}

		private string m_curLanguageName;
		public string CurrentLanguageName {
			get { return m_curLanguageName; }
			set {
				// Only update if value is different
				if (Operators.CompareString(value, m_curLanguageName, false) != 0) {

					m_curLanguageName = value;
					Config.SetLang(m_curLanguageName);
					this.UpdateCurrentLangInfo();
				}
			}
		}

		private LangInfo m_curLangInfo;
		private List<LangInfo> m_langInfos;
		private void UpdateCurrentLangInfo()
		{
			// The list is searched only when the current entry is missing or has another name. If
			// nothing matches, the previous entry stays selected.
			if (m_curLangInfo == null || (m_curLangInfo != null && Operators.CompareString(m_curLangInfo.LanguageName, m_curLanguageName, false) != 0)) {
				foreach (LangInfo langInfo in m_langInfos) {
					if (Operators.CompareString(langInfo.LanguageName, CurrentLanguageName, false) == 0) {
						m_curLangInfo = langInfo;
						break;
					}
				}
			}
		}

		private string m_langDir;
		private string m_rootNodeName;
		private System.Drawing.Image GetCountryImage(string langName, bool is2x = false)
		{
			try {
				string filename = string.Format("{0}.png", langName);
				if (is2x) {
					filename = string.Format("{0}@2x.png", langName);
				}

				// load primarily from external directory
				System.Drawing.Image img = null;
				string pathFile = Path.Combine(m_langDir, filename);
				if (System.IO.File.Exists(pathFile)) {
					// The bytes are copied into a MemoryStream, so the image holds memory rather
					// than the file.
					img = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(pathFile)));
				}
				if (!ReferenceEquals(img, null)) {
					if (img.Width > 0 && img.Height > 0) {
						return img;
					}
				}

				// built-in resource from assembly
				Stream stream = Utils.GetResource(filename, ApplicationAssembly, ApplicationDefaultNamespace);
				// try the resource subdir
				if ((ReferenceEquals(stream, null) && !string.IsNullOrEmpty(ApplicationAppResourceSubDir))) {
					stream = Utils.GetResource(string.Format("{0}.{1}", ApplicationAppResourceSubDir, filename), ApplicationAssembly, ApplicationDefaultNamespace);
				}
				if (ReferenceEquals(stream, null)) {
					stream = Utils.GetResource(filename, null);
				}

				if (!ReferenceEquals(stream, null)) {
					img = System.Drawing.Image.FromStream(stream);
					if (!ReferenceEquals(img, null)) {
						if (img.Width > 0 && img.Height > 0) {
							return img;
						}
					}
				}
			} catch (Exception ex) {
			}
			return null;
		}

		private Dictionary<string, string> GetAttributesDict(System.Xml.XmlNode node)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			// Takes every attribute of the root element, LangName included. Well-formed XML cannot
			// repeat an attribute name, so Add does not hit duplicates.
			foreach (System.Xml.XmlAttribute attribute in node.Attributes) {
				string attrName = attribute.Name;
				string attrValue = attribute.Value;
				result.Add(attrName, attrValue);
			}
			return result;
		}
	}
}
