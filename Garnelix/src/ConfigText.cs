/*
 * Sanitizes configuration text and checks single values against the shape expected for their
 * field. SanitizeCore does the cleaning for Sanitize, SanitizeMultiline and both SanitizeXmlText
 * walkers. It returns the cleaned text plus a report that BuildReport assembles, or a null report
 * when nothing changed. TryValidate first reruns that pass and rejects any value it would still
 * change, so callers must sanitize before they validate. It then picks one private rule by
 * FieldKind. The rules share the compiled regex fields and the helpers CheckLength,
 * HasParentDirectorySegment and IsReservedDeviceName, and all shared state is read-only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

/// <summary>
/// Configuration texts can contain invisible garbage: a ZERO WIDTH SPACE, a byte order mark, a NO-BREAK SPACE instead
/// of a real space, or a null byte from a broken copy/paste. Such characters leave no visible trace, so a configuration
/// that looks perfect refuses to apply.
/// <br/>
/// Two things are applied:
/// <br/>
/// 1. Every configuration text is SANITIZED, so nothing invisible can reach the configuration or the registry.
/// <br/>
/// 2. The individual configuration entries are VALIDATED against their expected format. The validation is strict enough to
///    catch values that are definitely wrong, while accepting legitimate values such as "%userprofile%\Documents" and
///    names with spaces inside.
/// </summary>
public static class ConfigText {
	/// <summary>What a configuration entry is expected to look like. The matching validation rule is deliberately conservative.</summary>
	public enum FieldKind {
		/// <summary>Free text with no usable structure: only the length check applies.</summary>
		FreeText,
		/// <summary>A file extension.</summary>
		Extension,
		/// <summary>A drive letter, with or without the trailing colon.</summary>
		DriveLetter,
		/// <summary>A local path (rooted or starting with an environment variable) or a UNC path.</summary>
		Path,
		/// <summary>A UNC path.</summary>
		UncPath,
		/// <summary>A bare file name: no path separator, no drive letter.</summary>
		BareFileName,
		/// <summary>An application: a ProgID (Excel.Application.16) or a path to an executable.</summary>
		ProgIdOrExePath,
		/// <summary>An ODBC DSN name.</summary>
		OdbcDsn,
		/// <summary>An ODBC driver display name.</summary>
		OdbcDriver,
		/// <summary>The architecture an ODBC driver is registered for: "32" or "64".</summary>
		OdbcPlatform,
		/// <summary>An ODBC connection string made of key=value pairs.</summary>
		OdbcConnectionString,
		/// <summary>A shell menu item name.</summary>
		MenuItemName,
		/// <summary>An executable or a path to one.</summary>
		CommandLine,
		/// <summary>Command line parameters.</summary>
		Parameters,
		/// <summary>A local or domain group/user name, or a SID.</summary>
		UserOrGroup,
		/// <summary>A *.reg style value block for a registry tweak: quoted names, '=' values, dword:/hex: values.</summary>
		RegistryValueBlock
	}

	/// <summary>The longest path the Windows API accepts with the \\?\ prefix.</summary>
	public const int MaxPathLength = 32767;

	/// <summary>The maximum length of a command line passed through cmd.exe.</summary>
	public const int MaxParametersLength = 8191;

	/// <summary>The maximum length of a free text value.</summary>
	public const int MaxFreeTextLength = 1024;

	// Characters that are not allowed in an ODBC data source name.
	private const string OdbcDsnForbiddenChars = "[]{}(),;?*=!@\\\"'";

	/// <summary>Readable names of invisible and non-printable characters, used when describing removed characters in the log.</summary>
	private static readonly Dictionary<char, string> KnownCharacterNames = new Dictionary<char, string> {
		{ '\u0000', "NULL" },
		{ '\u0009', "TAB" },
		{ '\u000A', "LINE FEED" },
		{ '\u000D', "CARRIAGE RETURN" },
		{ '\u001B', "ESCAPE" },
		{ '\u00A0', "NO-BREAK SPACE" },
		{ '\u00AD', "SOFT HYPHEN" },
		{ '\u200B', "ZERO WIDTH SPACE" },
		{ '\u200C', "ZERO WIDTH NON-JOINER" },
		{ '\u200D', "ZERO WIDTH JOINER" },
		{ '\u200E', "LEFT-TO-RIGHT MARK" },
		{ '\u200F', "RIGHT-TO-LEFT MARK" },
		{ '\u2028', "LINE SEPARATOR" },
		{ '\u2029', "PARAGRAPH SEPARATOR" },
		{ '\u202A', "LEFT-TO-RIGHT EMBEDDING" },
		{ '\u202B', "RIGHT-TO-LEFT EMBEDDING" },
		{ '\u202C', "POP DIRECTIONAL FORMATTING" },
		{ '\u202D', "LEFT-TO-RIGHT OVERRIDE" },
		{ '\u202E', "RIGHT-TO-LEFT OVERRIDE" },
		{ '\u2060', "WORD JOINER" },
		{ '\u2066', "LEFT-TO-RIGHT ISOLATE" },
		{ '\u2067', "RIGHT-TO-LEFT ISOLATE" },
		{ '\u2068', "FIRST STRONG ISOLATE" },
		{ '\u2069', "POP DIRECTIONAL ISOLATE" },
		{ '\u3000', "IDEOGRAPHIC SPACE" },
		{ '\uFEFF', "ZERO WIDTH NO-BREAK SPACE (BOM)" },
		{ '\uFFFD', "REPLACEMENT CHARACTER - failed decoding" }
	};

	// An extension without the leading dot: only letters, digits, '_', '+' and '-', 1-24 characters.
	private static readonly Regex ExtensionPattern = new Regex(
		@"^[A-Za-z0-9][A-Za-z0-9_+\-]{0,23}$",
		RegexOptions.Compiled | RegexOptions.CultureInvariant);
	// A single drive letter; the colon is stripped before matching.
	private static readonly Regex DriveLetterPattern = new Regex(
		@"^[A-Za-z]$",
		RegexOptions.Compiled | RegexOptions.CultureInvariant);
	// A UNC share: \\server\share[\more...], optionally ending in a separator.
	private static readonly Regex UncPattern = new Regex(
		@"^\\\\[^\\/:*?""<>|]+(\\[^\\/:*?""<>|]+)+\\?$",
		RegexOptions.Compiled | RegexOptions.CultureInvariant);
	// A local absolute path: a drive letter followed by a separator.
	private static readonly Regex LocalRootedPattern = new Regex(
		@"^[A-Za-z]:\\",
		RegexOptions.Compiled | RegexOptions.CultureInvariant);
	// A Windows SID: S-1-<authority> followed by one or more sub-authorities.
	private static readonly Regex SidPattern = new Regex(
		@"^S-1-\d+(-\d+)+$",
		RegexOptions.Compiled | RegexOptions.CultureInvariant);
	// A domain account: DOMAIN\name with no further separator and no illegal file name characters.
	private static readonly Regex DomainAccountPattern = new Regex(
		@"^[^\\/:*?""<>|]{1,255}\\[^\\/:*?""<>|]{1,256}$",
		RegexOptions.Compiled | RegexOptions.CultureInvariant);
	// A bare account name or group name: no separators, no illegal file name characters.
	private static readonly Regex BareAccountPattern = new Regex(
		@"^[^\\/:*?""<>|]{1,256}$",
		RegexOptions.Compiled | RegexOptions.CultureInvariant);
	// An application file name (without a path): "chrome.exe", "My Tool.exe".
	private static readonly Regex ExecutableNamePattern = new Regex(
		@"^[^\\/:*?""<>|]{1,255}\.exe$",
		RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

	/// <summary>Sanitizes a single-line value and discards the report.</summary>
	public static string Sanitize(string value) {
		string report;
		return Sanitize(value, out report);
	}

	/// <summary>
	/// Removes control characters, invisible format characters (ZERO WIDTH SPACE, byte order marks, ...), normalizes
	/// Unicode spaces (NO-BREAK SPACE, IDEOGRAPHIC SPACE, ...) to a plain space, normalizes the text to Unicode form C
	/// and trims leading/trailing spaces. Sets report to a description of the changes, or null when nothing changed.
	/// </summary>
	public static string Sanitize(string value, out string report) {
		return SanitizeCore(value, false, out report);
	}

	/// <summary>
	/// Sanitizes every text node and attribute value below the given node in place and returns the number of changed
	/// values. Each change is passed to report together with the path of the node.
	/// </summary>
	public static int SanitizeXmlText(XmlNode root, Action<string> report) {
		// A null root is not an error: it simply counts as zero changed values.
		if (root == null) return 0;

		int changed = 0;
		// The counter is passed by ref through the recursion so every level adds to one total.
		SanitizeXmlTextRecursive(root, report, ref changed);
		return changed;
	}

	private static void SanitizeXmlTextRecursive(XmlNode node, Action<string> report, ref int changed) {
		// Text and CDATA contents use the multi-line pass, so line breaks and tabs in element text
		// survive. Attribute values below use the single-line pass and are also trimmed.
		if (node.NodeType == XmlNodeType.Text || node.NodeType == XmlNodeType.CDATA) {
			var original = node.Value;
			if (!String.IsNullOrEmpty(original)) {
				string notes;
				var cleaned = SanitizeMultiline(original, out notes);
				// Only a non-null report means something changed, so a node is rewritten and
				// counted only then and untouched nodes keep their exact value.
				if (notes != null) {
					node.Value = cleaned;
					changed++;
					// The parent element's path is used because DescribeNodePath stops at the
					// first non-element node and would give '(unknown node)' for the text node
					// itself.
					if (report != null) report(String.Format(CultureInfo.InvariantCulture, "{0}: {1}", DescribeNodePath(node.ParentNode), notes));
				}
			}
		} else {
			if (node.Attributes != null) {
				foreach (XmlAttribute attribute in node.Attributes) {
					var original = attribute.Value;
					if (String.IsNullOrEmpty(original)) continue;

					string notes;
					var cleaned = Sanitize(original, out notes);
					if (notes != null) {
						attribute.Value = cleaned;
						changed++;
						// Example: an attribute name on /config/item with the value ' Report'
						// followed by a NO-BREAK SPACE is reported as '/config/item/@name: Unicode
						// spaces normalized to plain space; leading/trailing spaces trimmed'.
						if (report != null) report(String.Format(CultureInfo.InvariantCulture, "{0}/@{1}: {2}", DescribeNodePath(node), attribute.Name, notes));
					}
				}
			}

			// Materialize the list first, a text node can be removed while its siblings are being walked over.
			var children = new List<XmlNode>();
			foreach (XmlNode child in node.ChildNodes) children.Add(child);
			foreach (XmlNode child in children) SanitizeXmlTextRecursive(child, report, ref changed);
		}
	}

	/// <summary>
	/// The XDocument counterpart of SanitizeXmlText above: sanitizes every text node and attribute value below the given
	/// container in place, reports each change with the path of its element and returns the number of changed values.
	/// </summary>
	public static int SanitizeXmlText(XContainer root, Action<string> report) {
		if (root == null) return 0;

		int changed = 0;

		// The descendant text nodes are copied into a list before any Value is assigned, so the
		// walk never runs over a tree being changed. XCData derives from XText, so CDATA sections
		// are cleaned as well.
		var texts = new List<XText>(root.DescendantNodes().OfType<XText>());
		foreach (var node in texts) {
			var original = node.Value;
			if (String.IsNullOrEmpty(original)) continue;

			string notes;
			var cleaned = SanitizeMultiline(original, out notes);
			if (notes == null) continue;

			node.Value = cleaned;
			changed++;
			if (report != null) report(DescribeElementPath(node.Parent) + ": " + notes);
		}

		// Attributes get a second pass over Descendants(), which yields the elements below root.
		// Here attribute values use the multi-line pass, so unlike the XmlNode walker they are not
		// trimmed.
		var elements = new List<XElement>(root.Descendants());
		foreach (var element in elements) {
			foreach (var attribute in new List<XAttribute>(element.Attributes())) {
				var original = attribute.Value;
				if (String.IsNullOrEmpty(original)) continue;

				string notes;
				var cleaned = SanitizeMultiline(original, out notes);
				if (notes == null) continue;

				attribute.Value = cleaned;
				changed++;
				if (report != null) report(DescribeElementPath(element) + "/@" + attribute.Name.LocalName + ": " + notes);
			}
		}

		return changed;
	}

	private static string DescribeElementPath(XElement element) {
		// A text node lying directly under an XDocument has no parent element and ends up here.
		if (element == null) return "(unknown node)";

		var path = new List<string>();
		// Walks up through Parent and inserts each name at the front, so element c under b under a
		// gives '/a/b/c'. LocalName drops any namespace.
		for (var current = element; current != null; current = current.Parent) path.Insert(0, current.Name.LocalName);
		return "/" + String.Join("/", path.ToArray());
	}

	private static string DescribeNodePath(XmlNode node) {
		if (node == null) return "(unknown node)";

		var path = new List<string>();
		// Stops at the first non-element ancestor, normally the XmlDocument, so the path starts at
		// the document element. XmlNode.Name is the qualified name, so prefixes are kept.
		for (var current = node; current != null && current.NodeType == XmlNodeType.Element; current = current.ParentNode) path.Insert(0, current.Name);
		return path.Count == 0 ? "(unknown node)" : "/" + String.Join("/", path.ToArray());
	}

	/// <summary>Like Sanitize, but keeps real line breaks and tabs, for multi-line configuration blocks such as registry tweak values.</summary>
	public static string SanitizeMultiline(string value, out string report) {
		return SanitizeCore(value, true, out report);
	}

	/// <summary>
	/// Builds the cleaned text in one pass and records every removed character for the report. It
	/// then applies NFC and trims only for single-line values.
	/// </summary>
	private static string SanitizeCore(string value, bool preserveLineBreaks, out string report) {
		report = null;
		// Null becomes an empty string and empty stays empty, both with a null report, so callers
		// never get null back.
		if (String.IsNullOrEmpty(value)) return value == null ? String.Empty : value;

		var builder = new StringBuilder(value.Length);
		var removed = new List<char>();
		bool spacesNormalized = false;

		int i = 0;
		while (i < value.Length) {
			char c = value[i];

			// Valid surrogate pairs are real characters (emoji, CJK extension B, ...), keep them intact.
			if (Char.IsHighSurrogate(c)) {
				// A high surrogate is kept only with the low surrogate right after it. i is
				// advanced here and once more at the end of the loop, so both halves are consumed.
				// A high surrogate at the end or before another character is removed, and so is
				// any low surrogate without its partner.
				if (i + 1 < value.Length && Char.IsLowSurrogate(value[i + 1])) {
					builder.Append(c);
					builder.Append(value[i + 1]);
					i++;
				} else {
					removed.Add(c);
				}
			} else if (Char.IsLowSurrogate(c)) {
				removed.Add(c);
			} else if (preserveLineBreaks && (c == '\r' || c == '\n' || c == '\t')) {
				builder.Append(c);
			} else {
				var category = CharUnicodeInfo.GetUnicodeCategory(c);

				// Control characters (including TAB, CR, LF unless preserved), format characters (zero width space, BOM,
				// bidi overrides), line/paragraph separators and decoding failures are never legitimate in this config.
				if (Char.IsControl(c)
					|| category == UnicodeCategory.Format
					|| category == UnicodeCategory.LineSeparator
					|| category == UnicodeCategory.ParagraphSeparator
					|| c == '\uFFFD') {
					// Every occurrence is recorded, so three ZERO WIDTH SPACEs count as three in
					// the report even though the name is listed once.
					removed.Add(c);
				} else if (category == UnicodeCategory.SpaceSeparator && c != ' ') {
					// NO-BREAK SPACE, IDEOGRAPHIC SPACE, EN/EM/THIN SPACE etc. all render like a normal space.
					builder.Append(' ');
					// Only a flag is kept: the report says that spaces were replaced, but not
					// which ones or how many.
					spacesNormalized = true;
				} else {
					builder.Append(c);
				}
			}

			i++;
		}

		var cleaned = builder.ToString();

		// NFC composition merges e.g. "e" + combining acute into a single "e-acute".
		bool normalizationFailed = false;
		bool normalized = false;
		try {
			// NFC runs after removal, so 'e', a ZERO WIDTH SPACE and a combining acute become a
			// single precomposed e-acute once the space is gone. A change is detected by ordinal
			// comparison.
			var composed = cleaned.Normalize(NormalizationForm.FormC);
			if (!String.Equals(composed, cleaned, StringComparison.Ordinal)) {
				normalized = true;
				cleaned = composed;
			}
		} catch (ArgumentException) {
			// If Normalize throws ArgumentException, the text stays as built above and the report
			// carries a warning. Such a value always has a non-null report, so IsClean and
			// TryValidate reject it.
			normalizationFailed = true;
		}

		bool spacesTrimmed = false;
		// Trimming only happens in single-line mode, so indentation and trailing spaces of
		// multi-line blocks are kept.
		if (!preserveLineBreaks) {
			var trimmed = cleaned.Trim();
			spacesTrimmed = trimmed.Length != cleaned.Length;
			cleaned = trimmed;
		}

		report = BuildReport(removed, spacesNormalized, normalized, spacesTrimmed, normalizationFailed);
		return cleaned;
	}

	/// <summary>True when the value contains nothing Sanitize would remove or normalize.</summary>
	public static bool IsClean(string value) {
		string report;
		// The single-line pass is used, so any tab, line break or leading or trailing space makes
		// a value unclean.
		Sanitize(value, out report);
		return report == null;
	}

	private static string BuildReport(List<char> removed, bool spacesNormalized, bool normalized, bool spacesTrimmed, bool normalizationFailed) {
		// Returning null here is what every caller treats as nothing changed.
		if (removed.Count == 0 && !spacesNormalized && !normalized && !spacesTrimmed && !normalizationFailed) return null;

		var parts = new List<string>();

		if (removed.Count > 0) {
			// Example: three U+200B and one U+FEFF give 'removed 4 disallowed character(s): U+200B
			// (ZERO WIDTH SPACE), U+FEFF (ZERO WIDTH NO-BREAK SPACE (BOM))'. The count includes
			// repeats, and the names are listed in first-seen order without repeats.
			var distinct = new List<string>();
			foreach (var character in removed) {
				var name = DescribeChar(character);
				if (!distinct.Contains(name)) distinct.Add(name);
			}
			parts.Add(String.Format(CultureInfo.InvariantCulture, "removed {0} disallowed character(s): {1}", removed.Count, String.Join(", ", distinct.ToArray())));
		}

		if (spacesNormalized) parts.Add("Unicode spaces normalized to plain space");
		if (normalized) parts.Add("normalized to Unicode form C");
		if (spacesTrimmed) parts.Add("leading/trailing spaces trimmed");
		if (normalizationFailed) parts.Add("WARNING: Unicode normalization failed, text left as is");

		// Parts always appear in the fixed order removed, spaces, NFC, trimmed, warning, whatever
		// order the changes happened in.
		return String.Join("; ", parts.ToArray());
	}

	/// <summary>A printable description of a character for the log, e.g. "U+200B (ZERO WIDTH SPACE)".</summary>
	public static string DescribeChar(char c) {
		// X4 pads to four uppercase hex digits, which covers every char because a char is one
		// UTF-16 code unit.
		var code = String.Format(CultureInfo.InvariantCulture, "U+{0:X4}", (int) c);
		string name;
		if (KnownCharacterNames.TryGetValue(c, out name)) return code + " (" + name + ")";
		// A character without a readable name falls back to its Unicode category name, for example
		// 'U+0007 (Control)'.
		return code + " (" + CharUnicodeInfo.GetUnicodeCategory(c).ToString() + ")";
	}

	/// <summary>
	/// Checks a configuration value for a specific field.
	/// Returns true and leaves reason null when the value is acceptable.
	/// Otherwise returns false and sets reason to a short, user-facing explanation.
	/// </summary>
	public static bool TryValidate(string value, FieldKind kind, out string reason) {
		reason = null;
		// Null and empty values are accepted for every kind; whether a field may be empty is left
		// to the caller.
		if (value == null) return true;

		// Registry blocks are checked with the multi-line pass so their line breaks and tabs are
		// not taken for disallowed characters.
		bool multiline = kind == FieldKind.RegistryValueBlock;
		string sanitizeReport;
		if (multiline) {
			SanitizeMultiline(value, out sanitizeReport);
		} else {
			Sanitize(value, out sanitizeReport);
		}
		// Validation does not clean. Any value the sanitizer would change is rejected, even one
		// with only a leading or trailing space. Example: ' pdf' as an Extension fails here, while
		// 'pdf' goes on to the extension rule.
		if (sanitizeReport != null) {
			reason = "the value contains invisible or non-printable characters and must be sanitized first";
			return false;
		}

		if (value.Length == 0) return true;

		switch (kind) {
			case FieldKind.FreeText:
				return CheckLength(value, MaxFreeTextLength, out reason);
			case FieldKind.Extension:
				return ValidateExtension(value, out reason);
			case FieldKind.DriveLetter:
				return ValidateDriveLetter(value, out reason);
			case FieldKind.Path:
				return ValidatePath(value, out reason);
			case FieldKind.UncPath:
				return ValidateUncPath(value, out reason);
			case FieldKind.BareFileName:
				return ValidateBareFileName(value, out reason);
			case FieldKind.ProgIdOrExePath:
				return ValidateProgIdOrExePath(value, out reason);
			case FieldKind.OdbcDsn:
				return ValidateOdbcDsn(value, out reason);
			case FieldKind.OdbcDriver:
				return ValidateOdbcDriver(value, out reason);
			case FieldKind.OdbcPlatform:
				return ValidateOdbcPlatform(value, out reason);
			case FieldKind.OdbcConnectionString:
				return ValidateOdbcConnectionString(value, out reason);
			case FieldKind.MenuItemName:
				return ValidateMenuItemName(value, out reason);
			case FieldKind.CommandLine:
				return ValidateCommandLine(value, out reason);
			case FieldKind.Parameters:
				return ValidateParameters(value, out reason);
			case FieldKind.UserOrGroup:
				return ValidateUserOrGroup(value, out reason);
			case FieldKind.RegistryValueBlock:
				return ValidateRegistryValueBlock(value, out reason);
			// Any FieldKind value without its own case is checked as free text.
			default:
				return CheckLength(value, MaxFreeTextLength, out reason);
		}
	}

	/// <summary>
	/// Convenience wrapper combining Sanitize and TryValidate.
	/// Returns the sanitized value, sets report to the sanitization report (or null) and sets isValid/reason accordingly.
	/// </summary>
	public static string SanitizeAndValidate(string value, FieldKind kind, out string report, out bool isValid, out string reason) {
		// The returned value is the sanitized one and report is kept whatever the validation
		// outcome, so a caller can show both the changes and the rejection reason.
		var sanitized = kind == FieldKind.RegistryValueBlock ? SanitizeMultiline(value, out report) : Sanitize(value, out report);
		isValid = TryValidate(sanitized, kind, out reason);
		return sanitized;
	}

	private static bool CheckLength(string value, int max, out string reason) {
		// Length counts UTF-16 code units, so a surrogate pair counts as two characters.
		if (value.Length > max) {
			reason = String.Format(CultureInfo.InvariantCulture, "the value is {0} characters long, the maximum allowed is {1}", value.Length, max);
			return false;
		}
		reason = null;
		return true;
	}

	private static bool ValidateExtension(string value, out string reason) {
		// Only leading dots are stripped, so '.pdf' and '..pdf' both become 'pdf', while 'pdf.'
		// fails the pattern.
		var candidate = value.TrimStart('.');
		if (candidate.Length == 0) {
			reason = "the extension contains only dots";
			return false;
		}

		if (!ExtensionPattern.IsMatch(candidate)) {
			// Users sometimes paste a path instead of an extension, give a specific hint for that case.
			if (candidate.IndexOf('\\') >= 0 || candidate.IndexOf('/') >= 0 || candidate.IndexOf(':') >= 0) {
				reason = "this looks like a file path, not an extension: the extension column expects just the extension (for example 'pdf')";
				return false;
			}
			reason = "the extension must start with a letter or a digit and may contain only letters, digits, underscore, plus and hyphen (max 24 characters)";
			return false;
		}

		reason = null;
		return true;
	}

	private static bool ValidateDriveLetter(string value, out string reason) {
		var candidate = value;
		// The backslash is removed before the colon, so 'C:\' reduces to 'C' in two steps. Each
		// strip is independent, so 'C\' reduces to 'C' as well.
		if (candidate.EndsWith("\\", StringComparison.Ordinal)) candidate = candidate.Substring(0, candidate.Length - 1);
		if (candidate.EndsWith(":", StringComparison.Ordinal)) candidate = candidate.Substring(0, candidate.Length - 1);

		if (!DriveLetterPattern.IsMatch(candidate)) {
			reason = "the drive letter must be a single letter, optionally followed by ':' or ':\\'";
			return false;
		}

		reason = null;
		return true;
	}

	private static bool ValidatePath(string value, out string reason) {
		// Checks run in the order length, forbidden characters, '..' segments and root form, so
		// the first failing check decides the message.
		if (!CheckLength(value, MaxPathLength, out reason)) return false;

		// Characters that are never valid in a Windows path, regardless of the leading root.
		if (value.IndexOfAny(new[] { '"', '<', '>', '|', '*', '?' }) >= 0) {
			reason = "the path contains one of the characters \" < > | * ? which are not allowed in a Windows path";
			return false;
		}

		if (HasParentDirectorySegment(value)) {
			reason = "the path contains a '..' segment";
			return false;
		}

		// Paths starting with an environment variable (%userprofile%\Documents, %Temp%\file.txt, ...) are accepted as is,
		// every other value must be a rooted local path or a UNC path.
		if (value.StartsWith("%", StringComparison.Ordinal)) {
			// Only a second '%' somewhere after the first is required: '%userprofile%\Documents'
			// passes and '%userprofile\Documents' is rejected. Nothing after the variable is
			// checked for a root.
			if ((value.IndexOf('%', 1)) < 0) {
				reason = "the environment variable in the path is not closed by a matching '%'";
				return false;
			}
		} else if (!LocalRootedPattern.IsMatch(value) && !UncPattern.IsMatch(value)) {
			// LocalRootedPattern needs a letter, a colon and a backslash, so 'C:folder' and
			// 'C:/folder' are rejected. UncPattern needs a server and at least one share segment,
			// so '\\server' alone is rejected.
			reason = "the path must be rooted (for example 'C:\\folder'), a UNC path (for example '\\\\server\\share') or start with an environment variable";
			return false;
		}

		reason = null;
		return true;
	}

	private static bool ValidateUncPath(string value, out string reason) {
		if (!CheckLength(value, MaxPathLength, out reason)) return false;

		if (value.StartsWith("%", StringComparison.Ordinal)) {
			// A path starting with an environment variable is checked with the general path rules.
			return ValidatePath(value, out reason);
		}

		// UncPattern rejects empty segments, forward slashes and the characters : * ? " < > | in
		// any segment, so '\\server\\share' with a doubled inner backslash fails.
		if (!UncPattern.IsMatch(value)) {
			reason = "the value must be a UNC path in the form '\\\\server\\share'";
			return false;
		}
		if (HasParentDirectorySegment(value)) {
			reason = "the path contains a '..' segment";
			return false;
		}

		reason = null;
		return true;
	}

	private static bool ValidateBareFileName(string value, out string reason) {
		if (!CheckLength(value, 255, out reason)) return false;

		// Separators and ':' are tested before GetInvalidFileNameChars, which also contains them,
		// so these common mistakes get their own messages.
		if (value.IndexOf('\\') >= 0 || value.IndexOf('/') >= 0) {
			reason = "only the file name is expected here, without any path";
			return false;
		}
		if (value.IndexOf(':') >= 0) {
			reason = "the file name must not contain ':'";
			return false;
		}
		// Any '..' inside the name is rejected, not only a whole '..', so 'a..b.txt' fails while
		// 'a.b.txt' passes.
		if (value == "." || value == ".." || value.IndexOf("..", StringComparison.Ordinal) >= 0) {
			reason = "the file name contains '..'";
			return false;
		}
		if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
			reason = "the file name contains characters that are not allowed in a Windows file name";
			return false;
		}
		if (value.EndsWith(".", StringComparison.Ordinal) || value.EndsWith(" ", StringComparison.Ordinal)) {
			reason = "the file name must not end with a dot or a space";
			return false;
		}
		if (IsReservedDeviceName(value)) {
			reason = "the file name is a reserved Windows device name (CON, PRN, AUX, NUL, COM1-9, LPT1-9)";
			return false;
		}

		reason = null;
		return true;
	}

	private static bool ValidateProgIdOrExePath(string value, out string reason) {
		// Anything that looks like a path (rooted, UNC, environment variable prefix, a colon or a slash) uses full path rules.
		bool looksLikePath = LocalRootedPattern.IsMatch(value) || value.StartsWith("\\\\", StringComparison.Ordinal) || value.StartsWith("%", StringComparison.Ordinal) || value.IndexOf(':') >= 0 || value.IndexOf('/') >= 0;
		if (looksLikePath) {
			if (!ValidatePath(value, out reason)) return false;
			// The .exe test is case-insensitive and comes after ValidatePath, so a valid rooted
			// path to a .bat file fails here with the .exe message.
			if (!value.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)) {
				reason = "the application path must point to an .exe file";
				return false;
			}
			reason = null;
			return true;
		}

		// A value starting with a single backslash is a path whose drive letter is missing.
		if (value.StartsWith("\\", StringComparison.Ordinal)) {
			reason = String.Format(CultureInfo.InvariantCulture, "this looks like a path with the drive letter missing (for example 'C:' before '{0}')", value);
			return false;
		}

		// Otherwise it is treated as a ProgID like "Excel.Application.16".
		if (!CheckLength(value, 255, out reason)) return false;

		// Reject empty segments caused by a stray or doubled backslash.
		var segments = value.Split('\\');
		foreach (var segment in segments) {
			if (segment.Length == 0) {
				reason = "the application identifier contains an empty segment (a stray or doubled backslash)";
				return false;
			}
		}

		reason = null;
		return true;
	}

	private static bool ValidateOdbcDsn(string value, out string reason) {
		if (!CheckLength(value, 32, out reason)) return false;

		// Spaces are not in the forbidden set, so a DSN such as 'Sales Data' is accepted within
		// the 32-character limit.
		if (value.IndexOfAny(OdbcDsnForbiddenChars.ToCharArray()) >= 0) {
			reason = "the DSN name must not contain any of the characters []{}(),;?*=!@\\\"'";
			return false;
		}

		reason = null;
		return true;
	}

	private static bool ValidateOdbcDriver(string value, out string reason) {
		// Driver display names are free text, only the length is checked.
		return CheckLength(value, 255, out reason);
	}

	private static bool ValidateOdbcPlatform(string value, out string reason) {
		// Anything that clearly says 32 bit ('32' or '86') or 64 bit ('64') is accepted.
		if (value.IndexOf("32", StringComparison.Ordinal) >= 0 || value.IndexOf("86", StringComparison.Ordinal) >= 0 || value.IndexOf("64", StringComparison.Ordinal) >= 0) {
			reason = null;
			return true;
		}

		reason = "the platform must identify either 32 bit (containing '32' or '86') or 64 bit (containing '64')";
		return false;
	}

	private static bool ValidateOdbcConnectionString(string value, out string reason) {
		if (!CheckLength(value, 4096, out reason)) return false;

		// Connection strings are made of attributes separated by ';'. Each attribute is "Keyword=value".
		var attributes = value.Split(';');
		bool foundAttribute = false;
		foreach (var part in attributes) {
			var trimmed = part.Trim();
			if (trimmed.Length == 0) continue;

			int equals = trimmed.IndexOf('=');
			if (equals <= 0) {
				reason = "the connection string must be a sequence of 'key=value' pairs separated by ';' (offending fragment: '" + trimmed + "')";
				return false;
			}
			foundAttribute = true;
		}

		// A value made only of ';' and spaces has no pair and is rejected here.
		if (!foundAttribute) {
			reason = "the connection string does not contain any 'key=value' pair";
			return false;
		}

		reason = null;
		return true;
	}

	private static bool ValidateMenuItemName(string value, out string reason) {
		// Menu item names become part of a registry key path, so the file name rules apply.
		if (!CheckLength(value, 128, out reason)) return false;

		// GetInvalidFileNameChars contains '\' and '/', so a name with a path separator is
		// rejected here too.
		if (value.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
			reason = "the name contains characters that are not allowed in a Windows file name";
			return false;
		}
		if (value.EndsWith(".", StringComparison.Ordinal)) {
			reason = "the name must not end with a dot";
			return false;
		}
		if (IsReservedDeviceName(value)) {
			reason = "the name is a reserved Windows device name (CON, PRN, AUX, NUL, COM1-9, LPT1-9)";
			return false;
		}

		reason = null;
		return true;
	}

	private static bool ValidateCommandLine(string value, out string reason) {
		if (!CheckLength(value, MaxPathLength, out reason)) return false;

		// The caller quotes the command itself, so a stray '"' is never legitimate.
		if (value.IndexOf('"') >= 0) {
			reason = "the command must not contain double quotes: the caller already quotes it";
			return false;
		}
		// Bare executable names (no path at all) and full paths are both accepted.
		bool bareName = value.IndexOf('\\') < 0 && value.IndexOf('/') < 0 && value.IndexOf(':') < 0 && !value.StartsWith("%", StringComparison.Ordinal);
		if (bareName) {
			if (!ExecutableNamePattern.IsMatch(value)) {
				reason = "the command must be an executable name ending in .exe or a full path";
				return false;
			}
			reason = null;
			return true;
		}

		return ValidatePath(value, out reason);
	}

	private static bool ValidateParameters(string value, out string reason) {
		if (!CheckLength(value, MaxParametersLength, out reason)) return false;

		// Quoting must be balanced, an odd number of double quotes always indicates a broken value.
		int quoteCount = 0;
		// Example: '-f "a b" -v' has two quotes and passes, '-f "a b' has one and fails.
		foreach (char c in value) {
			if (c == '"') quoteCount++;
		}
		if (quoteCount % 2 != 0) {
			reason = "the parameters contain an odd number of double quotes: quoting is not balanced";
			return false;
		}

		reason = null;
		return true;
	}

	private static bool ValidateRegistryValueBlock(string value, out string reason) {
		if (!CheckLength(value, 65536, out reason)) return false;

		// The block is accepted as soon as one line looks like a *.reg value entry: a quoted name followed by '='.
		foreach (var rawLine in value.Split('\n')) {
			var line = rawLine.Trim();
			if (line.StartsWith("\"", StringComparison.Ordinal) && line.IndexOf('=') > 0) {
				reason = null;
				return true;
			}
		}

		reason = "the registry block does not contain any \"name\"=\"value\" line";
		return false;
	}

	private static bool ValidateUserOrGroup(string value, out string reason) {
		// The forms are tried in the order SID, DOMAIN\name, bare name. Example:
		// 'BUILTIN\Administrators' matches the domain form, while 'a\b\c' matches none because the
		// bare pattern allows no backslash and the domain pattern allows only one.
		if (SidPattern.IsMatch(value) || DomainAccountPattern.IsMatch(value) || BareAccountPattern.IsMatch(value)) {
			reason = null;
			return true;
		}
		reason = "the value must be a SID (S-1-...), an account in the form DOMAIN\\name, or a plain account name without path separators";
		return false;
	}

	/// <summary>True when any backslash/slash separated segment is exactly '..', a classic path traversal artifact.</summary>
	private static bool HasParentDirectorySegment(string value) {
		// Only a whole segment equal to '..' counts: 'C:\a\..\b' is caught, while 'C:\a..b' and
		// '...' are not.
		var segments = value.Split(new[] { '\\', '/' });
		foreach (var segment in segments) {
			if (segment == "..") return true;
		}
		return false;
	}

	/// <summary>
	/// True when the value is a reserved MS-DOS/Win32 device name, possibly with an extension or a trailing dot/space
	/// ("con", "NUL.txt", "COM1." ...). Comparison is case-insensitive and works on characters only, no locale involved.
	/// </summary>
	private static bool IsReservedDeviceName(string value) {
		var baseName = value;
		int dotIndex = baseName.IndexOf('.');
		// Only the part before the first dot is compared, so 'nul.txt' and 'con.tar.gz' reduce to
		// 'NUL' and 'CON'.
		if (dotIndex >= 0) baseName = baseName.Substring(0, dotIndex);
		// Trim removes spaces before the dot, so 'con .txt' also reduces to 'CON'.
		baseName = baseName.Trim().ToUpperInvariant();

		switch (baseName) {
			case "CON":
			case "PRN":
			case "AUX":
			case "NUL":
				return true;
		}

		// COM1-COM9 / LPT1-LPT9: exactly four characters, ordinal comparison of a fixed prefix plus one digit.
		if (baseName.Length == 4 && (baseName.StartsWith("COM", StringComparison.Ordinal) || baseName.StartsWith("LPT", StringComparison.Ordinal)) && baseName[3] >= '1' && baseName[3] <= '9') {
			return true;
		}

		// Anything else, such as 'CONSOLE', 'COM0' or 'COM10', is not reserved.
		return false;
	}
}
