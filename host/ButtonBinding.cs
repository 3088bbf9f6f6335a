// The start: stands in for the Unity player, which loads the game's scene and runs it.
using UnityEngine;

/// <summary>
/// What a tap on a control calls, as the scene stores it (a button's on-click listener, a toggle's
/// or slider's value-changed listener): a public method of a component, with the argument the
/// button passes or the control's new value. It sits on the control's object, so a cloned button
/// calls its clone's component.
/// </summary>
public class ButtonBinding : MonoBehaviour
{
	public Component Target;
	public string Method;
	public string Argument;

	/// <summary>The call a toggle or slider makes with its new value.</summary>
	public void Call(object value)
	{
		Target.GetType().GetMethod(Method, new[] { value.GetType() }).Invoke(Target, new[] { value });
	}
}
