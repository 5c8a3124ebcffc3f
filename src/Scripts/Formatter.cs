using System.Globalization;

// Numbers and times as the game shows them.
public class Formatter {
	// 12345 -> "12,345"
	public static string commaSep(int value) {
		return value.ToString("N0", CultureInfo.InvariantCulture);
	}

	// 1234.5 -> "1,234.5" with one decimal
	public static string commaSep(float value, int decimals) {
		return value.ToString("N" + decimals, CultureInfo.InvariantCulture);
	}

	// 7 -> "007" for width 3
	public static string padLeft(int value, int width) {
		return value.ToString(CultureInfo.InvariantCulture).PadLeft(width, '0');
	}

	// seconds as m:ss, or h:mm:ss with hours; fraction adds tenths
	public static string asTime(float seconds, bool hours, bool fraction) {
		int whole = (int)seconds;
		string s = hours
			? string.Format("{0}:{1:00}:{2:00}", whole / 3600, whole / 60 % 60, whole % 60)
			: string.Format("{0}:{1:00}", whole / 60, whole % 60);
		if (fraction) {
			s += "." + (int)((seconds - whole) * 10);
		}
		return s;
	}
}
