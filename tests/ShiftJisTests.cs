/*
 * Checks that ToShiftJis keeps text Shift JIS can encode and replaces a character it cannot encode
 * with a question mark.
 */
using Xunit;

namespace CheckmeLongtimeDataViewer
{
    public class ShiftJisTests
    {
        [Fact]
        public void KeepsWhatShiftJisHoldsAndReplacesTheRest()
        {
            Assert.Equal("Checkme チェックミー 心電図", CheckmeBrowserStoreDirectorySearch.ToShiftJis("Checkme チェックミー 心電図"));
            Assert.Equal("a?b", CheckmeBrowserStoreDirectorySearch.ToShiftJis("a한b"));
        }
    }
}
