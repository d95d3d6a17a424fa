/*
 * Loads product details from embedded JSON resources into static dictionaries and answers lookups
 * by product id, identifier and language. Three lazy initialisers each fill their own cache once
 * under their own lock: shared per-language defaults, per-product localized entries, and special
 * per-distribution-type entries. Lookups fall back in steps: special entry, then the general
 * product entry, then its "en" entry, then the shared per-language defaults. Returned
 * CommProductInfo objects are the cached instances, so fallback fills and id stamping written into
 * them last for later callers. The static IsAdsVersion flag changes StoreUrl on every read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Resources;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;


namespace Zenvitor.CommUtilities
{
    //1、关于产品信息，统一整理为两个文档CommProductInfo.json和CommProducts.json
    //2、CommProducts.json使用AppID作为key来存储产品信息，包括识别标识、品牌以及按语言区分的产品名称和各种网址
    //3、CommProductInfo.json使用语言作为key来存储产品信息，主要用来存储版权和与获取语言对应的Url
    public class CommProduct
    {
        /// <summary>
        /// Process-wide switch read by every CommProductInfo.StoreUrl getter, so setting it changes
        /// the store link of every instance at once, including the cached ones.
        /// </summary>
        private static bool _IsAdsVersion = false;
        public static bool IsAdsVersion { get => _IsAdsVersion; set => _IsAdsVersion = value; }

        /// <summary>
        /// Plain holder for one product's branding, text and links; the loaders fill it from JSON
        /// and the lookups fill its empty fields from fallback entries.
        /// </summary>
        public class CommProductInfo
        {
            private string _StoreUrl;
            private string _HomeUrl;
            private string _SupportUrl;
            private string _CopyRight;
            private enumProductID _ID;
            private string _Identify;
            private string _Brand;
            private string _Name;
            public CommProductInfo()
            {
                _StoreUrl = string.Empty;
                HomeUrl = "https://www.zenvitor.com";
                SupportUrl = "https://www.zenvitor.com/support";
                CopyRight = "Copyright © 2022 Ixrerio Technology Co.,Ltd. All Rights Reserved";
                ID = enumProductID.NONE;
                Identify = string.Empty;
                Brand = "Zenvitor";
                Name = string.Empty;
                ProductUrl = string.Empty;
                ForumUrl = string.Empty;
                FAQUrl = string.Empty;
                UserGuideUrl = string.Empty;
                VideoGuideUrl = string.Empty;
            }

            /// <summary>
            /// 产品首页
            /// </summary>
            public string HomeUrl
            {
                get => _HomeUrl;
                set => _HomeUrl = value;
            }

            /// <summary>
            /// 产品支持
            /// </summary>
            public string SupportUrl
            {
                get => _SupportUrl;
                set => _SupportUrl = value;
            }

            /// <summary>
            /// 版权
            /// </summary>
            public string CopyRight
            {
                get => _CopyRight;
                set => _CopyRight = value;
            }

            /// <summary>
            /// 产品ID
            /// </summary>
            public enumProductID ID
            {
                get => _ID;
                set => _ID = value;
            }

            /// <summary>
            /// 产品标识
            /// </summary>
            public string Identify
            {
                get => _Identify;
                set => _Identify = value;
            }

            /// <summary>
            /// 品牌
            /// </summary>
            public string Brand
            {
                get => _Brand;
                set => _Brand = value;
            }
            /// <summary>
            /// 产品名称
            /// </summary>
            public string Name
            {
                get => _Name;
                set => _Name = value;
            }

            /// <summary>
            /// 购物链接
            /// </summary>
            public string StoreUrl
            {
                // Only the getter rewrites; the stored value is never changed, so clearing
                // IsAdsVersion restores the original link on the next read.
                get
                {
                    if (CommProduct.IsAdsVersion)
                    {
                        // In ads mode one domain substring is swapped for a longer one each time
                        // the link is read. A link without that substring is returned unchanged.
                        return _StoreUrl.Replace("zenvitor.cn", "zenvitor.com.cn");
                    }
                    else
                    {
                        return _StoreUrl;
                    }
                }
                set
                {
                    _StoreUrl = value;
                }
            }
            /// <summary>
            /// 商品详细链接
            /// </summary>
            public string ProductUrl
            {
                get => _ProductUrl;
                set => _ProductUrl = value;
            }
            /// <summary>
            /// 论坛链接
            /// </summary>
            public string ForumUrl
            {
                get => _ForumUrl;
                set => _ForumUrl = value;
            }
            /// <summary>
            /// FAQ链接
            /// </summary>
            public string FAQUrl
            {
                get => _FAQUrl;
                set => _FAQUrl = value;
            }
            private string _ProductUrl;
            private string _ForumUrl;
            private string _FAQUrl;
            private string _UserGuideUrl;
            private string _VideoGuideUrl;

            public string UserGuideUrl { get => _UserGuideUrl; set => _UserGuideUrl = value; }
            public string VideoGuideUrl { get => _VideoGuideUrl; set => _VideoGuideUrl = value; }
            /// <summary>
            /// Writes one "Label: value" line per field, each ended with CRLF. StoreUrl is read
            /// through its getter, so the text shows the ads-mode rewrite when IsAdsVersion is set.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("ID: {0}{1}", this.ID, "\r\n"));
                sb.Append(string.Format("Brand: {0}{1}", this.Brand, "\r\n"));
                sb.Append(string.Format("Identify: {0}{1}", this.Identify, "\r\n"));
                sb.Append(string.Format("Name: {0}{1}", this.Name, "\r\n"));
                sb.Append(string.Format("StoreUrl: {0}{1}", this.StoreUrl, "\r\n"));
                sb.Append(string.Format("ProductUrl: {0}{1}", this.ProductUrl, "\r\n"));
                sb.Append(string.Format("ForumUrl: {0}{1}", this.ForumUrl, "\r\n"));
                sb.Append(string.Format("HomeUrl: {0}{1}", this.HomeUrl, "\r\n"));
                sb.Append(string.Format("SupportUrl: {0}{1}", this.SupportUrl, "\r\n"));
                sb.Append(string.Format("UserGuideUrl: {0}{1}", this.UserGuideUrl, "\r\n"));
                sb.Append(string.Format("VideoGuideUrl: {0}{1}", this.VideoGuideUrl, "\r\n"));
                sb.Append(string.Format("CopyRight: {0}{1}", this.CopyRight, "\r\n"));
                return sb.ToString();
            }
        }


        /// <summary>
        /// Numeric values mirror the "id" field of the products resource and have gaps. The loaders
        /// cast raw ints to this type, so ids without a named member still come through as bare
        /// numbers, and their ToString gives digits instead of a name.
        /// </summary>
        [Obsolete()]
        public enum enumProductID
        {
            NONE = 0,

            YouTubeDownloader = 1,

            VideoDownloadCapture = 2,

            VideoConverterStudio = 3,

            YouTubeToMP3 = 4,

            YouTubeMusicConverter = 5,

            EpisodeDownloader = 6,

            AMVConverterStudio = 7,

            FreeMusicDownloader = 8,

            YouTubeDownloaderSuite = 9,

            VideoDownloaderSuite = 10,

            StreamingVideoRecorder = 11,

            MKVConverterStudio = 12,

            StreamingVideoCapture = 13,

            StreamingMediaRecorder = 14,

            ShutdownAssistant = 15,

            ScreenRecordingSuite = 16,

            StreamingAudioRecorder = 17,

            StreamingMusicRecorder = 18,

            OnlineScreenRecorder = 35,

            FreeScreenRecorder = 36,

            OnlineAudioRecorder = 37,

            ScreenRecorderPro = 38,

            FreeAudioRecorder = 39,

            FreeYouTubeDownloader = 43,

            FreeScreenCapture = 46,

            ScreenCapturePro = 47,

            PhoneManager = 49,

            iPhoneSMSBackup = 51,

            PhoneTransfer = 53,

            OnlineLauncher = 67,

            WorkRemotely = 68,

            VideoEditorPlugin = 75,

            OnlinePhoneManager = 76,

            OnlineVideoDownloader = 78,

            OnlineScreenCapture = 81,

            OnlineAudioEditor = 83,

            iOSRecorder = 85,

            OnlineVideoConverter = 90,

            ShowMoreOnlineScreenRecorder = 91,

            PhotoViewer = 92,

            ShowMoreScreenRecorder = 94,

            AndroidRecorder = 100,

            VideoEditorPro = 107,

            OnlineAndroidRecorder = 108,

            OnlineiOSRecorder = 109,

            iOSRecorderPlugin = 110,

            ApowerMirror = 113,

            Unlimited = 120,

            ApowerPDF = 124,

            DVDCreator = 130,

            VelreDexVideoMaster = 133,

            DataRecovery = 134,

            OnlinePDFEditor = 135,

            VelreDexScreenGrabberPro = 137,

            VelreDexiPhoneScreenRecorder = 138,

            IxdadorUnlimited = 139,

            VelreDexPDFWriter = 145,

            VelreDexOnlineAudioRecorder = 146,

            VelreDexOnlineScreenRecorder = 147,

            VelreDexScreenGrabberFree = 148,

            VelreDexOnlineVideoDownloader = 149,

            VelreDexOnlineVideoConverter = 150,

            VelreDexMusicRecorder = 153,

            VelreDexVideoKeeper = 154,

            AirMoreA1 = 157,

            VelreDexDiskRecovery = 158,

            HeicConverter = 160,

            OnlineHeicConverter = 162,

            HEICPhotoViewer = 163,

            FreeHeicConverter = 164,

            ApowerRec = 166,

            ApowerManager = 168,

            ApowerShow = 170,

            VelreDexRec = 174,

            VelreDexVideoEditor = 175,

            OnlineApowerShow = 177,

            LightMakeRender = 178,

            VelreDexJPVideoEditor = 181,

            VelreDexJPScreenGrabberPro = 182,

            VelreDexJPVideoKeeper = 183,

            VelreDexJPVideoMaster = 184,

            LightMVRender = 189,

            OnlineVideoEditor = 190,

            ApowerRescue = 191,

            VelreDexJPiPhoneScreenRecorder = 195,

            iOSScreenshotPlugin = 197,

            VelreDexPDFConverterPro = 201,

            VideoDownloadCapturePluginYouget = 203,

            VideoDownloadCapturePluginHelper = 204,

            VideoDownloadCapturePluginSpider = 205,

            PDFConverter = 206,

            ApowerPDFConverter = 207,

            VelreDexiOSRecovery = 209,

            OCR = 213,

            VelreDexiOSRecovery_new = 217,

            BeeCut = 221,

            IxdadorVideoKeeper = 233,

            IxdadorVideoMaster = 235,

            IxdadorScreenGrabberPro = 237,

            IxdadorMusicRecorder = 241,

            IxdadorDiskRecovery = 243,

            VelreDexPDFConverterLite = 257,

            VelreDexPDFEditorLite = 259,

            ShowMore = 261,

            WatermarkRemover = 267,

            ShowmoreOnlineLauncher = 269,

            ApowerCompress = 275,

            VelreDexWatermarkEraser = 279,

            IxdadorVideoConverterPlugin = 281,

            SoftwareLauncher = 287,

            RecCloudOnlineScreenRecorder = 289,

            WebRecCloudVIP = 293,

            OnlineFileCompressor = 297,

            OnlineWatermarkManager = 305,

            Mindmap = 313,

            Pricedifference = 319,

            GifEditor = 321,

            RecCloudScreenRecorder = 329,

            CADViewer = 331,

            VelreDexMirror = 333,

            IOSUnlocker = 339,

            LightMV = 341,

            Flowchart = 347,

            LetsView = 349,

            VelreDexiOSUnlock = 351,

            BackgroundEraser = 361,

            GameRecorder = 371,

            Gameplay = 373,

            DrateVanVideoEditor = 377,

            DrateVanVideoEditor_new = 379,

            VelreDexVideoEditorPro = 383,

            ScreenRecorderPlugin = 389,

            AudioRecorderGenius = 393,

            PDFCompressor = 405,

            ApowerRecover = 406,

            Selrovan = 407,

            DrateVanApowerREC = 408,

            ApowerCollage = 411,

            ApowerGraf = 413,

            VideoCruise = 414,

            EvviriaREC = 415,

            LetsViewEnterprise = 420,

            SuperCut = 421,

            LetsviewDrawing = 422,

            Evdenex = 423,

            SelrovanStreamAssistant = 424,

            SelrovanTMStreamAssistant = 425,

            SelrovanKSstreamAssistant = 426,

            SelrovanTikstreamAssistant = 427,

            Veditor = 431,

            DrateVanApowerPDF = 443,

            PriviviaApowerMirror = 444,

            AndroidPriviviaApowerMirror = 445,

            Casttingo = 458
        }

        /// <summary>
        /// 初始化公共的产品信息，读取资源中的CommProductInfo.json
        /// </summary>
        private static void InitCommProductInfo()
        {
            // Each initialiser has its own lock, and InitProductInfo calls in here while holding
            // its own. The lock order is always product lock first, then this one.
            lock (m_syncLock_InitCommProductInfo)
            {
                try
                {
                    Logger.i("Begin init CommProductInfo.");
                    // The null check sits inside the lock, so concurrent first callers parse the
                    // resource only once and later calls return immediately.
                    if (m_comm_product_info == null)
                    {
                        m_comm_product_info = new Dictionary<string, CommProductInfo>();
                        // The resource is expected to hold an object whose "zenvitor" key is an
                        // array of per-language entries. A parse failure is caught below and
                        // handed to Logger.e.
                        JObject productInfoObj = JObject.Parse(Utils.GetStringFromStream(Utils.GetResource("CommProductInfo.json")));
                        if (productInfoObj != null && productInfoObj["zenvitor"] != null)
                        {
                            JArray itemObj = (JArray)productInfoObj["zenvitor"];
                            foreach (JToken item in itemObj)
                            {
                                // "lang" may name several languages at once. Lang.GetLangCodes
                                // expands it into the keys that share this one entry.
                                object langCodes = Utils.GetJsonValueFromKey((JObject)item, "lang", "");
                                CommProductInfo info = new CommProductInfo();
                                info.CopyRight = Utils.GetJsonValueFromKey((JObject)item, "copyright", "").ToString().Replace("2016", DateTime.Now.Year.ToString());
                                info.HomeUrl = Conversions.ToString(Utils.GetJsonValueFromKey((JObject)item, "homepage", ""));
                                // The support link is always derived as the homepage plus
                                // "/support", whatever the JSON holds. For example, homepage H
                                // gives H/support.
                                info.SupportUrl = string.Format("{0}/{1}", info.HomeUrl, "support");

                                // The same info object is stored under every code in the list.
                                // When two entries claim one code, the first entry read keeps it.
                                foreach (string langCode in Lang.GetLangCodes(Conversions.ToString(langCodes)))
                                {
                                    if (!m_comm_product_info.ContainsKey(langCode))
                                    {
                                        m_comm_product_info.Add(langCode, info);
                                    }
                                }
                            }
                        }
                        // Always added after the array has been read, so GetCommProductInfo has a
                        // fallback for any unknown language. Here it is a freshly built object
                        // carrying the constructor defaults.
                        m_comm_product_info.Add("default", new CommProductInfo());
                    }
                    Logger.i("End init CommProductInfo.");
                }
                catch (Exception ex)
                {
                    Logger.e(ex);
                }
            }

        }



        /// <summary>
        /// 获取基本的，根据语言决定的常用Url
        /// </summary>
        /// <param name="langName"></param>
        /// <returns></returns>
        private static CommProductInfo GetCommProductInfo(string langName)
        {
            // Runs the lazy load on every call; after the first successful load this only takes
            // and releases the lock.
            InitCommProductInfo();
            CommProductInfo info;
            // The language name is turned into a code first, because the dictionary is keyed by
            // the codes from GetLangCodes, not by names.
            string langCode = Lang.GetLangCode(langName);
            if (m_comm_product_info.ContainsKey(langCode))
            {
                info = m_comm_product_info[langCode];
            }
            else
            {
                // Any code without an entry gets the shared "default" object, so this never
                // returns null once initialisation has completed.
                info = m_comm_product_info["default"];
            }
            return info;
        }

        /// <summary>
        /// 从资源中读取指定应用的产品信息
        /// </summary>
        /// <param name="appName"></param>
        /// <returns></returns>
        private static JArray GetProductJsonFromResource(string appName)
        {
            // Reads the resource named after the app, for example an appName of A gives
            // CommProductInfo-A.json.
            string productInfoString = Utils.GetStringFromStream(Utils.GetResource(string.Format("CommProductInfo-{0}.json", appName)));
            if (!string.IsNullOrEmpty(productInfoString))
            {
                JObject productInfoObj = JObject.Parse(productInfoString);
                if (productInfoObj != null)
                {
                    // The array is expected under a key equal to appName. A missing key yields
                    // null; a non-array value makes the cast throw InvalidCastException.
                    return (JArray)productInfoObj[appName];
                }
            }
            // Reached when the resource text is null or empty.
            return null;
        }

        /// <summary>
        /// 通过Json解析出产品的基本信息
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private static CommProductInfo ParseProductInfoFromJson(JToken item, bool special)
        {
            CommProductInfo info = new CommProductInfo();
            // Every field is read through Utils.GetJsonValueFromKey with an empty-string fallback
            // and converted with Conversions.ToString. Item must be a JObject, or the cast throws.
            info.Name = Conversions.ToString(Utils.GetJsonValueFromKey((JObject)item, "name", ""));
            info.ProductUrl = Conversions.ToString(Utils.GetJsonValueFromKey((JObject)item, "product_url", ""));
            info.StoreUrl = Conversions.ToString(Utils.GetJsonValueFromKey((JObject)item, "order_url", ""));
            info.ForumUrl = Conversions.ToString(Utils.GetJsonValueFromKey((JObject)item, "forum_url", ""));
            info.FAQUrl = Conversions.ToString(Utils.GetJsonValueFromKey((JObject)item, "faq_url", ""));
            info.SupportUrl = Conversions.ToString(Utils.GetJsonValueFromKey((JObject)item, "support_url", ""));
            info.CopyRight = Conversions.ToString(Utils.GetJsonValueFromKey((JObject)item, "copyright", ""));
            info.HomeUrl = Conversions.ToString(Utils.GetJsonValueFromKey((JObject)item, "home_url", ""));
            info.UserGuideUrl = Conversions.ToString(Utils.GetJsonValueFromKey((JObject)item, "guide_url", ""));
            info.VideoGuideUrl = Conversions.ToString(Utils.GetJsonValueFromKey((JObject)item, "guide_video", ""));

            // HomeUrl is derived only when the JSON gave no home link but did give a product link,
            // and only for special-channel entries.
            if (string.IsNullOrEmpty(info.HomeUrl) && !string.IsNullOrEmpty(info.ProductUrl))
            {
                if (special == true)
                {
                    try
                    {
                        // Keeps just the scheme and host, joined by "://", and drops any path,
                        // port and query. A relative or malformed product link throws, the
                        // exception is swallowed, and HomeUrl stays empty.
                        Uri uri = new Uri(info.ProductUrl);
                        info.HomeUrl = string.Format("{0}://{1}", uri.Scheme, uri.Host);
                    }
                    catch (Exception ex)
                    {

                    }
                }
            }
            return info;
        }


        /// <summary>
        /// 初始化所有产品Url及对应关系资料
        /// </summary>
        private static void InitProductInfo()
        {
            // Loads CommProducts.json once into three maps: id to identifier, id to the raw
            // "items" token, and id text to a per-language entry dictionary.
            lock (m_syncLock_InitProductInfo)
            {
                try
                {
                    // All three maps are rebuilt together when any one is null, so they are always
                    // populated from the same pass.
                    if (m_product_detail_info == null || m_product_id_identify_map == null || m_product_id_items_map == null)
                    {
                        m_product_detail_info = new Dictionary<string, Dictionary<string, CommProductInfo>>();
                        m_product_id_identify_map = new Dictionary<int, string>();
                        m_product_id_items_map = new Dictionary<int, object>();
                        // Expects a root "products" array whose elements carry "id", "identify",
                        // "brand" and an "items" array of localized entries.
                        string productsJson = Utils.GetStringFromStream(Utils.GetResource("CommProducts.json"));
                        JObject o = JObject.Parse(productsJson);
                        var productsObj = (JArray)o["products"];
                        foreach (JToken item in productsObj)
                        {
                            // A missing id becomes 0. Ids must be unique, because Add throws on a
                            // repeat; the exception is caught below and handed to Logger.e.
                            int appID = Convert.ToInt32(Utils.GetJsonValueFromKey((JObject)item, "id", 0));
                            string identify = Conversions.ToString(Utils.GetJsonValueFromKey((JObject)item, "identify", string.Empty));
                            // Kept as the raw token, which is null when "items" is absent.
                            // GetProductAllLocalizedInfo hands it back as is.
                            JToken itemsObj = item["items"];
                            Dictionary<string, CommProductInfo> productInfos = new Dictionary<string, CommProductInfo>();
                            // Registered before the items are checked, so a product with no usable
                            // "items" still has an identifier and an empty localized dictionary.
                            m_product_id_identify_map.Add(appID, identify);
                            m_product_id_items_map.Add(appID, itemsObj);

                            // Only a real JArray is walked; any other shape of "items" leaves this
                            // product's dictionary empty.
                            if (itemsObj != null && itemsObj.GetType() == typeof(JArray))
                            {
                                foreach (JToken itemObj in (IEnumerable)itemsObj)
                                {
                                    // General entries pass special as false, so HomeUrl is never
                                    // derived from the product link here. The empty HomeUrl is
                                    // filled from the shared defaults instead.
                                    CommProductInfo info = ParseProductInfoFromJson(itemObj, false);
                                    // Brand sits on the product, not on each localized item, so
                                    // every localized entry copies it from the parent.
                                    info.Brand = Conversions.ToString(Utils.GetJsonValueFromKey((JObject)item, "brand", string.Empty));

                                    // A single "lang" value drives both the fallback lookup and
                                    // the dictionary keys below.
                                    object langCodes = Utils.GetJsonValueFromKey((JObject)itemObj, "lang", "");
                                    var commInfo = GetCommProductInfo(Conversions.ToString(langCodes));
                                    if (commInfo != null)
                                    {
                                        // The fallback applies only to empty fields. A value given
                                        // in the item always wins over the per-language default.
                                        if (string.IsNullOrEmpty(info.CopyRight))
                                        {
                                            info.CopyRight = commInfo.CopyRight;
                                        }

                                        if (string.IsNullOrEmpty(info.HomeUrl))
                                        {
                                            info.HomeUrl = commInfo.HomeUrl;
                                        }

                                        if (string.IsNullOrEmpty(info.SupportUrl))
                                        {
                                            info.SupportUrl = commInfo.SupportUrl;
                                        }
                                    }
                                    // As with the shared defaults, one object is stored under each
                                    // listed code and the first item wins a contested code.
                                    foreach (string langCode in Lang.GetLangCodes(Conversions.ToString(langCodes)))
                                    {
                                        if (!productInfos.ContainsKey(langCode))
                                        {
                                            productInfos.Add(langCode, info);
                                        }
                                    }
                                }
                            }
                            // Keyed by the decimal text of the id, for example 166 becomes "166",
                            // which is how the lookups below build their keys.
                            m_product_detail_info.Add(Convert.ToString(appID), productInfos);
                        }

                    }
                }
                catch (Exception ex)
                {
                    Logger.e(ex);
                }
            }

        }

        /// <summary>
        /// 初始化特殊商品信息
        /// </summary>
        private static void InitSpecialProductInfo()
        {
            // Loads CommSpecialProductInfo.json once. Each product maps keys of the form "type" or
            // "type-lang" to entries.
            lock (m_syncLock_InitSpecialProductInfo)
            {
                try
                {
                    // The null check inside the lock keeps concurrent first callers from loading
                    // twice.
                    if (m_special_product_detail_info == null)
                    {
                        m_special_product_detail_info = new Dictionary<string, Dictionary<string, CommProductInfo>>();
                        // Same root shape as the general products file, but each item carries a
                        // distribution "type" and may nest its own per-language "items".
                        string productsJson = Utils.GetStringFromStream(Utils.GetResource("CommSpecialProductInfo.json"));
                        JObject o = JObject.Parse(productsJson);
                        JArray productsObj = (JArray)o["products"];

                        foreach (JToken item in productsObj)
                        {
                            int appID = Convert.ToInt32(Utils.GetJsonValueFromKey((JObject)item, "id", 0));
                            string identify = Conversions.ToString(Utils.GetJsonValueFromKey((JObject)item, "identify", string.Empty));
                            JToken itemsObj = item["items"];
                            Dictionary<string, CommProductInfo> productInfos = new Dictionary<string, CommProductInfo>();
                            // Products without an items array are still registered, with an empty
                            // dictionary.
                            if (itemsObj != null && itemsObj.GetType() == typeof(JArray))
                            {
                                foreach (JToken itemObj in (IEnumerable)itemsObj)
                                {
                                    // Type is read before parsing because it becomes the
                                    // dictionary key. An item with an empty type, and all its
                                    // nested language entries, is skipped entirely.
                                    object distType = Utils.GetJsonValueFromKey((JObject)itemObj, "type", "");
                                    // Special entries pass special as true, so an entry with only
                                    // a product link gets a HomeUrl of that link's scheme and
                                    // host.
                                    CommProductInfo info = ParseProductInfoFromJson(itemObj, true);
                                    info.Brand = Conversions.ToString(Utils.GetJsonValueFromKey((JObject)item, "brand", string.Empty));

                                    // For example, type T gives the key "T", and a nested language
                                    // entry with lang L gives "T-L". The first item to claim a key
                                    // keeps it.
                                    if (!string.IsNullOrEmpty(Conversions.ToString(distType)))
                                    {
                                        if (!productInfos.ContainsKey(Conversions.ToString(distType)))
                                        {
                                            productInfos.Add(Conversions.ToString(distType), info);
                                        }

                                        // The nested value is walked as IEnumerable, so it is
                                        // expected to be an array of objects that each have a
                                        // non-empty "lang". Entries with an empty lang are
                                        // skipped.
                                        if (itemObj["items"] != null)
                                        {
                                            foreach (JToken itemLangsObj in (IEnumerable)itemObj["items"])
                                            {
                                                object langCode = Utils.GetJsonValueFromKey((JObject)itemLangsObj, "lang", "");
                                                if (!string.IsNullOrEmpty(Conversions.ToString(langCode)))
                                                {
                                                    CommProductInfo infoLang = ParseProductInfoFromJson(itemLangsObj, true);
                                                    infoLang.Brand = Conversions.ToString(Utils.GetJsonValueFromKey((JObject)item, "brand", string.Empty));
                                                    // The lang value is used exactly as written in the
                                                    // JSON. The lookup builds its key from
                                                    // Lang.GetLangCode, so the two must agree for the
                                                    // language-specific entry to be found.
                                                    string key = string.Format("{0}-{1}", distType, langCode);
                                                    if (!productInfos.ContainsKey(key))
                                                    {
                                                        productInfos.Add(key, infoLang);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // A repeated product id keeps its first dictionary instead of
                            // throwing, unlike the general loader.
                            if (!m_special_product_detail_info.ContainsKey(Convert.ToString(appID)))
                            {
                                m_special_product_detail_info.Add(Convert.ToString(appID), productInfos);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log.e(ex);
                }
            }
        }

        /// <summary>
        /// 获取产品标识
        /// </summary>
        /// <param name="appID"></param>
        /// <returns></returns>
        [Obsolete("This procedure has been obsoleted,Please use Native.Common.ProductService.GetProductIdentify")]
        public static string GetProductIdentify(enumProductID appID)
        {
            // Uses the id-to-identifier map filled by InitProductInfo; calling it is the only
            // thing needed to make the map ready.
            InitProductInfo();
            // An id not present in CommProducts.json makes the indexer throw KeyNotFoundException
            // before the empty check is reached.
            var identify = m_product_id_identify_map[(int)appID];
            // An id that is present but has an empty or missing identifier is rejected here. Both
            // GetProductInfo overloads call this, so such products fail there as well.
            if (string.IsNullOrEmpty(identify))
            {
                throw new Exception("Invalid app id.");
            }
            return identify;
        }

        /// <summary>
        /// 获取所有产品标识
        /// </summary>
        /// <returns></returns>
        public static string[] GetAllProductIdentifies()
        {
            // Returns identifiers in dictionary enumeration order. Products without one contribute
            // empty strings.
            InitProductInfo();
            List<string> identifies = new List<string>();
            foreach (KeyValuePair<int, string> item in m_product_id_identify_map)
            {
                identifies.Add(item.Value);
            }
            return identifies.ToArray();
        }

        /// <summary>
        /// 获取所有产品ID
        /// </summary>
        /// <returns></returns>
        public static enumProductID[] GetAllProductIDs()
        {
            // Each key is cast to the enum, so ids without a named member appear as bare numeric
            // values in the result.
            InitProductInfo();
            List<enumProductID> ids = new List<enumProductID>();
            foreach (KeyValuePair<int, string> item in m_product_id_identify_map)
            {
                // The cast never fails: any int is accepted as an enum value.
                ids.Add((enumProductID)item.Key);
            }
            return ids.ToArray();
        }

        /// <summary>
        /// 通过产品标识获取产品ID
        /// </summary>
        /// <param name="appIdentify"></param>
        /// <returns></returns>
        public static enumProductID GetProductID(string appIdentify)
        {
            // Linear scan over every product. When several ids share an identifier, whichever the
            // dictionary enumerates first is returned.
            InitProductInfo();
            foreach (KeyValuePair<int, string> item in m_product_id_identify_map)
            {
                // Operators.CompareString with textCompare false compares binary, so the match is
                // case-sensitive.
                if (Operators.CompareString(item.Value, appIdentify, false) == 0)
                {
                    return (enumProductID)item.Key;
                }
            }
            // NONE (0) is also what a product whose JSON id was missing would map to, so callers
            // cannot tell "not found" from that case.
            return enumProductID.NONE;
        }

        /// <summary>
        /// 获取产品信息(国际化)
        /// </summary>
        /// <param name="appID"></param>
        /// <param name="langName"></param>
        /// <returns></returns>
        private static CommProductInfo GetProductInfo(enumProductID appID, string langName, bool isAdsGg = false)
        {
            // Chooses the entry for the caller's language, falling back to the "en" entry, then
            // fills its empty links from "en" and stamps the id and identifier. Returns null when
            // the product is unknown or has neither entry.
            InitProductInfo();
            CommProductInfo productInfoToUse = null;
            CommProductInfo productInfo = null;
            object itemsInfo = null;
            // Keys are the decimal text of the id, matching what InitProductInfo stored.
            if (m_product_detail_info.ContainsKey(Convert.ToString((int)appID)))
            {
                itemsInfo = m_product_detail_info[Convert.ToString((int)appID)];
            }
            // The dictionary is reached through late binding, so Count is read by name and
            // converted to a double before the zero test.
            if (itemsInfo != null && Conversions.ToDouble(NewLateBinding.LateGet(itemsInfo, null, "Count", new object[0], null, null, null)) > 0)
            {
                try
                {
                    // Looks up "en" by name through the indexer. A missing key throws
                    // KeyNotFoundException, which is swallowed, leaving productInfo null so no
                    // link merging happens below.
                    productInfo = (CommProductInfo)NewLateBinding.LateGet(itemsInfo, null, "Item", new object[1]
                    {
                    "en"
                    }, null, null, null);
                }
                catch (Exception ex)
                {
                }
                // Converted to the same code form used as keys by GetLangCodes during loading.
                string langCode = Lang.GetLangCode(langName);
                // For example, language code "fr" present gives the French entry. If it is absent,
                // the "en" entry is used, or null when that is missing too.
                if (Conversions.ToBoolean(NewLateBinding.LateGet(itemsInfo, null, "ContainsKey", new object[1]
                {
                langCode
                }, null, null, null)))
                {
                    productInfoToUse = (CommProductInfo)NewLateBinding.LateGet(itemsInfo, null, "Item", new object[1]
                    {
                    langCode
                    }, null, null, null);
                }
                else
                {
                    // When both refer to the "en" entry, the merges below copy fields onto
                    // themselves and change nothing.
                    productInfoToUse = productInfo;
                }
            }
            // Everything below writes into the cached entry itself. Because one entry can be
            // stored under several language codes, a fill made here shows up for all of them on
            // later calls.
            if (productInfoToUse != null)
            {
                if (productInfo != null)
                {
                    if (string.IsNullOrEmpty(productInfoToUse.ProductUrl))
                    {
                        productInfoToUse.ProductUrl = productInfo.ProductUrl;
                    }
                    // Runs before the empty check, so an ads-channel store link chosen for the
                    // language replaces the stored one. Languages without a mapping keep the
                    // existing link.
                    if (isAdsGg)
                    {
                        productInfoToUse.StoreUrl = GetStoreUrl(langName, Conversions.ToString((int)appID), productInfoToUse.StoreUrl);
                    }
                    // Only reached with an empty store link, which happens when neither the JSON
                    // nor GetStoreUrl supplied one.
                    if (string.IsNullOrEmpty(productInfoToUse.StoreUrl))
                    {
                        productInfoToUse.StoreUrl = productInfo.StoreUrl;
                    }

                    if (string.IsNullOrEmpty(productInfoToUse.ForumUrl))
                    {
                        productInfoToUse.ForumUrl = productInfo.ForumUrl;
                    }

                    if (string.IsNullOrEmpty(productInfoToUse.FAQUrl))
                    {
                        productInfoToUse.FAQUrl = productInfo.FAQUrl;
                    }

                    if (string.IsNullOrEmpty(productInfoToUse.VideoGuideUrl))
                    {
                        productInfoToUse.VideoGuideUrl = productInfo.VideoGuideUrl;
                    }

                    if (string.IsNullOrEmpty(productInfoToUse.UserGuideUrl))
                    {
                        productInfoToUse.UserGuideUrl = productInfo.UserGuideUrl;
                    }
                }

                // Matches on the enum member name, so an id without a named member, whose ToString
                // is just digits, never takes this branch.
                if (appID.ToString().Contains("VelreDex"))
                {
                    if (string.IsNullOrEmpty(productInfoToUse.CopyRight))
                    {
                        productInfoToUse.CopyRight = "Copyright © 2015-2021 VelreDex. All Rights Reserved";
                    }
                    if (string.IsNullOrEmpty(productInfoToUse.HomeUrl))
                    {
                        productInfoToUse.HomeUrl = "https://velredex.com";
                    }
                }

                // Comes after the "en" merge, so the support link is used only when neither
                // language entry had an FAQ link.
                if (string.IsNullOrEmpty(productInfoToUse.FAQUrl))
                {
                    productInfoToUse.FAQUrl = productInfoToUse.SupportUrl;
                }
            }

            // Identify comes from GetProductIdentify, which throws for an id whose identifier is
            // empty. That exception leaves this method uncaught.
            if (productInfoToUse != null)
            {
                productInfoToUse.ID = appID;
                // Stamped onto the cached object, which is also how ID and Identify are filled at
                // all, since the loader never sets them.
                productInfoToUse.Identify = GetProductIdentify(appID);
            }

            return productInfoToUse;
        }

        /// <summary>
        /// 获取产品信息(国际化)
        /// </summary>
        /// <param name="appID"></param>
        /// <param name="langName"></param>
        /// <returns></returns>
        [Obsolete("This procedure has been obsoleted,Please use Native.Common.ProductService.GetProductInfo")]
        public static CommProductInfo GetProductInfo(CommProduct.enumProductID appID, string langName, string appType)
        {
            // Any exception in the special-channel path is swallowed and the code drops to the
            // general lookup at the end.
            try
            {
                // The special lookup is used only when the product id appears in the special
                // resource; all other ids go straight to the general lookup.
                InitSpecialProductInfo();
                if (m_special_product_detail_info.ContainsKey(Convert.ToString((int)appID)))
                {
                    CommProductInfo productInfo = null;

                    // Tries the language-specific key first, for example appType T with language
                    // code L gives "T-L", then the bare "T".
                    string developKey = string.Format("{0}-{1}", appType, Lang.GetLangCode(langName));
                    if (m_special_product_detail_info[Convert.ToString((int)appID)].ContainsKey(developKey))
                    {
                        productInfo = m_special_product_detail_info[Convert.ToString((int)appID)][developKey];
                    }
                    else if (m_special_product_detail_info[Convert.ToString((int)appID)].ContainsKey(appType))
                    {
                        productInfo = m_special_product_detail_info[Convert.ToString((int)appID)][appType];
                    }
                    // A product listed in the special file but without a matching type also falls
                    // through to the general lookup.
                    if (productInfo != null)
                    {
                        // The two-argument call binds to the private overload with isAdsGg false,
                        // so no ads store rewrite applies to these fallback values.
                        CommProductInfo defProducInfo = GetProductInfo(appID, langName);
                        // Null when the product has no general entry for the language or "en"; the
                        // special entry is then returned without fills.
                        if (defProducInfo != null)
                        {
                            // Each empty field of the special entry is filled from the general
                            // entry, so special values always win. The writes land in the cached
                            // special entry and persist.
                            if (string.IsNullOrEmpty(productInfo.CopyRight))
                            {
                                productInfo.CopyRight = defProducInfo.CopyRight;
                            }

                            if (string.IsNullOrEmpty(productInfo.HomeUrl))
                            {
                                productInfo.HomeUrl = defProducInfo.HomeUrl;
                            }

                            if (string.IsNullOrEmpty(productInfo.SupportUrl))
                            {
                                productInfo.SupportUrl = defProducInfo.SupportUrl;
                            }

                            if (string.IsNullOrEmpty(productInfo.Name))
                            {
                                productInfo.Name = defProducInfo.Name;
                            }

                            if (string.IsNullOrEmpty(productInfo.ProductUrl))
                            {
                                productInfo.ProductUrl = defProducInfo.ProductUrl;
                            }

                            if (string.IsNullOrEmpty(productInfo.StoreUrl))
                            {
                                productInfo.StoreUrl = defProducInfo.StoreUrl;
                            }

                            if (string.IsNullOrEmpty(productInfo.FAQUrl))
                            {
                                productInfo.FAQUrl = defProducInfo.FAQUrl;
                            }

                            if (string.IsNullOrEmpty(productInfo.ForumUrl))
                            {
                                productInfo.ForumUrl = defProducInfo.ForumUrl;
                            }

                            if (string.IsNullOrEmpty(productInfo.UserGuideUrl))
                            {
                                productInfo.UserGuideUrl = defProducInfo.UserGuideUrl;
                            }
                            if (string.IsNullOrEmpty(productInfo.VideoGuideUrl))
                            {
                                productInfo.VideoGuideUrl = defProducInfo.VideoGuideUrl;
                            }
                        }

                        // productInfo was already checked above, so this test always passes here.
                        if (productInfo != null)
                        {
                            productInfo.ID = appID;
                            // Throws when the product has no identifier in the general map; that
                            // exception is swallowed by the catch and the general lookup runs
                            // instead, where the same call happens again.
                            productInfo.Identify = GetProductIdentify(appID);
                        }
                        return productInfo;
                    }
                }
            }
            catch (Exception ex)
            {

            }
            // The ads store rewrite is enabled only when CommAppInfo classifies appType as one of
            // its two ads channels.
            return GetProductInfo(appID, langName, CommAppInfo.IsAdsGgUs(appType) || CommAppInfo.IsAdsBingUs(appType));
        }
        /// <summary>
        /// Returns the raw "items" token from CommProducts.json for the id, which may be null. An
        /// id absent from the file makes the indexer throw KeyNotFoundException.
        /// </summary>
        internal static object GetProductAllLocalizedInfo(enumProductID appID)
        {
            InitProductInfo();
            return m_product_id_items_map[(int)appID];
        }

        /// <summary>
        /// 获取商品版权信息
        /// </summary>
        /// <param name="langName"></param>
        /// <returns></returns>
        public static string GetCopyright(string langName)
        {
            return GetCommProductInfo(langName).CopyRight;
        }
        /// <summary>
        /// 获取产品支持链接地址
        /// </summary>
        /// <param name="langName"></param>
        /// <returns></returns>
        public static string GetSupportUrl(string langName)
        {
            // Per-language defaults only. The value is the homepage plus "/support" for known
            // languages, or the constructor default otherwise.
            return GetCommProductInfo(langName).SupportUrl;
        }

        /// <summary>
        /// 获取产品官网首页
        /// </summary>
        /// <param name="langName"></param>
        /// <returns></returns>
        public static string GetHomePage(string langName)
        {
            // Per-language defaults only; unknown languages get the constructor's homepage.
            return GetCommProductInfo(langName).HomeUrl;
        }

        /// <summary>
        /// Maps a product id (as text) and a language name to a fixed ads-channel store page.
        /// Unmatched ids, and unmatched languages under most ids, return normalUrl unchanged. For
        /// example, "166" with "German" gives its German page, while "166" with "Italian" gives
        /// normalUrl.
        /// </summary>
        private static string GetStoreUrl(string langName, string appID, string normalUrl)
        {
            string replace = normalUrl;
            // The switch compares the id as decimal text, so callers must pass the number, not the
            // enum name.
            switch (appID)
            {
                case "166":
                    // The language is matched by full name, not by code. Both "German" and
                    // "Deutsch" are accepted, and so are both Portuguese variants and both
                    // spellings used for Japanese.
                    switch (langName)
                    {
                        case "French":
                            replace = "https://www.zenvitor.us/store/apowerrec-fr.html";
                            break;
                        case "German":
                        case "Deutsch":
                            replace = "https://www.zenvitor.us/store/apowerrec-de.html";
                            break;
                        case "Spanish":
                            replace = "https://www.zenvitor.us/store/apowerrec-es.html";
                            break;
                        case "PortugueseBrazil":
                        case "Portuguese":
                            replace = "https://www.zenvitor.us/store/apowerrec-br.html";
                            break;
                        case "Janpanese":
                        case "Japanese":
                            replace = "https://www.zenvitor.us/store/apowerrec-jp.html";
                            break;
                        case "English":
                            replace = "https://www.zenvitor.us/store/apowerrec.html";
                            break;
                    }
                    break;

                case "339":
                    switch (langName)
                    {
                        case "French":
                            replace = "https://www.zenvitor.us/store/apowerunlock-fr.html";
                            break;
                        case "German":
                        case "Deutsch":
                            replace = "https://www.zenvitor.us/store/apowerunlock-de.html";
                            break;
                        case "Spanish":
                            replace = "https://www.zenvitor.us/store/apowerunlock-es.html";
                            break;
                        case "PortugueseBrazil":
                        case "Portuguese":
                            replace = "https://www.zenvitor.us/store/apowerunlock-br.html";
                            break;
                        case "Janpanese":
                        case "Japanese":
                            replace = "https://www.zenvitor.us/store/apowerunlock-jp.html";
                            break;
                        case "English":
                            replace = "https://www.zenvitor.us/store/apowerunlock.html";
                            break;
                    }
                    break;

                case "17":
                    switch (langName)
                    {
                        case "French":
                            replace = "https://www.zenvitor.us/store/streaming-audio-recorder-fr.html";
                            break;
                        case "German":
                        case "Deutsch":
                            replace = "https://www.zenvitor.us/store/streaming-audio-recorder-de.html";
                            break;
                        case "Spanish":
                            replace = "https://www.zenvitor.us/store/streaming-audio-recorder-es.html";
                            break;
                        case "PortugueseBrazil":
                        case "Portuguese":
                            replace = "https://www.zenvitor.us/store/streaming-audio-recorder-br.html";
                            break;
                        case "Janpanese":
                        case "Japanese":
                            replace = "https://www.zenvitor.us/store/streaming-audio-recorder-jp.html";
                            break;
                        case "English":
                            replace = "https://www.zenvitor.us/store/streaming-audio-recorder.html";
                            break;
                    }
                    break;

                // Unlike the other ids, this one has a default branch, so every language gets a
                // page from this table and normalUrl is never returned for it.
                case "221":
                    switch (langName)
                    {
                        case "German":
                        case "Deutsch":
                            replace = "https://www.zenvitor.us/store/bee-cut-de.html";
                            break;
                        case "PortugueseBrazil":
                        case "Portuguese":
                            replace = "https://www.zenvitor.us/store/bee-cut-br.html";
                            break;
                        case "ChineseTraditional":
                            replace = "https://www.zenvitor.us/store/bee-cut-tw.html";
                            break;
                        // Any other language, English included, gets the base page.
                        default:
                            replace = "https://www.zenvitor.us/store/bee-cut.html";
                            break;
                    }
                    break;

                // This id ignores the language and always gets the same page.
                case "107":
                    replace = "https://www.zenvitor.us/store/video-editor.html";
                    break;

                case "113":
                    switch (langName)
                    {
                        case "French":
                            replace = "https://www.zenvitor.us/store/apowermirror-fr.html";
                            break;
                        case "German":
                        case "Deutsch":
                            replace = "https://www.zenvitor.us/store/apowermirror-de.html";
                            break;
                        case "Spanish":
                            replace = "https://www.zenvitor.us/store/apowermirror-es.html";
                            break;
                        case "PortugueseBrazil":
                        case "Portuguese":
                            replace = "https://www.zenvitor.us/store/apowermirror-br.html";
                            break;
                        case "Janpanese":
                        case "Japanese":
                            replace = "https://www.zenvitor.us/store/apowermirror-jp.html";
                            break;
                        case "English":
                            replace = "https://www.zenvitor.us/store/apowermirror.html";
                            break;
                    }
                    break;

                case "124":
                    switch (langName)
                    {
                        case "French":
                            replace = "https://www.zenvitor.us/store/apowerpdf-fr.html";
                            break;
                        case "PortugueseBrazil":
                        case "Portuguese":
                            replace = "https://www.zenvitor.us/store/apowerpdf-br.html";
                            break;
                        case "Janpanese":
                        case "Japanese":
                            replace = "https://www.zenvitor.us/store/apowerpdf-jp.html";
                            break;
                        case "English":
                            replace = "https://www.zenvitor.us/store/apowerpdf.html";
                            break;
                    }
                    break;

                case "361":
                    switch (langName)
                    {
                        case "French":
                            replace = "https://www.zenvitor.us/store/background-eraser-fr.html";
                            break;
                        case "German":
                        case "Deutsch":
                            replace = "https://www.zenvitor.us/store/background-eraser-de.html";
                            break;
                        case "Spanish":
                            replace = "https://www.zenvitor.us/store/background-eraser-es.html";
                            break;
                        case "PortugueseBrazil":
                        case "Portuguese":
                            replace = "https://www.zenvitor.us/store/background-eraser-br.html";
                            break;
                        case "Janpanese":
                        case "Japanese":
                            replace = "https://www.zenvitor.us/store/background-eraser-jp.html";
                            break;
                        case "English":
                            replace = "https://www.zenvitor.us/store/background-eraser.html";
                            break;
                    }
                    break;

                // Only the two Japanese spellings and English are mapped here; every other
                // language keeps normalUrl.
                case "168":
                    switch (langName)
                    {
                        case "Janpanese":
                        case "Japanese":
                            replace = "https://www.zenvitor.us/store/apowermanager-jp.html";
                            break;
                        case "English":
                            replace = "https://www.zenvitor.us/store/apowermanager.html";
                            break;
                    }
                    break;
            }
            // Returns normalUrl when no case matched, so the caller's empty check can still fall
            // back to the "en" store link.
            return replace;
        }

        /// <summary>
        /// 按语言存储的公共产品信息
        /// </summary>
        private static Dictionary<string, CommProductInfo> m_comm_product_info;
        /// <summary>
        /// 按产品ID和语言存储的产品信息
        /// </summary>
        private static Dictionary<string, Dictionary<string, CommProductInfo>> m_product_detail_info;
        /// <summary>
        /// 产品ID与产品标识的对应关系
        /// </summary>
        private static Dictionary<int, string> m_product_id_identify_map = null;
        /// <summary>
        /// Holds the raw "items" token per product id, possibly null, filled together with the
        /// other two maps in InitProductInfo.
        /// </summary>
        private static Dictionary<int, object> m_product_id_items_map = null;
        /// <summary>
        /// 特殊渠道商品相关的信息
        /// </summary>
        private static Dictionary<string, Dictionary<string, CommProductInfo>> m_special_product_detail_info;
        //初始化公共的产品列表的线程锁
        private static Object m_syncLock_InitProductInfo = new Object();
        //初始化公共的产品基本信息的线程锁
        private static Object m_syncLock_InitCommProductInfo = new Object();
        //初始化特殊商品的线程锁
        private static Object m_syncLock_InitSpecialProductInfo = new Object();
    }
}
