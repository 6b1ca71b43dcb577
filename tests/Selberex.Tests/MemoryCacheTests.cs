using System;
using Selberex.Util;
using Xunit;

namespace Selberex.Tests
{
    public class MemoryCacheTests
    {
        [Fact]
        public void DeletePercentageRefusesAValueOutsideZeroToOne()
        {
            var cache = new MemoryCache();
            Assert.Throws<ArgumentException>(() => cache.DeletePercentage = 5);
            cache.DeletePercentage = 0.5;
            Assert.Equal(0.5, cache.DeletePercentage);
        }
    }
}
