/*
 * Service for device lighting colors through the Colore library. It reports whether the SDK is
 * available, keeps a list of empire colors and a default color with a change event, records a
 * color per input binding, and refreshes the bindings and keyboard keys.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using Corale.Colore.Core;
public interface IChromaService : IService
{
	event EventHandler DefaultChromaColorChanged;

	bool SdkAvailable { get; }

	List<Color> EmpireChromaColors { get; }

	Color DefaultChromaColor { get; }

	void RecordChromaColorForInputBinding(Color color, InputBinding inputBinding);

	/// <summary>
	/// includeKeyboard defaults to false.
	/// </summary>
	void UpdateDefaultChromaColor(Color color, bool includeKeyboard = false);

	void UpdateChromaBindings();

	void UpdateChromaKeyboardKeys();
}
