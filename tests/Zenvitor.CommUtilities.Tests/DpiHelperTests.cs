/*
 * Checks that DpiHelper here reports a scale factor of 1, no scaling and no adjustment, and
 * returns values unchanged.
 */
using Xunit;
using Zenvitor.CommUtilities;

namespace Zenvitor.CommUtilities.Tests
{
    public class DpiHelperTests
    {
        [Fact]
        public void StandInDpiGivesNoScaling()
        {
            Assert.Equal(1f, DpiHelper.DpiScaleFactorX);
            Assert.False(DpiHelper.Scaled);
            Assert.False(DpiHelper.NeedDpiAdjust);
            Assert.Equal(37, DpiHelper.GetScaledValue(37));
        }
    }
}
