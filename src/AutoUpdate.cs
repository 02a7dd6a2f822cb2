/*
 * Checks for a newer build by comparing the local version.txt with one downloaded from the URL
 * held in the executable's LegalTrademarks version field, then starts AutoUpdate.exe or shows a
 * message box. Versions are ordered by the timestamp parsed from them, and any failure counts as
 * no update.
 */
using System;
using System.Net;

public static class AutoUpdate {
	private static string _newv = "";
	public static string new_version() {
		try {
			// Only a newer version found by a check is cached, so an empty result repeats the
			// download on the next call.
			if (_newv != "") return _newv;
			var fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
			string version = FileHelpers.readFile("version.txt").Trim();
			string updateUrl = fvi.LegalTrademarks;
			string newVersion = "";
			using (WebClient wc = new WebClient()) {
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				newVersion = wc.DownloadString(updateUrl + "/raw/main/version.txt").Trim();
			}
			var currentVersionTime = versionToTime(version);
			var newVersionTime = versionToTime(newVersion);
			// An unparseable local version gives 0, so any remote string is reported, even an
			// unparseable one.
			if (currentVersionTime == 0 || newVersionTime > currentVersionTime) {
				_newv = newVersion.Trim();
				return newVersion.Trim();
			}
			return "";
		} catch {
			return "";
		}
	}
	private static double versionToTime(string version) {
		try {
			// Expects day-month-year, then hour:minute:second; with no match, int.Parse throws and
			// the method returns 0.
			var match = System.Text.RegularExpressions.Regex.Match(version, @"(\d+)-(\d+)-(\d+).*?(\d+):(\d+):(\d+)");
			var day = int.Parse(match.Groups[1].Value);
			var month = int.Parse(match.Groups[2].Value);
			var year = int.Parse(match.Groups[3].Value);
			var hour = int.Parse(match.Groups[4].Value);
			var minute = int.Parse(match.Groups[5].Value);
			var second = int.Parse(match.Groups[6].Value);
			var version_time = new DateTime(year, month, day, hour, minute, second);
			return version_time.ToUniversalTime().Subtract(new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		} catch {
			return 0;
		}
	}
	public static void Update() {
		string ver = new_version();
		if (ver != "") {
			System.Diagnostics.Process.Start("AutoUpdate.exe");
		} else {
			System.Windows.Forms.MessageBox.Show("Không cần cập nhật, đây là phiên bản mới nhất. " + ver);
		}
	}
}
