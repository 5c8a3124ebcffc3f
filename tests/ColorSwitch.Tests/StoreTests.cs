/*
 * Opens the store scene and clicks through three cases: buying a ball with stars, a ball the
 * balance can't cover, and a purchase that is never paid. Each case checks the star balance,
 * ownership, the active ball, the on-screen labels and the ball_buy_1 achievement.
 */
using System.Linq;
using Tether;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoreTests
{
	static void OpenStore()
	{
		Host.Reset();
		Scenes.RegisterAll();
		Host.LoadNow(AppModel.StoreScene);
		Host.Frame();
	}

	static int Stars => Inventory.Instance.getCurrency(Inventory.Currency.Stars);

	[Fact]
	public void BuyingWithStarsTakesThemOwnsAndSelectsTheBall()
	{
		// 150 stars cover the ball's price, which the asserts put at 100: a balance B becomes B -
		// 100, and stars spent grow by 100.
		Inventory.Instance.earn(Inventory.Currency.Stars, 150);
		int before = Stars;
		int spent = AchieveStats.Instance.getStarsSpent();
		OpenStore();
		Assert.DoesNotContain(AchievementsModel.Instance.evaluate(), d => d.id == "ball_buy_1");

		Program.Click("ball_eye/Buy");
		Program.Click("ConfirmDialog/Yes");

		Assert.Equal(before - 100, Stars);
		Assert.Equal(spent + 100, AchieveStats.Instance.getStarsSpent());
		Assert.True(Inventory.Instance.checkItemOwned("ball_eye"));
		Assert.Equal("ball_eye", CustomBallModel.Instance.getActiveBall().itemID);
		Assert.Equal(Stars.ToString(), GameObject.Find("Stars").GetComponent<Text>().text);
		Assert.Contains(AchievementsModel.Instance.evaluate(), d => d.id == "ball_buy_1");
	}

	[Fact]
	public void TooFewStarsIsRefused()
	{
		Inventory.Instance.buyItem(new Inventory.InventoryItem { itemID = "spent", cost = Stars }, Inventory.Currency.Stars, "test", false); // fewer stars than the ball costs
		OpenStore();
		int before = Stars;

		Program.Click("ball_planet/Buy");

		Assert.Equal("You need more stars\n to purchase this ball.", GameObject.Find("Message").GetComponent<Text>().text);
		// A dialog that isn't found counts as closed: ?. gives null, and ?? turns it into false.
		Assert.False(GameObject.Find("ConfirmDialog")?.activeSelf ?? false);
		Assert.Equal(before, Stars);
		Assert.False(Inventory.Instance.checkItemOwned("ball_planet"));
	}

	[Fact]
	public void TheUnpaidPurchaseGrantsNothing()
	{
		OpenStore();

		// No payment completes, so nothing is granted and the failure panel shows.
		Program.Click("NoAds");

		Assert.False(Inventory.Instance.checkItemOwned(IAPItem.NoAds.ToString()));
		Assert.True(GameObject.Find("PurchaseFailed").activeSelf);
	}
}
