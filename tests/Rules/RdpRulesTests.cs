/*
 * Checks how RdpConnectionParameters is built from command-line arguments (dash-prefixed keys,
 * each followed by its value), from a link query and from JSON, and that ToJson and ToCmdArgs
 * round-trip. Also checks that RdpConfiguration copies compare equal and that every property takes
 * part in equality, hashing and the == operators.
 */
using System;
using System.Linq;
using Domain.Rdp;
using Xunit;

namespace Tests.Rules
{
    public class RdpRulesTests
    {
        /// <summary>
        /// The three required key/value pairs make six items, and the optional pairs are added
        /// after them.
        /// </summary>
        private static readonly string[] Required = { "-connectionId", "c1", "-decryptionKey", "k1", "-tgWebSiteHost", "h1" };

        [Theory]
        [InlineData(new string[0], "", false)]
        [InlineData(new[] { "-publishedAppName", "Calc" }, "Calc", false)]
        [InlineData(new[] { "-isAzureJoined", " TRUE ", "-publishedAppName", "Calc" }, "Calc", true)]
        public void ArgumentsOfSixEightOrTenItemsGiveTheParameters(string[] optional, string app, bool azureJoined)
        {
            var parameters = RdpConnectionParameters.FromCmdArgs(Required.Concat(optional).ToArray());

            Assert.Equal(("c1", "k1", "h1", app, azureJoined),
                (parameters.ConnectionId, parameters.DecryptionKey, parameters.WebSiteHost, parameters.PublishedAppName, parameters.IsAzureJoined));
        }

        [Theory]
        [InlineData(-1)]
        [InlineData(0)]
        [InlineData(4)]
        [InlineData(7)]
        [InlineData(12)]
        public void ArgumentListsOfTheWrongLengthAreRefused(int length)
        {
            // -1 stands for a null array. Otherwise keys "-k0", "-k2", ... alternate with "v".
            // Lengths 0, 4, 7 and 12 are all refused.
            var args = length < 0 ? null : Enumerable.Range(0, length).Select(i => i % 2 == 0 ? "-k" + i : "v").ToArray();

            Assert.ThrowsAny<ArgumentException>(() => RdpConnectionParameters.FromCmdArgs(args));
        }

        [Theory]
        [InlineData("connectionId", "c1", "decryptionKey")]
        [InlineData("-connectionId", "c1", "-decryptionKey")]
        public void KeysMustStartWithDashAndRequiredKeysMustBePresent(string first, string value, string second)
        {
            // In the first row a key lacks its dash, so the error names "args". In the second
            // every key has a dash, but "-other" takes the place of "-tgWebSiteHost", so that
            // missing key is named.
            var args = new[] { first, value, second, "k1", "-other", "h1" };

            var error = Assert.ThrowsAny<ArgumentException>(() => RdpConnectionParameters.FromCmdArgs(args));
            Assert.Equal(first.StartsWith("-") ? "tgWebSiteHost" : "args", error.ParamName);
        }

        [Fact]
        public void LinkQueryGivesTheParametersAndAMissingKeyIsNamed()
        {
            // Query values are percent-decoded ("c%201" gives "c 1"), an unknown key such as extra
            // is ignored, and an absent app name gives "".
            var parameters = RdpConnectionParameters.FromUri(new Uri(
                "https://localhost/connect?connectionId=c%201&decryptionKey=k1&tgWebSiteHost=h1&isAzureJoined=false&extra=1"));

            Assert.Equal(("c 1", "k1", "h1", "", false),
                (parameters.ConnectionId, parameters.DecryptionKey, parameters.WebSiteHost, parameters.PublishedAppName, parameters.IsAzureJoined));
            // A link that lacks a required key names the first one missing, decryptionKey, and a
            // null Uri throws ArgumentNullException.
            var error = Assert.ThrowsAny<ArgumentException>(() => RdpConnectionParameters.FromUri(new Uri("https://localhost/connect?connectionId=c1")));
            Assert.Equal("decryptionKey", error.ParamName);
            Assert.Throws<ArgumentNullException>(() => RdpConnectionParameters.FromUri(null));
        }

        [Fact]
        public void JsonAndArgumentsRoundTrip()
        {
            var source = RdpConnectionParameters.FromCmdArgs(Required.Concat(new[] { "-publishedAppName", "App 1", "-isAzureJoined", "true" }).ToArray());

            // Both round trips must keep all five values, including the app name with its space.
            foreach (var copy in new[] { RdpConnectionParameters.FromJson(RdpConnectionParameters.ToJson(source)), RdpConnectionParameters.FromCmdArgs(RdpConnectionParameters.ToCmdArgs(source)) })
            {
                Assert.Equal((source.ConnectionId, source.DecryptionKey, source.WebSiteHost, source.PublishedAppName, source.IsAzureJoined),
                    (copy.ConnectionId, copy.DecryptionKey, copy.WebSiteHost, copy.PublishedAppName, copy.IsAzureJoined));
            }

            // An isAzureJoined value that is not a boolean, such as "yes", throws FormatException.
            Assert.Throws<FormatException>(() => RdpConnectionParameters.FromJson("{\"connectionId\":\"c\",\"decryptionKey\":\"k\",\"tgWebSiteHost\":\"h\",\"isAzureJoined\":\"yes\"}"));
        }

        [Fact]
        public void CopyEqualsTheSourceAndEveryPropertyTakesPartInEquality()
        {
            var source = RdpConfiguration.PrepareDefaultConfiguration();
            // The copy constructor must give a copy that compares equal with == and has the same
            // hash code.
            var copy = new RdpConfiguration(source);
            Assert.True(copy == source);
            Assert.Equal(source.GetHashCode(), copy.GetHashCode());

            // Each public property is changed on its own. Bools are flipped, ints set to 1,
            // strings set to "C:" and enums set to the member with value 1. The defaults must
            // therefore differ from these values, and every property must be one of these types,
            // because Enum.ToObject throws for any other type.
            foreach (var property in typeof(RdpConfiguration).GetProperties())
            {
                var changed = new RdpConfiguration(source);
                property.SetValue(changed, property.PropertyType == typeof(bool) ? !(bool)property.GetValue(source)
                    : property.PropertyType == typeof(int) ? 1
                    : property.PropertyType == typeof(string) ? "C:" : Enum.ToObject(property.PropertyType, 1));

                // One changed property must make the objects unequal, a copy of the changed object
                // must still equal it, and the hash code must change too.
                Assert.True(changed != source, property.Name);
                Assert.True(new RdpConfiguration(changed) == changed, property.Name);
                Assert.NotEqual(source.GetHashCode(), changed.GetHashCode());
            }
        }

        [Theory]
        [InlineData("C:;D:", "c:;d:", true)]
        [InlineData("", null, false)]
        [InlineData("C:", "D:", false)]
        public void SharedDrivesCompareIgnoringCase(string left, string right, bool equal)
        {
            // SharedDrives is compared ignoring case, so "C:;D:" equals "c:;d:", while "" and null
            // count as different.
            var a = new RdpConfiguration { SharedDrives = left };
            var b = new RdpConfiguration { SharedDrives = right };

            Assert.Equal(equal, a.Equals(b));
            Assert.True(!equal || a.GetHashCode() == b.GetHashCode());
            // == treats null on either side without throwing, and two nulls are equal.
            Assert.False(a == null || null == a);
            Assert.True((RdpConfiguration)null == null);
        }
    }
}
