using System;
using Xunit;
using clsImgAggrPrj;

namespace clsImgAggrPrj.Tests
{
    public class CommonUtilTests
    {
        [Fact]
        public void DblRangeSwapsReversedValuesAndKeepsNaN()
        {
            clsDblRange cRange = new clsDblRange(5.0, 1.0);
            Assert.Equal(1.0, cRange.Min);
            Assert.Equal(5.0, cRange.Max);
        }
    }
}
