// Install attribution: each app start and each return to the app is reported as an analytics event.
public class Attribution {
	public static void init(bool resumed) {
		Analytics.track(resumed ? "AttributionResume" : "AttributionStart");
	}
}
