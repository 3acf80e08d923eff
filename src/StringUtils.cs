using System;

public static class StringUtils {
	/// <summary>
	/// Ordinal prefix test; a null string starts with nothing.
	/// </summary>
	public static bool StartsWith(string s, string prefix) {
		if (s == null || prefix == null) {
			return false;
		}
		return s.StartsWith(prefix, StringComparison.Ordinal);
	}
}
