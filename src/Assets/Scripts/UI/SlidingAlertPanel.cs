/*
 * AlertDialog subclass in the Tether namespace that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

using Tether;
using TetherExtensions = Tether.Extensions;

namespace Tether {
	public class SlidingAlertPanel : AlertDialog {

	}
}
