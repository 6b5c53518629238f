/*
 * Tests the shared helpers that need no network: licence signature checks in LicenseSigning, the
 * SyncLock holder text and its replacement rule, SyncNameGuard's list of replicable names,
 * ConfigText cleaning and field validation, and AtomicFile's whole-file replacement.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

// The rules the replication, the console and the licence checks rest on.
public class SharedRulesTests
{
    [Fact]
    public void LicenseSigning_RefusesUnsignedForeignAndAlteredLicences()
    {
        string reason;
        string payload = LicenseSigning.ComposePayload("Acme", DateTime.Today.AddYears(1), "BrineRio");
        // A bare payload with no signature is refused, with this exact reason text.
        Assert.Null(LicenseSigning.Verify(payload, out reason));
        Assert.Equal("the licence is not in the signed format", reason);

        // A key of the test's own: the build's accepted keys never take what it signs.
        using (var rsa = new RSACryptoServiceProvider(2048))
        {
            // Signs the payload's UTF-8 bytes with SHA-256 under a fresh 2048-bit key, so the
            // single-argument Verify must reject it.
            byte[] signature = rsa.SignData(Encoding.UTF8.GetBytes(payload), CryptoConfig.MapNameToOID("SHA256"));
            string file = LicenseSigning.ComposeFile(payload, signature);
            Assert.Null(LicenseSigning.Verify(file, out reason));
            Assert.Contains("does not match", reason);

            // The overload taking an XML public key checks against that key; false exports only
            // the public part.
            string publicKey = rsa.ToXmlString(false);
            Assert.Equal("Acme", LicenseSigning.Verify(file, publicKey, out reason).CustomerName);
            // Changing one character of the customer field keeps the format valid but breaks the
            // signature.
            Assert.Null(LicenseSigning.Verify(file.Replace("customer=Acme", "customer=Acm3"), publicKey, out reason));
            Assert.Equal("the signature does not match the licence content", reason);
        }
    }

    [Fact]
    public void SyncLock_RoundTripsAndOnlyTheHolderMayRenewOrRelease()
    {
        DateTime now = DateTime.UtcNow;
        // Compose and Read round-trip the holder's address, time and account.
        SyncLock.Holder held = SyncLock.Read(SyncLock.Compose("10.0.0.1", now, "DOM\\alice"));
        Assert.True(held.IsHeldBy("10.0.0.1"));
        Assert.False(held.IsFree);
        Assert.True(SyncLock.Read(SyncLock.Free).IsFree);

        string reason;
        SyncLock.Holder other = SyncLock.Read(SyncLock.Compose("10.0.0.2", now, "DOM\\bob"));
        // While the hold is live, another address may not replace it with its own hold, nor with
        // the free text.
        Assert.False(SyncLock.MayReplace(held, other, "10.0.0.2", "DOM\\bob", now, out reason));
        Assert.False(SyncLock.MayReplace(held, SyncLock.Read(SyncLock.Free), "10.0.0.2", "DOM\\bob", now, out reason));
        // The holder may replace its own hold, which is how it renews.
        Assert.True(SyncLock.MayReplace(held, SyncLock.Read(SyncLock.Compose("10.0.0.1", now, "DOM\\alice")), "10.0.0.1", "DOM\\alice", now, out reason));
        // One minute past LifetimeMinutes the hold has expired, so another holder may replace it,
        // and the reason mentions the expiry.
        Assert.True(SyncLock.MayReplace(held, other, "10.0.0.2", "DOM\\bob", now.AddMinutes(SyncLock.LifetimeMinutes + 1), out reason));
        Assert.Contains("expired", reason);
    }

    [Fact]
    public void SyncNameGuard_AllowsOnlyTheReplicatedNames()
    {
        string reason;
        Assert.True(SyncNameGuard.IsAllowed("settings.cfg", false, out reason));
        // The second argument must match the name: Script passes as true and fails as false.
        Assert.True(SyncNameGuard.IsAllowed("Script", true, out reason));
        Assert.False(SyncNameGuard.IsAllowed("Script", false, out reason));
        // Path parts such as "..\" and names outside the list are refused.
        Assert.False(SyncNameGuard.IsAllowed("..\\settings.cfg", false, out reason));
        Assert.False(SyncNameGuard.IsAllowed("evil.exe", false, out reason));
    }

    [Fact]
    public void ConfigText_SanitizesAndValidates()
    {
        string report;
        // Sanitize drops the leading zero-width space, turns the no-break space into a plain
        // space, trims the trailing space, and returns a non-null report.
        Assert.Equal("a b", ConfigText.Sanitize("\u200Ba\u00A0b ", out report));
        Assert.NotNull(report);
        string reason;
        // TryValidate rejects instead of cleaning: a zero-width space inside free text fails.
        Assert.False(ConfigText.TryValidate("a\u200Bb", ConfigText.FieldKind.FreeText, out reason));
        Assert.True(ConfigText.TryValidate("H", ConfigText.FieldKind.DriveLetter, out reason));
        // A drive letter field takes exactly one letter; a UNC path must start with two
        // backslashes.
        Assert.False(ConfigText.TryValidate("HH", ConfigText.FieldKind.DriveLetter, out reason));
        Assert.True(ConfigText.TryValidate("\\\\srv\\share", ConfigText.FieldKind.UncPath, out reason));
        Assert.False(ConfigText.TryValidate("srv\\share", ConfigText.FieldKind.UncPath, out reason));
    }

    [Fact]
    public void AtomicFile_ReplacesTheWholeContentAndLeavesNoTemporaryFile()
    {
        string dir = TestFolders.New();
        string path = Path.Combine(dir, "settings.cfg");
        AtomicFile.WriteAllText(path, "first, longer content", null);
        AtomicFile.WriteAllText(path, "second", null);
        Assert.Equal("second", File.ReadAllText(path));
        // One file in the folder shows that neither write left a temporary file behind.
        Assert.Single(Directory.GetFiles(dir));
        // A null byte array throws before the file is touched, so settings.cfg keeps its earlier
        // content.
        Assert.Throws<NullReferenceException>(() => AtomicFile.WriteAllBytes(path, null, null));
        Assert.Equal("second", File.ReadAllText(path));
    }
}
