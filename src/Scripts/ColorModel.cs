using UnityEngine;
using Tether;

// The four game colours and the other colour kinds of obstacles, switchers and balls.
// A level may scramble which colour a kind shows (randomize); UI that must keep the true colour asks getUnscrambledColor.
public class ColorModel {
	public enum Preset {
		None = 0,
		Blue = 1,
		Pink = 2,
		Purple = 3,
		Gold = 4,
		Grey = 5,
		Off = 6,
		Kill = 7,
		Random = 8,
		Random3,
		RandomBlueGold,
		RandomBluePink,
		RandomBluePurple,
		RandomGoldPurple,
		RandomPinkGold,
		RandomPinkPurple,
	}

	public class Colors : Tether.Colors { }

	static readonly Preset[] gameColors = { Preset.Blue, Preset.Pink, Preset.Purple, Preset.Gold };
	// the four game colours are the active scheme's
	static Color[] palette(SchemeModel.SchemeItem s) => new[] {
		Colors.white(),
		s.blueColor,
		s.pinkColor,
		s.purpleColor,
		s.goldColor,
		Colors.gray(),
		Colors.black(),
		Colors.red(),
		Colors.white(),
	};

	// after the tables above, which it copies from
	public static ColorModel instance = new ColorModel();

	Preset[] scrambled = (Preset[])gameColors.Clone();
	int randomColorCount = 4;

	// shuffles which colour each of the four kinds shows
	public void randomize() {
		for (int i = scrambled.Length - 1; i > 0; i--) {
			int j = RandomModel.Range(0, i + 1);
			Preset t = scrambled[i];
			scrambled[i] = scrambled[j];
			scrambled[j] = t;
		}
	}

	// limits random() to the first count colours
	public void enableRandomColors(int count) {
		randomColorCount = Mathf.Clamp(count, 1, gameColors.Length);
	}

	public static Color getColor(Preset type, bool invert = false) {
		Color c = getUnscrambledColor(instance.scramble(type));
		return invert ? Colors.invert(c) : c;
	}

	public static Color getUnscrambledColor(Preset type) {
		int i = (int)type;
		Color[] p = palette(SchemeModel.Instance.getActiveScheme());
		return i >= 0 && i < p.Length ? p[i] : Color.white;
	}

	Preset scramble(Preset type) {
		int i = (int)type - (int)Preset.Blue;
		return i >= 0 && i < scrambled.Length ? scrambled[i] : type;
	}

	public static Preset random() {
		return gameColors[RandomModel.Range(0, instance.randomColorCount)];
	}

	public static Preset random3() {
		return new[] { Preset.Blue, Preset.Pink, Preset.Purple }[RandomModel.Range(0, 3)];
	}

	public static Preset randomBlueGold() { return pick(Preset.Blue, Preset.Gold); }
	public static Preset randomBluePink() { return pick(Preset.Blue, Preset.Pink); }
	public static Preset randomBluePurple() { return pick(Preset.Blue, Preset.Purple); }
	public static Preset randomGoldPurple() { return pick(Preset.Gold, Preset.Purple); }
	public static Preset randomPinkGold() { return pick(Preset.Pink, Preset.Gold); }
	public static Preset randomPinkPurple() { return pick(Preset.Pink, Preset.Purple); }

	static Preset pick(Preset a, Preset b) {
		return RandomModel.Bool() ? a : b;
	}

	// one colour from a list of kinds (a Random kind stands for its colours)
	public Preset getRandomType(Preset[] types) {
		if (types == null || types.Length == 0) {
			return random();
		}
		return getRandomType(types[RandomModel.Range(0, types.Length)], null, Preset.None);
	}

	// a concrete colour for a kind: a Random kind picks among its colours, other than the one to avoid where it can
	public Preset getRandomType(Preset type, Preset[] types, Preset avoid) {
		Preset[] choices;
		switch (type) {
			case Preset.Random: choices = gameColors; break;
			case Preset.Random3: choices = new[] { Preset.Blue, Preset.Pink, Preset.Purple }; break;
			case Preset.RandomBlueGold: choices = new[] { Preset.Blue, Preset.Gold }; break;
			case Preset.RandomBluePink: choices = new[] { Preset.Blue, Preset.Pink }; break;
			case Preset.RandomBluePurple: choices = new[] { Preset.Blue, Preset.Purple }; break;
			case Preset.RandomGoldPurple: choices = new[] { Preset.Gold, Preset.Purple }; break;
			case Preset.RandomPinkGold: choices = new[] { Preset.Pink, Preset.Gold }; break;
			case Preset.RandomPinkPurple: choices = new[] { Preset.Pink, Preset.Purple }; break;
			default: return type;
		}
		if (types != null && types.Length > 0) {
			choices = types;
		}
		Preset[] others = System.Array.FindAll(choices, c => c != avoid);
		if (others.Length > 0) {
			choices = others;
		}
		return choices[RandomModel.Range(0, choices.Length)];
	}
}
