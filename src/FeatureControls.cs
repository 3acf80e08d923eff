using System;

[Flags]
public enum FeatureControls {
	None = 0,
	Triggers = 1 << 0,
}
