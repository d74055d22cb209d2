/*
 * Checks that DuplicateThrowHelper's factories return, rather than throw, exceptions of the exact
 * expected type, with the parameter name or actual value set and the message formatted from its
 * pattern. SafeFormatMessage is expected not to throw on a bad or null format. Instead it returns
 * the raw text, or a fixed fallback sentence, followed by a newline and the arguments.
 */
using System;
using Melrilix.Resources.Exceptions;
using Xunit;

namespace Melrilix.Tests
{
    public class DuplicateThrowHelperTests
    {
        [Fact]
        public void ArgumentExceptionsCarryTheParameterAndTheFormattedMessage()
        {
            var empty = Assert.IsType<ArgumentException>(DuplicateThrowHelper.NewArgumentException("libraryName", "{0} is empty"));
            Assert.Equal("libraryName", empty.ParamName);
            // StartsWith is used because ArgumentException adds the parameter name after the
            // message text.
            Assert.StartsWith("libraryName is empty", empty.Message);

            var range = Assert.IsType<ArgumentOutOfRangeException>(DuplicateThrowHelper.NewArgumentOutOfRange("iconWidth", 2000, "{0} is {1}"));
            Assert.Equal(2000, range.ActualValue);
            Assert.StartsWith("iconWidth is 2000", range.Message);

            Assert.Equal("window", Assert.IsType<ArgumentNullException>(DuplicateThrowHelper.NewArgumentNull("window")).ParamName);
            Assert.Equal("mode 3", DuplicateThrowHelper.NewNotImplemented("mode {0}", 3).Message);
        }

        [Fact]
        public void ABadFormatFallsBackToTheTextAndItsArguments()
        {
            string nl = Environment.NewLine;
            Assert.Equal("Bad {3}" + nl + "x", DuplicateThrowHelper.SafeFormatMessage("Bad {3}", "x", null));
            Assert.Equal("An error occurred, but its message format was null or empty." + nl + "y",
                DuplicateThrowHelper.SafeFormatMessage(null, "y"));
            Assert.Equal("{" + nl + "1", DuplicateThrowHelper.SafeFormatMessage("{", 1));
        }
    }
}
