/*
 * Bit flags that Game tests, clears and resets; Triggers starts on.
 */
using System;

[Flags]
public enum FeatureControls {
	Triggers = 1 << 0,
}
