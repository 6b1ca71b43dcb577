/*
 * Uses reflection over every public static string property of Strings and fails when any of them
 * returns null or empty, naming the failing property.
 */
using System.Reflection;
using Selberex.Resources;
using Xunit;

namespace Selberex.Tests
{
    public class StringsTests
    {
        [Fact]
        public void EveryStringHasAText()
        {
            foreach (var property in typeof(Strings).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                if (property.PropertyType == typeof(string))
                    Assert.False(string.IsNullOrEmpty((string) property.GetValue(null)), property.Name);
            }
        }
    }
}
