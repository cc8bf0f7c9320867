using Xunit;

namespace Dornenor.Tests
{
    public class ClientTests
    {
        [Fact]
        public void ClientStartsTheGameWithItsArguments()
        {
            var (code, output) = TestPaths.Run("Dornenor.Client.exe", "one two");
            Assert.Equal(0, code);
            Assert.Contains("one two", output);
        }
    }
}
