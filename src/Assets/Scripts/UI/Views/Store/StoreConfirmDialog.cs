/*
 * Store alert that fills one label and then shows itself animated. The label holds either the cost
 * of a purchase to confirm, with thousands separators, or a failure message. ProgressFail and
 * StarFail get their own wording, while NoAdReady, like any other reason, gets the generic
 * try-again message.
 */
using Tether;
using Tether.UI;
using UnityEngine;
using UnityEngine.UI;

public class StoreConfirmDialog : AlertDialog {
	public Text label;

	public enum FailReason {
		StarFail,
		ProgressFail,
		NoAdReady
	}

	public void confirmPurchase(int cost) {
		label.text = cost.commaSep();

		show(true);
	}

	public void showFailedItem(FailReason reason, string itemKind) {
		switch(reason) {
			case(FailReason.ProgressFail):
				label.text = "You must complete more\nlevels to unlock this ball.";
				break;
			case(FailReason.StarFail):
				label.text = "You need more stars\n to purchase this " + itemKind + ".";
				break;
			default:
				label.text = "Oops! That didn't work.\nPlease try again later.";
				break;
		}

		show(true);
	}

	public void showFailedPrizeWheel(FailReason reason) {
		switch(reason) {
			case(FailReason.ProgressFail):
				label.text = "You must complete more\nlevels to spin again.";
				break;
			case(FailReason.StarFail):
				label.text = "You need more stars\n to spin again.";
				break;
			default:
				label.text = "Oops! That didn't work.\nPlease try again later.";
				break;
		}

		show(true);
	}
}
