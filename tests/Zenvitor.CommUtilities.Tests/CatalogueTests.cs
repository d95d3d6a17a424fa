using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
using Zenvitor.CommUtilities.Unlimited;
using ProductID = Zenvitor.CommUtilities.CommProduct.enumProductID;

namespace Zenvitor.CommUtilities.Tests
{
    public class CatalogueTests
    {
        private static string Year
        {
            get { return DateTime.Now.Year.ToString(); }
        }

        [Fact]
        public void ProductIdsAndIdentifies()
        {
            Assert.Contains(ProductID.StreamingAudioRecorder, CommProduct.GetAllProductIDs());
            Assert.Contains("video-editor-pro", CommProduct.GetAllProductIdentifies());
            Assert.Equal(ProductID.VideoEditorPro, CommProduct.GetProductID("video-editor-pro"));
            // An identify that is not in the catalogue gives ProductID.NONE rather than throwing.
            Assert.Equal(ProductID.NONE, CommProduct.GetProductID("no-such-product"));
            Assert.Equal("pdf-converter", CommProduct.GetProductIdentify(ProductID.PDFConverter));
        }

        [Fact]
        public void ProductInfoByLanguageWithFallbacks()
        {
            // For German, the name is localized and home and support get the /de path, while the
            // store and FAQ assertions expect the plain English URLs.
            CommProduct.CommProductInfo german = CommProduct.GetProductInfo(ProductID.StreamingAudioRecorder, "German", "");
            Assert.Equal("Streaming-Audio-Recorder", german.Name);
            Assert.Equal("https://www.zenvitor.com/store/streaming-audio-recorder", german.StoreUrl);
            Assert.Equal("https://www.zenvitor.com/faq/streaming-audio-recorder", german.FAQUrl);
            Assert.Equal("https://www.zenvitor.com/de", german.HomeUrl);
            Assert.Equal("https://www.zenvitor.com/de/support", german.SupportUrl);
            Assert.Contains(Year, german.CopyRight);
            Assert.Equal("streaming-audio-recorder", german.Identify);

            // French is expected to give the same name as English.
            CommProduct.CommProductInfo french = CommProduct.GetProductInfo(ProductID.ScreenRecorderPro, "French", "");
            Assert.Equal("Screen Recorder Pro", french.Name);

            // IsAdsVersion is static, so setting it affects every lookup; here it moves the
            // ChineseSimplified store to the .com.cn domain, and the finally sets it back to false
            // for the other tests.
            CommProduct.IsAdsVersion = true;
            try
            {
                string store = CommProduct.GetProductInfo(ProductID.StreamingAudioRecorder, "ChineseSimplified", "").StoreUrl;
                Assert.Equal("https://www.zenvitor.com.cn/store/streaming-audio-recorder", store);
            }
            finally
            {
                CommProduct.IsAdsVersion = false;
            }
        }

        [Fact]
        public void SpecialChannelAndAdsStore()
        {
            // The "partner" channel changes both the product name and the home URL. The German
            // partner lookup gets a localized edition name and a /de product URL.
            CommProduct.CommProductInfo partner = CommProduct.GetProductInfo(ProductID.VideoEditorPro, "English", "partner");
            Assert.Equal("Video Editor Pro Partner Edition", partner.Name);
            Assert.Equal("https://partner.zenvitor.com", partner.HomeUrl);
            CommProduct.CommProductInfo partnerDe = CommProduct.GetProductInfo(ProductID.VideoEditorPro, "German", "partner");
            Assert.Equal("Video-Editor Pro Partner-Edition", partnerDe.Name);
            Assert.Equal("https://www.zenvitor.com/de/video-editor-pro", partnerDe.ProductUrl);

            // The channel string picks the store: "ads-gg-de" keeps the .com store, while
            // "ads-bing-us" moves to the .us store with an .html suffix.
            Assert.Equal("https://www.zenvitor.com/store/background-eraser",
                CommProduct.GetProductInfo(ProductID.BackgroundEraser, "English", "ads-gg-de").StoreUrl);
            Assert.Equal("https://www.zenvitor.us/store/background-eraser.html",
                CommProduct.GetProductInfo(ProductID.BackgroundEraser, "English", "ads-bing-us").StoreUrl);
        }

