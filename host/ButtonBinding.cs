// The start: stands in for the Unity player, which loads the game's scene and runs it.
using UnityEngine;

/// <summary>
/// What a tap on a button calls, as the scene stores it (the button's on-click listener): a public
/// method of a component, with the argument the button passes. It sits on the button's object, so
/// a cloned button calls its clone's component.
/// </summary>
public class ButtonBinding : MonoBehaviour
{
	public Component Target;
	public string Method;
	public string Argument;
}
