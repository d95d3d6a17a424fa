/*
 * Checks Lang, which loads XML language files from a folder and answers text lookups for the
 * current language, and its common texts via GetComm. Lookups cover plain items, Parent:child
 * elements or attributes, and root attributes. They also cover fallback to English or embedded
 * resources, and a #name# marker when nothing matches. The chosen language persists across Init
 * calls, so the test sets English back at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Zenvitor.CommUtilities.Tests
{
    public class TranslationTests
    {
        private static string WriteLanguageFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "zv-lang-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "English.xml"),
                "<?xml version=\"1.0\"?><Lang LangName=\"English\" Author=\"en-team\">" +
                "<item name=\"Hello\">Hello</item><item name=\"OnlyEnglish\">Only in English</item>" +
                "<Menu title=\"Menu title\"><File>File</File></Menu></Lang>");
            // The German file has a comment before its root and lacks OnlyEnglish and Author, so
            // those lookups need the English fallback.
            File.WriteAllText(Path.Combine(dir, "German.xml"),
                "<?xml version=\"1.0\"?><!-- German texts --><Lang LangName=\"Deutsch\">" +
                "<item name=\"Hello\">Hallo</item><Menu title=\"Menütitel\"><File>Datei</File></Menu></Lang>");
            return dir;
        }

        [Fact]
        public void ComponentTextsFollowTheCurrentLanguage()
        {
            string dir = WriteLanguageFiles();
            Lang.Init(dir, false, new[] { "German", "French" });
            Lang.CurrentLanguageName = "English";
            // English is listed though not requested, and the list is sorted by name. French has
            // no file here yet still gets a display name and texts.
            Assert.Equal(new[] { "English", "French", "German" }, Lang.LangInfos.Select(l => l.LanguageName).ToArray());
            Assert.Equal("Français", Lang.LangInfos[1].DisplayName);

            int changed = 0;
            Lang.CurrentLanguageChangedEventHandler handler = (s, e) => changed++;
            Lang.CurrentLanguageChanged += handler;
            Lang.CurrentLanguageName = "German";
            Lang.CurrentLanguageChanged -= handler;
            Assert.Equal(1, changed);

            Assert.Equal("Hallo", Lang.Get("Hello"));
            // FromResource is in neither file, so this text comes from the embedded resources.
            Assert.Equal("Aus der Ressource", Lang.Get("FromResource"));
            Assert.Equal("Datei", Lang.Get("Menu:File"));
            // Menu:title reads the title attribute of Menu, while Menu:File reads its child
            // element.
            Assert.Equal("Menütitel", Lang.Get("Menu:title"));
            Assert.Equal("Deutsch", Lang.Get("LangName", true));
            // A missing key comes back as #key#. A third argument of true falls back to English
            // instead, and a second argument of true reads a root attribute.
            Assert.Equal("#OnlyEnglish#", Lang.Get("OnlyEnglish"));
            Assert.Equal("Only in English", Lang.Get("OnlyEnglish", false, true));
            Assert.Equal("en-team", Lang.Get("Author", true, true));

            // The choice persists: a later Init starts in German.
            Lang.Init(dir, false, new[] { "French" });
            Assert.Equal("German", Lang.CurrentLanguageName);
            Assert.Equal("Hallo", Lang.Get("Hello"));
            Lang.CurrentLanguageName = "French";
            Assert.Equal("Bonjour", Lang.Get("Hello"));
            // Set back to English because the choice persists into later tests.
            Lang.CurrentLanguageName = "English";
        }

        [Fact]
        public void GetWithoutInitFailsLoudly()
        {
            // Called through reflection, the calling assembly is one that never ran Init.
            MethodInfo get = typeof(Lang).GetMethod("get_CurrentLanguageName");
            TargetInvocationException ex = Assert.Throws<TargetInvocationException>(() => get.Invoke(null, null));
            Assert.Contains("forgot call the Init function", ex.InnerException.Message);
        }

        [Fact]
        public void CommonTextsFallBackToEnglish()
        {
            CommInfo.AppInfo = new CommAppInfo() { Language = "German" };
            Assert.Equal("Schließen", Lang.GetComm("Close"));
            // The second argument is appended to the translated text.
            Assert.Equal("Abbrechen:", Lang.GetComm("Cancel", ":"));
            // Back has no German text and falls back to English. An unknown key gives #key#, and
            // an unknown language gives English throughout.
            Assert.Equal("Back", Lang.GetComm("Back"));
            Assert.Equal("#Nothing#", Lang.GetComm("Nothing"));

            CommInfo.AppInfo = new CommAppInfo() { Language = "Klingon" };
            Assert.Equal("Close", Lang.GetComm("Close"));
            CommInfo.AppInfo = new CommAppInfo();
        }
    }
}