        [Fact]
        public void CommonInfoByLanguage()
        {
            Assert.Contains(Year, CommProduct.GetCopyright("German"));
            Assert.Equal("https://www.zenvitor.com/support", CommProduct.GetSupportUrl("English"));
            Assert.Equal("https://www.zenvitor.cn", CommProduct.GetHomePage("ChineseSimplified"));
            Assert.Equal(new CommProduct.CommProductInfo().CopyRight, CommProduct.GetCopyright("French"));
        }

        [Fact]
        public void AppInfoReadsConfigIni()
        {
            // TrackInfo is Base64 of a JSON object; the test expects its appgaid value to come out
            // as Wxga.
            string track = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"appgaid\":\"G-42\"}"));
            // Writes the real config path, not a temp file, so the finally block must delete it or
            // later CommAppInfo instances would read it.
            File.WriteAllText(Config.AppConfigFile, "[Main]\nType=ads-gg-us\nBrowserType=ie11\nTrackInfo=" + track + "\nPackageType=7\nPurchaseType=1\n");
            try
            {
                CommAppInfo info = new CommAppInfo();
                // From the first ini: Type "ads-gg-us" sets IsToUsStore, PackageType=7 maps to
                // OfficalPackage, and PurchaseType=1 is read as given.
                Assert.True(info.IsToUsStore);
                Assert.Equal("ads-gg-us", info.AppType);
                Assert.Equal("ie11", info.BrowserType);
                Assert.Equal("G-42", info.Wxga);
                Assert.Equal(enumPackageType.OfficalPackage, info.PackageType);
                Assert.Equal(1, (int)info.PurchaseType);
                Assert.False(info.IsVolType);

                // Second ini: the AppType key wins over Type, GAID supplies Wxga when no TrackInfo
                // is present, and a missing PurchaseType reads as 0.
                File.WriteAllText(Config.AppConfigFile, "[Main]\nAppType=vol-x\nType=ignored\nGAID=G-7\nPackageType=2\n");
                info = new CommAppInfo();
                Assert.Equal("vol-x", info.AppType);
                Assert.Equal("G-7", info.Wxga);
                Assert.Equal(2, (int)info.PackageType);
                Assert.Equal(0, (int)info.PurchaseType);
                // An AppType starting with "vol-" counts as vol type, and no longer as a US-store
                // type.
                Assert.True(info.IsVolType);
                Assert.False(info.IsToUsStore);
            }
            finally
            {
                File.Delete(Config.AppConfigFile);
            }
        }

        [Fact]
        public void ChannelTypeRules()
        {
            // "APS-x" in capitals counts as ads, so the test expects APS as well as ads prefixes
            // to be accepted.
            Assert.True(CommAppInfo.IsAdsType("APS-x"));
            Assert.False(CommAppInfo.IsAdsType("vol-x"));
            // A bare "ads-gg" counts as Google US, as does "ads-gg-us", but "ads-gg-fr" does not.
            Assert.True(CommAppInfo.IsAdsGgUs("ads-gg"));
            Assert.True(CommAppInfo.IsAdsGgUs("ads-gg-us"));
            Assert.False(CommAppInfo.IsAdsGgUs("ads-gg-fr"));
            Assert.False(CommAppInfo.IsAdsBingUs("ads-bing-jp"));
            // "aps-bing-xx" counts as Bing US while "ads-bing-jp" does not, so only some country
            // suffixes exclude a value.
            Assert.True(CommAppInfo.IsAdsBingUs("aps-bing-xx"));
            Assert.False(CommAppInfo.IsAdsBingUs("ads-gg-us"));
            // "ging" is also expected to be a vol type.
            Assert.True(new CommAppInfo() { AppType = "ging" }.IsVolType);
        }

        [Fact]
        public void AppInfoVersionLanguageAndDictionary()
        {
            CommAppInfo info = new CommAppInfo() { Language = "Czech", Version = "v2.3.4 beta", AppType = "official" };
            info.AppID = ProductID.VideoEditorPro;
            info.CommProductInfo = CommProduct.GetProductInfo(info.AppID, info.Language, info.AppType);
            // "v2.3.4 beta" is expected to parse to 2.3.4, and VersionNumber joins those digits
            // into "234".
            Assert.Equal(new Version(2, 3, 4), info.ValidVersion);
            Assert.Equal("234", info.VersionNumber);
            // Czech is expected to give the code "cz", and the list "cz,cs" holds both forms.
            Assert.Equal("cz", info.LanguageCode);
            Assert.Equal("cz,cs", info.LanguageCodes);
            Assert.Equal("Video Editor Pro", info.LocalizedName);
            // After a set, LocalizedName returns the set value instead of the product info name.
            info.LocalizedName = "Mein Editor";
            Assert.Equal("Mein Editor", info.LocalizedName);

            int changed = 0;
            // Counts raises of the static event. The finally block unsubscribes it, so later tests
            // do not hit this handler.
            CommInfo.OnAppInfoChangedEventHandler handler = () => changed++;
            CommInfo.OnAppInfoChanged += handler;
            try
            {
                CommInfo.Init(new CommWindowInfo(), info, new CommUrlInfo());
                Assert.Same(info, CommInfo.AppInfo);
                // Assigning a new object with the same Language must not raise the event, so the
                // count stays 0.
                CommInfo.AppInfo = new CommAppInfo() { Language = "Czech", CommProductInfo = info.CommProductInfo };
                Assert.Equal(0, changed);
                // Puts info back (still Czech, so no raise), then changes its Language in place.
                // The German assignment that follows differs from English and raises exactly once.
                CommInfo.AppInfo = info;
                info.Language = "English";
                CommInfo.AppInfo = new CommAppInfo() { Language = "German", CommProductInfo = info.CommProductInfo };
                Assert.Equal(1, changed);

                var dict = info.ToDictionary();
                // The key order is asserted exactly, so adding, removing or reordering keys in
                // ToDictionary breaks this test.
                Assert.Equal(new[] { "computer_name", "id", "name", "brand", "localized_name", "version", "app_ver", "verify_ver", "type",
                    "package_type", "lang", "expire_date", "guid", "os_lang", "lang_code", "dpi_scale", "copyright" }, dict.Keys.ToArray());
                Assert.Equal("video-editor-pro", dict["name"]);
                Assert.Equal("2.3.4", dict["app_ver"]);
                // The test expects a DPI scale of 100, so a machine with other display scaling
                // fails here.
                Assert.Equal(100, dict["dpi_scale"]);
                Assert.Equal(32, ((string)dict["guid"]).Length);
                Assert.Contains(DateTime.Now.Year.ToString(), (string)dict["copyright"]);
            }
            finally
            {
                CommInfo.OnAppInfoChanged -= handler;
                // Leaves a fresh CommAppInfo in the static slot, so later tests do not see this
                // test's Czech/English info.
                CommInfo.AppInfo = new CommAppInfo();
            }
        }

        [Fact]
        public void SoftwareConfigureDefaults()
        {
            SoftwareConfigure configure = new SoftwareConfigure();
            // The default download folder is ZenvitorUnlimited\Download under My Documents.
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ZenvitorUnlimited", "Download"), configure.DownloadDir);
            Assert.True(configure.AutoInstall);
            // The bool is expected as the string "True" in the dictionary.
            Assert.Equal("True", configure.ToDictionary()["auto_install"]);
            Assert.Equal(configure.DownloadDir, configure.ToDictionary()["download_dir"]);
            Assert.Equal(string.Format("Download Dir: {0}, Install Dir: {1}, Auto Install: True", configure.DownloadDir, configure.InstallDir), configure.ToString());
        }
    }
}
