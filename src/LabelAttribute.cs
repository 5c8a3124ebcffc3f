using UnityEngine;

// The name the inspector shows for a field instead of the field's own.
public class LabelAttribute : PropertyAttribute {
	public string label;

	public LabelAttribute(string label) {
		this.label = label;
	}
}
