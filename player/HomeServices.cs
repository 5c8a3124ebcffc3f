// What the Home scene holds beside HomeController for push notifications and music: the push-notification
// controller, the music download buttons and (under the debug features) the music test panel.
// The home builder calls HomeServices.Build(canvas, debugParent).
using UnityEngine;

public static class HomeServices
{
	public static void Build(Transform canvas, Transform debugParent)
	{
		SceneKit.Add<PushNotifController>(SceneKit.Make("PushNotifController"));

		var music = SceneKit.Make("MusicDownload", canvas);
		var download = music.AddComponent<MusicDownloadController>();
		SceneKit.Button("MusicITunes", music.transform, () => download.downloadITunes());
		SceneKit.Button("MusicSpotify", music.transform, () => download.downloadSpotify());

		var test = SceneKit.Make("MusicTest", debugParent);
		test.AddComponent<AudioSource>();
		MusicTestController player = null;
		var buttons = new System.Action[] { () => player.Play1(), () => player.Play2(), () => player.Play3(), () => player.Play4(), () => player.Play5() };
		var labels = new UnityEngine.UI.Text[5];
		for (int i = 0; i < 5; i++) {
			labels[i] = SceneKit.Label("Label", SceneKit.Button("MusicPlay" + (i + 1), test.transform, buttons[i]).transform);
		}
		SceneKit.Button("MusicShush", test.transform, () => player.Shush());
		player = SceneKit.Add<MusicTestController>(test, c => {
			c.ButtonLabel1 = labels[0]; c.ButtonLabel2 = labels[1]; c.ButtonLabel3 = labels[2]; c.ButtonLabel4 = labels[3]; c.ButtonLabel5 = labels[4];
			c.Clip1 = SceneKit.BlankClip("test-song-1"); c.Clip2 = SceneKit.BlankClip("test-song-2"); c.Clip3 = SceneKit.BlankClip("test-song-3");
			c.Clip4 = SceneKit.BlankClip("test-song-4"); c.Clip5 = SceneKit.BlankClip("test-song-5");
		});
	}
}
