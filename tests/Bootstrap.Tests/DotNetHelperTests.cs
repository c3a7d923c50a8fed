using Microsoft.Win32;
using Xunit;

namespace Bootstrap.Tests
{
    public class DotNetHelperTests
    {
        private const string Full = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full";

        public DotNetHelperTests()
        {
            Plugins.Attach();
        }

        private static void SetRelease(int release)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Full))
                key.SetValue("Release", release, RegistryValueKind.DWord);
        }

        [Fact]
        public void SupportsDotNet462NeedsRelease394802()
        {
            try
            {
                SetRelease(394801);
                Assert.False(DotNetHelper.SupportsDotNet462());
                SetRelease(394802);
                Assert.True(DotNetHelper.SupportsDotNet462());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\NET Framework Setup", false);
            }
        }
    }
}
