/*
 * Checks how Lang and LangHelper convert between language names and two-letter codes, how code
 * aliases and display names resolve, and when a language counts as Chinese. The fallbacks covered:
 * Klingon gives code en, an unknown code gives English, and a name passed where a code is expected
 * comes back unchanged.
 */
using Xunit;
using Zenvitor.CommUtilities;
using Zenvitor.CommUtilities.Base.V2.Helpers;

namespace Zenvitor.CommUtilities.Tests
{
    public class LangNameTests
    {
        [Fact]
        public void NamesAndCodesConvertBothWays()
        {
            Assert.Equal("de", Lang.GetLangCode("German"));
            Assert.Equal("German", Lang.GetLangName("de"));
            Assert.Equal("ChineseSimplified", LangHelper.GetLangName("cn"));
            // "XY" comes back lower-cased as its own code, whereas "Klingon" falls back to en.
            Assert.Equal("xy", Lang.GetLangCode("XY"));
            Assert.Equal("en", Lang.GetLangCode("Klingon"));
            Assert.Equal("English", Lang.GetLangName("Klingon"));
            Assert.Equal("English", Lang.GetLangName("xx"));
            Assert.Equal("Danish", Lang.GetLangName("Danish"));
            Assert.Equal("Danish", LangHelper.GetLangName("Danish"));
        }

        [Fact]
        public void AliasesAndDisplayNames()
        {
            // "cn" belongs to an alias group returned in the order hk, zh, cn, while "tw" stands
            // alone.
            Assert.Equal(new[] { "hk", "zh", "cn" }, Lang.GetLangCodes("cn"));
            Assert.Equal(new[] { "tw" }, Lang.GetLangCodes("tw"));
            Assert.Equal("中文简体", Lang.GetLanguageDisplayName("hk"));
            Assert.Equal("Português(BR)", Lang.GetLanguageDisplayName("PortugueseBrazil"));
            Assert.Equal("Português(PT)", Lang.GetLanguageDisplayName("Portuguese"));
            Assert.Equal("Svenska", Lang.GetLanguageDisplayName("Swedish"));
            // A language without its own display name is shown as "English".
            Assert.Equal("English", Lang.GetLanguageDisplayName("Russian"));
        }

        [Fact]
        public void ChineseDetection()
        {
            Assert.True(Lang.IsCurrentLanguageChinese("ChineseTraditional"));
            // With true, ChineseTraditional no longer counts as Chinese, yet the code "hk" still
            // does. A culture string such as "zh-CN" and null never count.
            Assert.False(Lang.IsCurrentLanguageChinese("ChineseTraditional", true));
            Assert.True(Lang.IsCurrentLanguageChinese("hk", true));
            Assert.False(Lang.IsCurrentLanguageChinese("zh-CN"));
            Assert.False(Lang.IsCurrentLanguageChinese(null));
        }
    }
}
