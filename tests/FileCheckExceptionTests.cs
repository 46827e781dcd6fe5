/*
 * Checks that a FileCheckException takes its text from the code's resource and appends the code in
 * parentheses. A named code shows its name and number; an unnamed code shows the number alone and
 * reads back as UnknownError.
 */
using Xunit;

namespace Garletor.Core.FileCheck.Tests
{
    public class FileCheckExceptionTests
    {
        [Fact]
        public void MessageComesFromTheResourceOfTheCode()
        {
            var known = new FileCheckException((int)CheckCode.WrongProduct);
            var unknown = new FileCheckException(-4711);

            Assert.Equal(CheckCode.WrongProduct, known.CheckCode);
            Assert.Equal("The licensing component is not meant for this product.\n(Licensing error: WrongProduct -3)", known.Message);
            Assert.Equal(CheckCode.UnknownError, unknown.CheckCode);
            Assert.Equal("The licensing component reported an error.\n(Licensing error: -4711)", unknown.Message);
        }
    }
}
