/*
 * Prepares raw configuration values before use and describes registry tweaks before they are
 * written. TryPrepare sanitizes a value with the pass suited to its field kind and logs any change
 * as a warning. It then validates the result and logs a rejection as an error. RegistryTweak
 * collects RegistryTweakValue entries through chained With calls, and DescribeValues turns them
 * into dialog lines.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

/// <summary>
/// Applies <see cref="ConfigText"/> to configuration text right after it is read and logs what was removed,
/// so an invisible character can never reach the configuration or the registry, and nothing changes silently.
/// </summary>
public static class ConfigTextGuard {
	/// <summary>
	/// Sanitizes the raw configuration value, logs the sanitization report and validates the result against the
	/// expected shape of the field. Returns false when the value is unusable, in which case the caller must
	/// leave its current configuration untouched instead of writing garbage into the registry.
	/// </summary>
	public static bool TryPrepare(LogWriter logWriter, string context, string fieldName, string rawValue, ConfigText.FieldKind kind, out string value) {
		string report;
		// Registry blocks use the multi-line pass so their line breaks survive. A null raw value
		// becomes an empty string, which every kind then accepts.
		value = kind == ConfigText.FieldKind.RegistryValueBlock ? ConfigText.SanitizeMultiline(rawValue, out report) : ConfigText.Sanitize(rawValue, out report);
		if (report != null && logWriter != null) {
			logWriter.LogWrite(LogType.Warning, context + " - " + fieldName + " sanitized: " + report);
		}

		string reason;
		// Validation runs on the sanitized text, and the out value holds that text whether or not
		// validation succeeds.
		if (ConfigText.TryValidate(value, kind, out reason)) {
			return true;
		}

		if (logWriter != null) {
			logWriter.LogWrite(LogType.Error, context + " skipped: invalid " + fieldName + " '" + value + "' because " + reason);
		}
		return false;
	}
}

/// <summary>
/// A single registry value that belongs to a tweak, exactly as it is (or would be) written under HKLM/HKCU.
/// </summary>
public class RegistryTweakValue {
	public string Path;
	public string Name;
	public RegistryValueKind Kind;
	public object Data;

	public RegistryTweakValue(string path, string name, RegistryValueKind kind, object data) {
		Path = path;
		Name = name;
		Kind = kind;
		Data = data;
	}
}

/// <summary>Which hive a tweak writes: the user's (HKCU/HKU) or the machine's (HKLM).</summary>
public enum RegistryTweakScope { User, Machine }

/// <summary>How safe a tweak is to enable.</summary>
public enum RegistryTweakRisk { Safe, Caution }

/// <summary>
/// A single registry tweak: one or more values grouped under one checkbox.
/// </summary>
public class RegistryTweak {
	public string Id;
	public string GroupId;
	public string GroupName;
	public string Name;
	public string Description;
	public string AppliesTo;
	public RegistryTweakScope Scope;
	public RegistryTweakRisk Risk;
	public bool DefaultEnabled;
	public IList<RegistryTweakValue> Values = new List<RegistryTweakValue>();

	public RegistryTweak(string id, string groupId, string groupName, string name, string description, string appliesTo, RegistryTweakScope scope, RegistryTweakRisk risk, bool defaultEnabled) {
		Id = id;
		GroupId = groupId;
		GroupName = groupName;
		Name = name;
		Description = description;
		AppliesTo = appliesTo;
		Scope = scope;
		Risk = risk;
		DefaultEnabled = defaultEnabled;
	}

	/// <summary>
	/// Returns the same tweak so values can be added in a chain.
	/// </summary>
	public RegistryTweak With(string path, string name, RegistryValueKind kind, object data) {
		Values.Add(new RegistryTweakValue(path, name, kind, data));
		return this;
	}

	/// <summary>Human readable, one line per value, used by confirmation dialogs before anything is written.</summary>
	public string DescribeValues() {
		var lines = new List<string>();
		foreach (var value in Values) {
			// The hive comes from the tweak's Scope, so every value of a tweak is shown under the
			// same hive. Example: an empty Name under 'Software\X' with data 1 gives
			// 'HKCU\Software\X\(default) = 1  [DWord]'.
			var hive = Scope == RegistryTweakScope.Machine ? "HKLM\\" : "HKCU\\";
			var valueName = String.IsNullOrEmpty(value.Name) ? "(default)" : value.Name;
			lines.Add(hive + value.Path + "\\" + valueName + " = " + FormatData(value.Data) + "  [" + value.Kind.ToString() + "]");
		}
		return String.Join(Environment.NewLine, lines.ToArray());
	}

	private static string FormatData(object data) {
		if (data == null) return "(null)";
		var stringArray = data as string[];
		// String arrays are joined with ' | ', and every other type is shown through its ToString.
		if (stringArray != null) return String.Join(" | ", stringArray);
		return data.ToString();
	}
}
