/*
 * Extension method turning a byte array into a Base64 string.
 */
using System;

public static class Base64Helpers {
	public static string toBase64(this byte[] bytes) {
		return Convert.ToBase64String(bytes);
	}
}
