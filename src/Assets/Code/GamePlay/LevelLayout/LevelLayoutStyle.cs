// The level layouts the editor can arrange a level with.
public enum LevelLayoutStyle {
	StackVertical,
	StackVerticalMultipath,
	StackVerticalInverted,
	StackVerticalNoGap,
	StackVerticalConstantMotion,
	StackVerticalMultipathInverted,
	StackHorizontal,
	StackHorizontalMultipath,
	Grid,
	Launch,
	Gravity,
	Ocean,
	OceanInverted,
	Line,
	Escape,
}
