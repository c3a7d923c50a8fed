/*
 * Checks DotNetHelper.SupportsDotNet462 against the Release DWORD under the v4 Full setup key.
 * 394801 must give false and 394802 true, so the boundary is 394802, inclusive.
 */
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

        // Each value is written through a key of its own: Mono's registry shows it to other
        // readers once that key is closed.
        private static void SetRelease(object release)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Full, true))
                key.SetValue("Release", release, RegistryValueKind.DWord);
        }

        [Fact]
        public void SupportsDotNet462NeedsRelease394802()
        {
            using (new NewRegistryKey(Full))
            {
                // The existing Release value, if any, is kept so that finally can write it back.
                // The key itself is removed at the end only if NewRegistryKey created it.
                object before = Registry.LocalMachine.OpenSubKey(Full).GetValue("Release");
                try
                {
                    SetRelease(394801);
                    Assert.False(DotNetHelper.SupportsDotNet462());
                    SetRelease(394802);
                    Assert.True(DotNetHelper.SupportsDotNet462());
                }
                finally
                {
                    if (before != null)
                        SetRelease(before);
                }
            }
        }
    }
}
