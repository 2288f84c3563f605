/*
 * Checks how Globals maps language codes. Codes match regardless of case, a regional code such as
 * fr-CA falls back to its base language, Chinese regions map to script forms, and an unknown code
 * resets to English. Globals holds the current language as shared state, so each set call changes
 * what the following get calls return.
 */
using AppSettings;
using Xunit;

namespace NewGenViewer.Tests
{
    public class GlobalsTests
    {
        [Fact]
        public void SetCurrentLanguageByCode_KnownRegionalAndUnknownCodes()
        {
            Globals.setCurrentLanguageByCode("DE");
            Assert.Equal("de", Globals.getCurrentLanguageCode());
            Assert.Equal("German", Globals.getCurrentLanguageName());

            Globals.setCurrentLanguageByCode("fr-CA");
            Assert.Equal("fr", Globals.getCurrentLanguageCode());

            Globals.setCurrentLanguageByCode("zh-TW");
            Assert.Equal("zh-Hant", Globals.getCurrentLanguageCode());

            Globals.setCurrentLanguageByCode("xx-YY");
            Assert.Equal("en-us", Globals.getCurrentLanguageCode());
            Assert.Equal("English", Globals.getCurrentLanguageName());
        }

        [Fact]
        public void GetLanguageNameFromCode_NormalizesChineseEnglishAndRegionalVariants()
        {
            Assert.Equal("Chinese (Traditional)", Globals.getLanguageNameFromCode("zh-TW"));
            Assert.Equal("Chinese (Simplified)", Globals.getLanguageNameFromCode("zh-CN"));
            Assert.Equal("English", Globals.getLanguageNameFromCode("en-GB"));
            // en-GB falls back to English, but pt-PT yields no name at all.
            Assert.Null(Globals.getLanguageNameFromCode("pt-PT"));
        }
    }
}
