/*
 * Accepts a licence text only when the part above a line holding two dashes carries a valid RSA
 * SHA256 signature from an accepted public key, then reads its key=value lines into a
 * SignedLicense. Verify splits the text, decodes the base64 signature and tries each key in order.
 * On the first match it parses the fields and applies that key's trial limit. ComposePayload and
 * ComposeFile build the same layout from the signing side, so both sides agree byte for byte once
 * line endings are reduced to '\n'. The only shared state is the constant key list.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// Verifies signed licence files.
///
/// A licence file is a short, human readable text:
/// <code>
/// VDIPLIC/2
/// customer=...
/// due=yyyy-MM-dd
/// product=...               (optional)
/// kind=trial|full           (optional)
/// issued=yyyy-MM-dd         (optional)
/// --
/// base64 signature of everything above, made with the seller's private key
/// </code>
///
/// Only the public key lives here; the private key never goes into the shipped
/// tool. RSA with SHA256 and PKCS#1 padding.
/// </summary>
public static class LicenseSigning
{
    /// <summary>First line of a signed licence.</summary>
    public const string FormatHeader = "VDIPLIC/2";

    /// <summary>
    /// Must stand on a line of its own: Split looks for it between two newlines, so the payload
    /// always ends with a newline.
    /// </summary>
    private const string SignatureSeparator = "--";

    private const string PublicKey_2026_09 =
        "<RSAKeyValue>" +
        "<Modulus>" +
        "sowtLekD/aHcZ1/VgWHJCueXMY6VJrQnQICMClYcGF41w54pq8t62lX7zX4Z2ZrxFr2BJVhidm/9MX0/PFqwm" +
        "UXmBznUgEG+QGtGV+v3uphB2+0EgZNCRhhVTVoy+Rg6JKd1Dvz3M0wPyYUQgqjqC3X3Dh7Mb4job092PUH8xrf" +
        "OYh4rsehM36dggkNLcwnkxQczNJOhFpTGOkSagigWuo6rixAxUUIzN564Msuxht5O5sdr4Tc3n9jt2U0J1/J5Ht" +
        "JfQwkU2VlhSBvB7GJZA6Ll1Hb8yTKOVuZcZTugHHewZTm14DtreEA0Q1US0xN/6x5v3mSWofrA9qO3s+pOqQ==" +
        "</Modulus>" +
        "<Exponent>AQAB</Exponent>" +
        "</RSAKeyValue>";

    /// <summary>The public key that was embedded at build time.</summary>
    public const string PublicKeyXml = @"<RSAKeyValue><Modulus>sowtLekD/aHcZ1/VgWHJCueXMY6VJrQnQICMClYcGF41w54pq8t62lX7zX4Z2ZrxFr2BJVhidm/9MX0/PFqwmUXmBznUgEG+QGtGV+v3uphB2+0EgZNCRhhVTVoy+Rg6JKd1Dvz3M0wPyYUQgqjqC3X3Dh7Mb4job092PUH8xrfOYh4rsehM36dggkNLcwnkxQczNJOhFpTGOkSagigWuo6rixAxUUIzN564Msuxht5O5sdr4Tc3n9jt2U0J1/J5HtJfQwkU2VlhSBvB7GJZA6Ll1Hb8yTKOVuZcZTugHHewZTm14DtreEA0Q1US0xN/6x5v3mSWofrA9qO3s+pOqQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

    // The key that signs the short lived evaluation licences. Its usefulness
    // is capped in two places:
    //
    //   1. RespectsPolicy below: a trial licence is rejected outright when the
    //      days between issue and expiry are more than TrialMaxDays.
    //   2. The verifier only ever uses AcceptedKeys. A build that wants to
    //      accept a new key has to be changed, signed and shipped.
    private const string PublicKey_Trial =
        "<RSAKeyValue><Modulus>" +
        "9NkseSqSaX434oV/4GwfyDA3g3v2CB7HiehSzYP0guIaqirLnFxfK9ynhhimkOakfo/wwAoCKifjPv/TQp6bQ" +
        "zFHeGyPCdFGvDS7a1/IPT6g5zE4kh3Q4PYHwxIX63AiKEYu30YeHHR0QsSLdwdJeUkWuvju3c42rUYCYuba0r" +
        "C30XiCCl+IN72nO5YvzC+lBVPqje/AkHRcm93UBiFLbXy/eB4G4a8cnanKHLySVRmMIJd415D+ws2BEm3v3wH" +
        "vW3aBJ2OW/FOtJ5jEF2M4QIzZCsQ8QxoV57vYoJIuz9VsoXWif8b5VWvNnMoMPR3mfX5dpK91r8PodBnYJlo3" +
        "mQ==" +
        "</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

    /// <summary>
    /// How long a trial licence may run, in days from issue to expiry.
    /// <para>
    /// Kept this small on purpose: the trial key is embedded in this shipped
    /// tool, and anyone can take that key and mint a trial licence with any
    /// expiry date they like. A short window caps what they gain.
    /// </para>
    /// </summary>
    public const int TrialMaxDays = 30;

    /// <summary>Kind value for a time limited evaluation licence.</summary>
    public const string KindTrial = "trial";

    /// <summary>Kind value for a standard licence.</summary>
    public const string KindFull = "full";

    /// <summary>
    /// Every key this build will accept. A licence must be signed by one of
    /// them; this is what stops a fabricated key of the tool's own from
    /// producing accepted licences.
    /// </summary>
    public static readonly PublicKey[] AcceptedKeys = new PublicKey[]
    {
        new PublicKey("2026-09", PublicKey_2026_09),
        new PublicKey("trial",   PublicKey_Trial, TrialMaxDays)
    };

    /// <summary>
    /// Pairs a key's RSA XML with the name recorded in SignedLicense.VerifiedWith and the trial
    /// span that RespectsPolicy enforces for it.
    /// </summary>
    public class PublicKey
    {
        /// <summary>
        /// Copied into SignedLicense.VerifiedWith and quoted in RespectsPolicy's rejection reasons.
        /// </summary>
        public readonly string Name;
        public readonly string Xml;

        /// <summary>
        /// Longest issue-to-expiry span a licence signed with this key may
        /// have, in days. Zero means no such limit (a standard licence).
        /// </summary>
        public readonly int MaxTrialDays;

        /// <summary>
        /// Keys made this way have MaxTrialDays zero, so RespectsPolicy passes anything they sign.
        /// </summary>
        public PublicKey(string name, string xml) : this(name, xml, 0)
        {
        }

        public PublicKey(string name, string xml, int maxTrialDays)
        {
            Name = name;
            Xml = xml;
            MaxTrialDays = maxTrialDays;
        }
    }

    /// <summary>
    /// Looks an embedded key up by its public half, ignoring whitespace.
    /// </summary>
    public static PublicKey FindKey(string publicKeyXml)
    {
        if (string.IsNullOrWhiteSpace(publicKeyXml)) return null;

        // Both sides are stripped of all whitespace, so a key copied with line breaks or
        // indentation still matches the embedded one.
        string wanted = Compact(publicKeyXml);
        foreach (PublicKey key in AcceptedKeys)
        {
            if (key != null && Compact(key.Xml) == wanted) return key;
        }
        // Null means the XML is not one of the keys this build accepts.
        return null;
    }

    private static string Compact(string xml)
    {
        // Null becomes empty so FindKey can compare without a null check.
        if (xml == null) return "";

        var buffer = new StringBuilder(xml.Length);
        foreach (char c in xml)
        {
            if (!char.IsWhiteSpace(c)) buffer.Append(c);
        }
        return buffer.ToString();
    }

    /// <summary>
    /// Whether the text looks like a signed licence at all.
    /// </summary>
    public static bool LooksSigned(string content)
    {
        // Only a shape test. Leading whitespace is skipped and the header is matched without
        // regard to case, but no signature is checked.
        return content != null && content.TrimStart().StartsWith(FormatHeader, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Checks a signed licence against every accepted key. A build that
    /// shipped more than one generation of key keeps working for customers
    /// holding an older download.
    /// </summary>
    public static SignedLicense Verify(string content, out string reason)
    {
        return Verify(content, AcceptedKeys, out reason);
    }

    /// <summary>
    /// Checks a signed licence against the single public key supplied, with
    /// no trial policy applied. Used by the signing tool, which has just made
    /// the signature and wants to read its own output back rather than be
    /// judged by the verifier's rules.
    /// </summary>
    public static SignedLicense Verify(string content, string publicKeyXml, out string reason)
    {
        // The wrapper key has MaxTrialDays zero, so RespectsPolicy accepts even a trial longer
        // than TrialMaxDays through this overload.
        return Verify(content, new PublicKey[] { new PublicKey("given", publicKeyXml) }, out reason);
    }

    /// <summary>
    /// Checks a signed licence against a set of public keys.
    /// <param name="content">The whole licence file as text.</param>
    /// <param name="keys">The keys to try.</param>
    /// <param name="reason">When the file is rejected, a sentence saying why.</param>
    /// <returns>The licence, or null together with <paramref name="reason"/>.</returns>
    /// </summary>
    public static SignedLicense Verify(string content, PublicKey[] keys, out string reason)
    {
        reason = null;

        if (string.IsNullOrWhiteSpace(content))
        {
            reason = "the licence file is empty";
            return null;
        }

        var accepted = new List<PublicKey>();
        if (keys != null)
        {
            foreach (PublicKey key in keys)
            {
                // Null keys, blank XML and XML beginning with an XML comment marker are dropped
                // before any cryptographic work. Only the remaining keys are counted in the
                // mismatch reason.
                if (key != null && !string.IsNullOrWhiteSpace(key.Xml) && !key.Xml.StartsWith("<!--"))
                {
                    accepted.Add(key);
                }
            }
        }
        // Checked before the content is parsed, so a build with no usable key reports that
        // whatever the non-empty file holds.
        if (accepted.Count == 0)
        {
            reason = "no public key is configured in this build";
            return null;
        }

        string payload;
        string signatureText;
        if (!Split(content, out payload, out signatureText))
        {
            reason = "the licence is not in the signed format";
            return null;
        }

        byte[] signature;
        try
        {
            // Convert.FromBase64String skips whitespace inside the text, so a signature wrapped
            // over lines still decodes. Any other bad character lands in the catch.
            signature = Convert.FromBase64String(signatureText);
        }
        catch (FormatException)
        {
            reason = "the signature is not readable";
            return null;
        }

        // The signed bytes are the UTF-8 of the normalized payload. Changing line endings does not
        // break the signature, but any other edit to a field, even a trailing space, does.
        byte[] data = Encoding.UTF8.GetBytes(payload);

        string firstFailure = null;
        // Keys are tried in list order and the first one that verifies wins. That key's policy
        // alone decides acceptance.
        foreach (PublicKey key in accepted)
        {
            string failure;
            if (Matches(key.Xml, data, signature, out failure))
            {
                SignedLicense parsed = ParseFields(payload, out reason);
                // Fields are read only after the signature is good. A genuine signature over a
                // payload lacking customer or due still fails, with ParseFields' reason kept.
                if (parsed == null) return null;
                parsed.VerifiedWith = key.Name;

                // The signature is genuine, but a trial key is never a licence
                // for anything longer than a trial. Checked only once the
                // signature is known good, so a damaged file is still reported
                // as damaged rather than as out of range.
                if (!RespectsPolicy(parsed, key, out reason)) return null;

                return parsed;
            }
            // failure is set only when Matches threw. A plain mismatch leaves firstFailure null,
            // so a key that could not be loaded is reported in preference to a mismatch.
            if (firstFailure == null) firstFailure = failure;
        }

        if (firstFailure != null)
        {
            reason = firstFailure;
        }
        else if (accepted.Count == 1)
        {
            reason = "the signature does not match the licence content";
        }
        else
        {
            // With the two AcceptedKeys this reads "does not match any of the 2 public keys
            // accepted by this build".
            reason = "the signature does not match any of the " + accepted.Count +
                     " public keys accepted by this build";
        }
        return null;
    }

    /// <summary>
    /// Whether a signed licence stays within what its signing key is allowed.
    /// Signature checking alone does not deliver this: the trial key is public
    /// (it is embedded in this file), so anyone can sign with it — the dates
    /// are what limit the damage, and this is what enforces them.
    /// </summary>
    private static bool RespectsPolicy(SignedLicense licence, PublicKey key, out string reason)
    {
        reason = null;
        // Zero or less means the key is unrestricted. That covers every non-trial key and the
        // single-key Verify overload.
        if (key.MaxTrialDays <= 0) return true;

        // IsTrial compares Kind with "trial" ignoring case. A licence with no kind line, which
        // ParseFields makes "full", is refused here.
        if (!licence.IsTrial)
        {
            reason = "the key '" + key.Name + "' may only sign trial licences, " +
                     "and this one is not marked as a trial";
            return false;
        }

        // Without an issue date there is no way to tell how long the licence
        // claims to run, so it cannot be accepted as a trial.
        if (licence.IssuedOn == DateTime.MinValue)
        {
            // MinValue also results when an issued line exists but is not yyyy-MM-dd, because a
            // failed TryParseExact leaves that value.
            reason = "the trial licence does not say when it was issued";
            return false;
        }

        // An issue date of tomorrow still passes; two or more days past the local date is refused.
        // The span check measures only from the claimed issue date, so without this a licence
        // issued far ahead could pass it and run long after today.
        if (licence.IssuedOn > DateTime.Today.AddDays(1))
        {
            reason = "the trial licence says it was issued in the future (" +
                     licence.IssuedOn.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture) + ")";
            return false;
        }

        // A due date before the issue date would give a negative span that slips under the day
        // limit, so it is refused here first.
        if (licence.DueDate < licence.IssuedOn)
        {
            reason = "the trial licence expires before it was issued";
            return false;
        }

        // Both dates are parsed without a time, so the span is whole days. A due date thirty days
        // after issue gives 30 and passes; thirty-one days gives 31 and is refused.
        double days = (licence.DueDate - licence.IssuedOn).TotalDays;
        if (days > key.MaxTrialDays)
        {
            reason = "a trial licence may last at most " + key.MaxTrialDays +
                     " days, this one lasts " + (int)days;
            return false;
        }

        return true;
    }

    private static bool Matches(string publicKeyXml, byte[] data, byte[] signature, out string failure)
    {
        failure = null;
        try
        {
            // VerifyData with the SHA256 OID checks a PKCS#1 v1.5 signature over the SHA256 of
            // data. A fresh provider per call keeps no key state between the keys tried.
            using (var rsa = new RSACryptoServiceProvider())
            {
                // Malformed key XML throws here and is caught below, so the caller gets a reason
                // rather than an exception.
                rsa.FromXmlString(publicKeyXml);
                return rsa.VerifyData(data, CryptoConfig.MapNameToOID("SHA256"), signature);
            }
        }
        catch (Exception ex)
        {
            failure = "the signature could not be checked: " + ex.Message;
            return false;
        }
    }

    /// <summary>
    /// Produces the text that gets signed, from the fields of a licence.
    /// Used by the signing tool so that the two always agree on the layout.
    /// </summary>
    public static string ComposePayload(string customerName, DateTime dueDate, string productName)
    {
        // Sets kind to full and the issue date to the local date today, so this overload's payload
        // always carries all six lines.
        return ComposePayload(customerName, dueDate, productName, KindFull, DateTime.Today);
    }

    /// <summary>
    /// Produces the text that gets signed, from the fields of a licence.
    /// <paramref name="kind"/> is "trial" or "full"; <paramref name="issuedOn"/> is when it was made.
    /// </summary>
    public static string ComposePayload(string customerName, DateTime dueDate, string productName, string kind, DateTime issuedOn)
    {
        var buffer = new StringBuilder();
        buffer.Append(FormatHeader).Append('\n');
        // Trimming here matches ParseFields, which trims values on reading, so what is signed
        // reads back unchanged.
        buffer.Append("customer=").Append((customerName ?? "").Trim()).Append('\n');
        buffer.Append("due=").Append(dueDate.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)).Append('\n');
        buffer.Append("product=").Append((productName ?? "").Trim()).Append('\n');
        // A null kind becomes full. Any other string is written lowercased, even one that is
        // neither trial nor full.
        buffer.Append("kind=").Append((kind ?? KindFull).Trim().ToLowerInvariant()).Append('\n');
        // Every line, the last included, ends in '\n', and Split keeps that final newline when it
        // cuts the payload out.
        buffer.Append("issued=").Append(issuedOn.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture)).Append('\n');
        return buffer.ToString();
    }

    /// <summary>
    /// Combines a payload and its signature into the finished licence file.
    /// </summary>
    public static string ComposeFile(string payload, byte[] signature)
    {
        // Relies on payload ending with '\n' so the separator sits on its own line, with the
        // base64 text on the line after.
        return payload + SignatureSeparator + "\n" + Convert.ToBase64String(signature) + "\n";
    }

    private static bool Split(string content, out string payload, out string signature)
    {
        payload = null;
        signature = null;

        // CRLF and lone CR are folded to '\n' first, so the payload given to the signature check
        // matches ComposePayload's output whatever line endings the file has.
        string normalized = content.Replace("\r\n", "\n").Replace("\r", "\n");
        string separator = "\n" + SignatureSeparator + "\n";
        // The first occurrence is used. The separator needs a newline before it, so one on the
        // very first line is never found.
        int at = normalized.IndexOf(separator, StringComparison.Ordinal);
        if (at < 0) return false;

        // at + 1 keeps the newline that ends the last field, matching the trailing newline
        // ComposePayload signs.
        payload = normalized.Substring(0, at + 1);
        // Trim removes the final newline and any whitespace around the base64 text.
        signature = normalized.Substring(at + separator.Length).Trim();
        // An empty signature counts as unsigned, so the caller reports the format reason rather
        // than an unreadable signature.
        return signature.Length > 0;
    }

    private static SignedLicense ParseFields(string payload, out string reason)
    {
        reason = null;
        // Field names are matched without regard to case, so "Customer=" and "customer=" are the
        // same field.
        var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        foreach (string line in payload.Split('\n'))
        {
            int equals = line.IndexOf('=');
            // Lines with no '=' or with '=' first are skipped, and that includes the header line.
            if (equals <= 0) continue;
            // Only the first '=' splits, so a value may contain '='. A repeated field keeps its
            // last value.
            values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
        }

        string customer;
        string dueText;
        // Only customer and due are required; product, kind and issued fall back to defaults
        // below.
        if (!values.TryGetValue("customer", out customer) || !values.TryGetValue("due", out dueText))
        {
            reason = "the licence is missing the customer or the expiry date";
            return null;
        }

        DateTime due;
        if (!DateTime.TryParseExact(dueText, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                                    System.Globalization.DateTimeStyles.None, out due))
        {
            reason = "the expiry date is not readable: " + dueText;
            return null;
        }

        string product;
        values.TryGetValue("product", out product);

        // "kind" and "issued" are new fields; licences signed before they existed have neither,
        // and must keep working exactly as before (treated as standard licences).
        string kind;
        // A blank kind counts as missing, so only an explicit, non-blank "trial" makes a licence a
        // trial.
        if (!values.TryGetValue("kind", out kind) || string.IsNullOrWhiteSpace(kind)) kind = KindFull;

        DateTime issued = DateTime.MinValue;
        string issuedText;
        if (values.TryGetValue("issued", out issuedText))
        {
            // The return value is ignored. A failed parse leaves issued at DateTime.MinValue, the
            // same as having no issued line, and RespectsPolicy refuses that under a trial key.
            DateTime.TryParseExact(issuedText, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                                   System.Globalization.DateTimeStyles.None, out issued);
        }

        return new SignedLicense
        {
            CustomerName = customer,
            DueDate = due,
            ProductName = product ?? "",
            Kind = kind.Trim().ToLowerInvariant(),
            IssuedOn = issued
        };
    }

    public class SignedLicense
    {
        public string CustomerName;
        public DateTime DueDate;
        public string ProductName;

        /// <summary>"trial" or "full".</summary>
        public string Kind;

        /// <summary>When the licence was signed; DateTime.MinValue for an old licence file.</summary>
        public DateTime IssuedOn;

        /// <summary>Which key in LicenseSigning.AcceptedKeys checked out.</summary>
        public string VerifiedWith;

        /// <summary>
        /// Compares ignoring case, although ParseFields already lowercases Kind.
        /// </summary>
        public bool IsTrial { get { return string.Equals(Kind, KindTrial, StringComparison.OrdinalIgnoreCase); } }
    }
}
