using System;
using InTheHand;
using Xunit;

namespace Brinora.Telvonex.Tests
{
    // OLE date and currency conversions that the COM property paths of InTheHand rely on.
    public class InTheHandTests
    {
        [Theory]
        [InlineData(0.0)]
        [InlineData(2.5)]
        [InlineData(39448.75)]
        public void OADateRoundTripsAsTheFrameworkDoes(double oa)
        {
            DateTime dt = DateTime.FromOADate(oa);
            Assert.Equal(dt, DateTime2.FromOADate(oa));
            Assert.Equal(oa, DateTime2.ToOADate(dt), 9);
        }

        [Fact]
        public void OACurrencyScalesByTenThousandAndTruncates()
        {
            Assert.Equal(12.3456m, Decimal2.FromOACurrency(123456));
            Assert.Equal(123456L, Decimal2.ToOACurrency(12.34567m));
            Assert.Equal(-75000L, Decimal2.ToOACurrency(-7.5m));
        }
    }
}
