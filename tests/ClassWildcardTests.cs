using nmsSupportFunctions;
using Xunit;

namespace MSAA_Relis.Tests
{
    public class ClassWildcardTests
    {
        [Theory]
        [InlineData("Document [Read-Only] (1).txt", "Document [Read-Only] (1).txt", false, true)] // brackets, dots, parentheses: themselves
        [InlineData(@"C:\a.b", @"C:\a.b", false, true)] // backslash: itself
        [InlineData("axb", "a.b", false, false)] // '.' is no wildcard
        [InlineData("OK", "ok", false, true)] // case ignored
        [InlineData("OK", "ok", true, false)] // case told apart
        [InlineData("abc", "ab", false, false)] // the whole input must match
        [InlineData("abc", "a*", false, true)] // '*': any run
        [InlineData("a", "a*", false, true)] // '*': an empty run
        [InlineData("abcbd", "a*b?", false, true)] // '*' gives back characters
        [InlineData("abc", "a?c", false, true)] // '?': exactly one
        [InlineData("ac", "a?c", false, false)]
        [InlineData("abbc", "a?c", false, false)]
        public void IsMatch_FollowsWildcardRules(string input, string pattern, bool caseSensitive, bool expected)
        {
            Assert.Equal(expected, ClassWildcard.IsMatch(input, pattern, caseSensitive));
        }
    }
}
