using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class DCharacter : MonoBehaviour
{
	//--Properties (Set In Inspector)
	/// <summary>The name of the character</summary>
	public string Name;
	/// <summary>The speech pitch mult</summary>
	public float Pitch;
	/// <summary>The available avatars for this character</summary>
	public Sprite[] AvatarSprites;
	public Positions Position;
	public AudioSourceRandomizer SpeechAudio;

	public enum Positions { Left, Right, Centre }

	//--Methods (Private)
	private string CleanupString(string name)
	{
		if (name.StartsWith("CHR_"))
			name = name.Substring(4);
		return name;
	}

	public bool IsNamed(string name)
	{
		name = CleanupString(name);
		// Matches either the display name or the object name.
		return name == CleanupString(Name) || name == CleanupString(this.name);
	}
}

[System.Serializable]
public struct DCharacterVariant
{
	public DCharacter Character;
	public int VariantId;

	public DCharacterVariant(DCharacter character, int variant = -1)
	{
		Character = character;
		// A variant of -1 means no avatar sprite.
		VariantId = variant;
	}

	/// <summary>
	/// Non-negative variants index AvatarSprites directly, with no range check.
	/// </summary>
	public Sprite Sprite { get { return (VariantId >= 0) ? Character.AvatarSprites[VariantId] : null; } }
	public string Name { get { return Character.Name; } }
}

public class DDialogTemplate : MonoBehaviour, IPointerDownHandler
{
	[HideInInspector]
	public DialogManager Manager;

	//--Properties (Set in Inspector)
	/// <summary>The UI canvas group</summary>
	public CanvasGroup Group;
	/// <summary>The icon image</summary>
	public Image Avatar;
	/// <summary>The speech bubble</summary>
	public RectTransform SpeechBubble;
	
	/// <summary>The display name text</summary>
	public Text NameText;
	/// <summary>The display speech text</summary>
	public Text SpeechText;

	/// <summary>The three legged cat tap cue</summary>
	public CanvasGroup TapCue;

	/// <summary>Objects to present after the dialog is visible</summary>
	public Transform[] AnimateAfterText;

	//--Fields (Set Internally)
	/// <summary>Remember the prefab's avatar</summary>
	public RectTransformInfo AvatarInfo;
	public bool AllowParentChange;

	public string Name { get { return name; } }

	//--Methods
	public void Initialise(DialogManager manager)
	{
		// Captures the avatar's layout as set in the prefab before anything alters it.
		AvatarInfo = new RectTransformInfo(Avatar.rectTransform);
		Manager = manager;
	}

	//--Events
	public void OnPointerDown(PointerEventData eventData) { Manager.OnPointerDown(eventData); }
}
