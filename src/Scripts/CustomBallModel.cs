using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Tether;

// The balls the player can own: the catalog (price in stars, where each is had) and what is owned.
public class CustomBallModel {
	public class BallItem : Inventory.InventoryItem {
		public bool isSpecial;
		public bool tintTrail = true;
		public Sprite sprite;
		public GameObject trailPrefab;
		public GameObject tapFxPrefab;
		public GameObject storeTrailPrefab;
	}

	public static CustomBallModel Instance = new CustomBallModel();

	// the catalog: id, price in stars, where it is had (the first ball is everyone's from the start)
	readonly List<BallItem> balls = new List<BallItem> {
		ball("ball_default", 0, Availability.Store),
		ball("ball_eye", 100, Availability.Store),
		ball("ball_soccer", 200, Availability.Store),
		ball("ball_planet", 500, Availability.Store, true),
		ball("ball_clover", 0, Availability.Prize),
		ball("ball_heart", 0, Availability.Prize),
		ball("ball_snowflake", 0, Availability.Advent),
		ball("ball174", 0, Availability.Advent),
		ball("ball175", 0, Availability.Advent),
		ball("ball176", 0, Availability.Advent),
		ball("ball177", 0, Availability.Advent),
		ball("ball178", 0, Availability.Advent),
		ball("ball_trophy", 0, Availability.Achievement),
		ball("ball_mode_star", 0, Availability.Achievement),
	};

	static BallItem ball(string id, int cost, Availability availability, bool special = false) {
		return new BallItem { itemID = id, cost = cost, avail = availability, isSpecial = special, sprite = new Sprite { name = id } };
	}

	const string activeKey = "active-ball";

	// the ball the player plays with, chosen in the store (the first ball until one is chosen)
	public BallItem getActiveBall() {
		return getItem(PlayerPrefs.GetString(activeKey)) ?? balls[0];
	}

	public void setActiveBall(BallItem ball) {
		PlayerPrefs.SetString(activeKey, ball.itemID);
	}

	public List<BallItem> getBalls(Availability availability, bool useShuffles = false) {
		return balls.Where(b => b.avail == availability).ToList();
	}

	public BallItem getItem(string itemID) {
		return balls.FirstOrDefault(b => b.itemID == itemID);
	}

	// how many balls are owned (the default ball always is), or how many there are
	public int getNumBalls(bool ownedOnly = true) {
		return ownedOnly ? balls.Count(isOwned) : balls.Count;
	}

	public bool isOwned(BallItem ball) {
		return ball.cost == 0 && ball.avail == Availability.Store || Inventory.Instance.checkItemOwned(ball.itemID);
	}

	public int spentOnBalls() {
		return balls.Where(b => b.cost > 0 && Inventory.Instance.checkItemOwned(b.itemID)).Sum(b => b.cost);
	}
}
