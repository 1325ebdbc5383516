/*
 * Tests Loc's lookup fallback and its right-to-left flag.
 */
using Ctrlvc.Core;
using Xunit;

namespace Ctrlvc.Tests;

public sealed class LocTests
{
    [Fact]
    public void Lookups_fall_back_to_English_then_to_the_key_and_Arabic_reads_right_to_left()
    {
        try
        {
            // "it" returns the English text for a known key, and an unknown key returns itself.
            Loc.SetLanguage("it");
            Assert.Equal("Open history", Loc.T("tray.open"));
            Assert.Equal("no.such.key", Loc.T("no.such.key"));
            Assert.False(Loc.IsRightToLeft);

            Loc.SetLanguage("ar");
            Assert.True(Loc.IsRightToLeft);
            Assert.Equal("فتح السجل", Loc.T("tray.open"));
        }
        finally
        {
            // Loc is shared static state, so English is restored for the other tests even when an
            // assert fails.
            Loc.SetLanguage("en");
        }
    }
}
