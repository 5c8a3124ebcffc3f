/*
 * Opens the level editor scene and drives it through its buttons. A level saved and loaded again
 * must list the same items at the same places. A test run of the Easy level must play to its end.
 * Validation must fail a level that names an unknown prefab or has an item of size 0, and pass the
 * shipped levels. The physics test scene must show a jump's distance and time.
 */
using System.IO;
using System.Linq;
using Tether;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EditorTests
{
	static LevelEditorController OpenEditor()
	{
		Host.Reset();
		Scenes.RegisterAll();
		Host.LoadNow(Scenes.LevelEditorScene);
		Host.Frame();
		return Object.FindObjectOfType<LevelEditorController>();
	}

	/// <summary>
	/// Lists only the editor's direct children, as spawn name and position, so two layouts are
	/// compared item by item, in order.
	/// </summary>
	static string[] Items(LevelEditorController editor) =>
		editor.GetComponentsInChildren<LevelItem>().Where(i => i.transform.parent == editor.transform)
			.Select(i => i.spawnName + " " + i.transform.position).ToArray();

	[Fact]
	public void ASavedLevelLoadsAgainTheSame()
	{
		var editor = OpenEditor();
		Program.Run("click Easy");
		var loaded = Items(editor);
		Program.Run("click SaveNew");
		string saved = editor.currentLevelFile;
		try
		{
			Program.Run("click Clear");
			Program.Run("click Load");

			// Easy loads 8 items. After Clear and Load, the same 8 come back in the same places,
			// and the editor still points at the saved file.
			Assert.Equal(8, loaded.Length);
			Assert.Equal(loaded, Items(editor));
			Assert.Equal(saved, editor.currentLevelFile);
		}
		finally
		{
			// The saved file is deleted even when an assertion fails, so no level file is left
			// behind.
			File.Delete(saved);
		}
	}

	[Fact]
	public void TheTestRunPlaysTheEditedLevelToItsEnd()
	{
		OpenEditor();
		Program.Run("click Easy");
		Program.Run("click Test");
		Host.Frame();
		var test = TestControllerColorSwitch.instance;
		// Up to 30 tap-and-wait rounds, stopping as soon as the game is done.
		for (int i = 0; i < 30 && !test.gameMode.gameDone; i++)
		{
			Program.Run("tap");
			Program.Run("wait 0.3");
		}

		Assert.True(test.gameMode.gameDone);
		Assert.Equal(2, test.game.score);
		Assert.True(test.gameMode.activeBall.transform.position.y > 9f);
	}

	[Fact]
	public void ValidationFlagsAMissingPrefabAndAnItemWithNoRoomAndPassesGoodLevels()
	{
		OpenEditor();
		var levels = Object.FindObjectOfType<ModeLevelCatalog>();
		Assert.True(LevelValidationModel.Instance.ValidateAll(ValidationMode.Report));

		// Each bad case replaces the hard list with one inline level. The first names an unknown
		// item; the second gives an item size 0.
		levels.hardLevels = new[] { new TextAsset("[{\"name\":\"start\"},{\"name\":\"bar-nope\"},{\"name\":\"end\"}]") { name = "hard-01" } };
		Assert.False(LevelValidationModel.Instance.ValidateAll(ValidationMode.Report));

		levels.hardLevels = new[] { new TextAsset("[{\"name\":\"start\"},{\"name\":\"bar-blue\",\"size\":0},{\"name\":\"end\"}]") { name = "hard-01" } };
		Assert.False(LevelValidationModel.Instance.ValidateAll(ValidationMode.Report));
	}

	[Fact]
	public void ThePhysicsTestShowsTheBallsJump()
	{
		Host.Reset();
		Scenes.RegisterAll();
		Host.LoadNow(AppModel.PhysicsTestScene);
		Program.Run("wait 0.5");
		// Before any tap, the distance reads zero to three decimals.
		Assert.Equal("0.000", GameObject.Find("JumpDist").GetComponent<Text>().text);

		Program.Run("tap");
		Program.Run("wait 0.2");

		Assert.True(float.Parse(GameObject.Find("JumpDist").GetComponent<Text>().text) > 1f);
		// After a tap and 0.2 of waiting, the jump covers more than a unit and the time shown
		// begins with 0.2.
		Assert.StartsWith("0.2", GameObject.Find("JumpTime").GetComponent<Text>().text);
	}
}
