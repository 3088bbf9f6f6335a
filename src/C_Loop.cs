/*
 * Holds the conversation references and talk conditions for one dialogue loop.
 */
using UnityEngine;

public class C_Loop : MonoBehaviour
{
	public Conversation BeginLoop;

	public Conversation[] Stars;
	public Conversation[] FrogLevels;
	public Conversation PrestigeDone;

	public Conversation InterceptDrill;

	public C_LCondition[] Conditions;
}
