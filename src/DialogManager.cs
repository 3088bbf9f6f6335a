/*
 * Queues character speech, each line drawn through one of a set of template objects, and animates
 * it every frame. BeginSpeech staggers a new instance's start behind fading ones and appends it.
 * LateUpdate weighs every instance's visibility newest-first, shows at most one instance per
 * template, types out text with per-character delays and beeps, moves the most visible template
 * toward the world UI pivot, and removes faded instances while shifting stored indices. Taps first
 * complete the text, then deactivate timed speech once its duration has passed. A Scene.Busy token
 * is held while any instance exists.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DialogManager : MonoBehaviour, IPointerDownHandler
{
	/// <summary>
	/// One line of speech with its own clock. activeTime is the start time while active, and is
	/// rewritten on deactivation so that TimeSinceActive measures fade-out progress.
	/// </summary>
	public class SpeechInstance
	{
		public SpeechInstance(DCharacterVariant character, int templateId, string text, float duration = -1f)
		{
			Character = character;
			TemplateId = templateId;
			Text = text;
			Duration = duration;
		}

		public DCharacterVariant Character;
		public int TemplateId;
		public string Text;
		public float Duration = -1f;
		public bool Sound;

		public Vector3 DialogPosition;
		public bool DialogComplete;

		bool isActive = false;
		float activeTime = 0f;

		public bool IsActive => isActive;
		public float ActiveTime => activeTime;
		public float TimeSinceActive => Time.time - activeTime;

		public void Activate(float startTime = -1f)
		{
			// -1 means start now. BeginSpeech passes a possibly future start, so queued speech
			// stays invisible until its turn.
			if (startTime == -1f)
				startTime = Time.time;

			activeTime = startTime;
			isActive = true;

			Singleton<Scene>.Instance.TimeQuality.Require(0.5f);
		}

		public void Deactivate()
		{
			// Already inactive: returning keeps a repeated cancel from restarting the fade.
			if (!isActive)
				return;

			// This is read while still active (0.2 s fade-in) and the next GetActivationDur while
			// inactive (0.3 s fade-out), so the order matters. For example, cancelling 0.1 s after
			// start gives activation 0.5, activeTime becomes now - 0.15, and the fade-out begins
			// half done.
			float activation = Mathf.Clamp01(TimeSinceActive / GetActivationDur());

			isActive = false;
			activeTime = Time.time - ((1f - activation) * GetActivationDur());

			Singleton<Scene>.Instance.TimeQuality.Require(0.5f);
		}

		public void SetActiveTime(float time)
		{
			activeTime = time;
		}

		float GetActivationDur()
		{
			return (IsActive) ? 0.2f : 0.3f;
		}

		public void SetWorldPosition(Vector3 wpos)
		{
			DialogPosition = wpos;
		}
	}

	Scene.Busy busy;

	/// <summary>
	/// Kept in start order. activeInstance and templateActInst store indices into this list and
	/// must be shifted whenever an element is removed.
	/// </summary>
	List<SpeechInstance> instances = new List<SpeechInstance>();
	[System.NonSerialized]
	int activeInstance = -1;
	[System.NonSerialized]
	float activeInstTime = -1f;

	[System.NonSerialized]
	int[] templateActInst = null;

	public DDialogTemplate[] Templates;
	public DCharacter[] Characters;

	RectTransform pivot;
	float pivotChangeTime;

	/// <summary>
	/// Linear search by Name; returns null without logging, unlike GetCharacter.
	/// </summary>
	public DDialogTemplate GetTemplate(string name)
	{
		for (int i = 0; i < Templates.Length; i++)
			if (Templates[i].Name == name)
				return Templates[i];
		return null;
	}

	public DCharacter GetCharacter(string name)
	{
		for (int i = 0; i < Characters.Length; i++)
			if (Characters[i].IsNamed(name))
				return Characters[i];
		Debug.LogError($"Character {name} not found");
		return null;
	}

	/// <summary>
	/// Variant -1 selects the last avatar sprite. An index past the end logs and falls back to 0,
	/// and a missing character yields the default DCharacterVariant.
	/// </summary>
	public DCharacterVariant GetCharacterVariant(string name, int variant = -1)
	{
		var ch = GetCharacter(name);
		if (ch == null)
			return default;

		if (variant == -1)
			variant = ch.AvatarSprites.Length - 1;

		if (variant >= ch.AvatarSprites.Length)
		{
			Debug.LogError($"Variant id is out of range for {name}, using 0");
			variant = 0;
		}

		return new DCharacterVariant(ch, variant);
	}

	/// <summary>
	/// Visibility from 0 to 1: it rises over 0.2 s after activation and falls over 0.3 s after
	/// deactivation. A future start time gives 0.
	/// </summary>
	private float GetVisActivation(SpeechInstance instance)
	{
		return instance.IsActive ? Mathf.InverseLerp(0f, 0.2f, instance.TimeSinceActive) : Mathf.InverseLerp(0.3f, 0f, instance.TimeSinceActive);
	}

	public SpeechInstance BeginSpeech(DCharacterVariant character, DDialogTemplate template, string text, float duration = -1f, bool sound = true)
	{
		// Speech stores the template's position in Templates, which later indexes the per-template
		// arrays.
		var templateId = System.Array.IndexOf(Templates, template);
		return BeginSpeech(new SpeechInstance(character, templateId, text, duration) { Sound = sound });
	}

	public SpeechInstance BeginSpeech(SpeechInstance speech)
	{
		gameObject.SetActive(true);

		// The first instance takes the Busy token; LateUpdate disposes it when the list empties.
		if (instances.Count == 0)
			busy = new Scene.Busy(10);

		float instTime = Time.time;

		// Any still-active instance pushes the start to 0.05 s from now. A fading one pushes it to
		// 0.05 s after its fade began; for example, fading for 0.02 s gives a start 0.03 s from
		// now.
		foreach (var instance in instances)
			instTime = Mathf.Max(instTime, Time.time + 0.05f - (instance.IsActive ? 0f : instance.TimeSinceActive));

		speech.Activate(instTime);
		instances.Add(speech);

		// Runs an update at once so template setup and selection for the new speech happen without
		// waiting for the frame's LateUpdate.
		LateUpdate();
		return speech;
	}

	public void LateUpdate()
	{
		RectTransform newPivot = null;
		var ui = Game.Instance.GameUI.WorldUI;
		newPivot = ui ? ui.DialogPivot : null;

		// The change time lets the template ease toward a new pivot rather than jump.
		if (pivot != newPivot)
		{
			pivot = newPivot;
			pivotChangeTime = Time.time;
		}

		// Disabling the object stops LateUpdate until BeginSpeech enables it again.
		if (instances.Count == 0)
		{
			gameObject.SetActive(false);
			return;
		}

		// First run: hides and initialises every template and sizes both per-template arrays from
		// Templates.Length.
		if (_tmpTemplateActive == null)
		{
			templateActInst = new int[Templates.Length];

			for (int i = 0; i < Templates.Length; i++)
			{
				templateActInst[i] = 0;
				Templates[i].gameObject.SetActive(false);
				Templates[i].Initialise(this);
			}

			_tmpTemplateActive = new TemplateActivation[templateActInst.Length];
		}

		for (int i = 0; i < _tmpTemplateActive.Length; i++)
		{
			_tmpTemplateActive[i].Id = -1;
			_tmpTemplateActive[i].Amount = 0f;
		}

		float ptotal = 0f;
		// Newest first: an active instance gets only the visibility left over by newer ones, so a
		// newer one at 0.7 leaves an older active one at most 0.3. Fading instances are not scaled
		// down but still add to the total.
		for (int i = instances.Count - 1; i >= 0; i--)
		{
			var instance = instances[i];
			var iActiv = GetVisActivation(instance);

			if (instance.IsActive)
				iActiv *= 1f - ptotal;

			var tmpId = instance.TemplateId;
			// The strictly greater test means a weight of 0 never wins, leaving Id at -1, and ties
			// keep the newer instance.
			if (iActiv > _tmpTemplateActive[tmpId].Amount)
				_tmpTemplateActive[tmpId] = new TemplateActivation { Id = i, Amount = iActiv };

			ptotal += iActiv;
		}

		for (int i = 0; i < templateActInst.Length; i++)
		{
			// Swaps which instance each template shows, then animates the shown one.
			SetTemplateActiveInstance(i, _tmpTemplateActive[i].Id);

			if (templateActInst[i] >= 0)
				UpdateInstanceVisuals(templateActInst[i]);
		}

		// The template with the largest winning weight decides activeInstance; earlier templates
		// win ties.
		int mostVisibleTemplate = -1;
		for (int i = 0; i < _tmpTemplateActive.Length; i++)
			if (mostVisibleTemplate == -1 || _tmpTemplateActive[i].Amount > _tmpTemplateActive[mostVisibleTemplate].Amount)
				mostVisibleTemplate = i;

		int nextActive = _tmpTemplateActive[mostVisibleTemplate].Id;
		bool switched = activeInstance != nextActive;

		if (activeInstance != nextActive)
			SetActiveInstance(nextActive);

		if (activeInstance >= 0 && pivot)
		{
			var instance = instances[activeInstance];
			if (instance.IsActive)
			{
				// On the frame the active instance changes, the template snaps to the pivot;
				// otherwise it moves by an eased fraction measured from the last pivot change.
				var apThresh = switched ? 1f : Easing.StatefulPowerInOut(Time.time - pivotChangeTime, Time.deltaTime, 0.2f, 2f);
				var templateTransform = Templates[instance.TemplateId].transform;
				templateTransform.position = Vector3.Lerp(templateTransform.position, pivot.position, apThresh);
			}
		}

		// Removes instances that have fully faded, decrementing every stored index above the
		// removed one and clearing any index that pointed at it.
		for (int i = 0; i < instances.Count; i++)
		{
			var instance = instances[i];
			if (!instance.IsActive && GetVisActivation(instance) <= 0f)
			{
				if (activeInstance > i)
					activeInstance--;
				else if (activeInstance == i)
					SetActiveInstance(-1);

				for (int j = 0; j < Templates.Length; j++)
				{
					if (templateActInst[j] > i)
						templateActInst[j]--;
					else if (templateActInst[j] == i)
						SetTemplateActiveInstance(j, -1);
				}

				instances.RemoveAt(i);

				if (instances.Count == 0)
					busy.Dispose();
			}
		}
	}

	/// <summary>
	/// Only acts on a change. Both instances share this template object, so it is switched off for
	/// the old one and then on again, which reloads the new speaker's sprite and name.
	/// </summary>
	void SetTemplateActiveInstance(int templateId, int instanceId)
	{
		if (templateActInst[templateId] != instanceId)
		{
			if (templateActInst[templateId] >= 0)
				SetInstanceActive(templateActInst[templateId], false);

			templateActInst[templateId] = instanceId;

			if (templateActInst[templateId] >= 0)
				SetInstanceActive(templateActInst[templateId], true);
		}
	}

	/// <summary>
	/// Animates a template from its shown instance. When a newer instance exists, timing comes from
	/// that newer one instead: the shown instance plays as leaving while the newer one is active,
	/// and as entering again while it fades out.
	/// </summary>
	void UpdateInstanceVisuals(int instanceId)
	{
		var instance = instances[instanceId];
		var character = instance.Character;
		var template = Templates[instance.TemplateId];

		float instTimeA = instance.TimeSinceActive;
		bool isActiveTemp = instance.IsActive;

		if (instanceId != instances.Count - 1)
		{
			var next = instances[instanceId + 1];
			instTimeA = next.TimeSinceActive;
			isActiveTemp = !next.IsActive;
		}

		var cg = template.Group;
		var bubble = template.SpeechBubble;
		var avatar = template.Avatar;

		var scale = Vector3.one;
		float textAnimTime = instTimeA;
		int lastPrinted = 0;

		// Text is typed only for the active instance while it is entering.
		if (activeInstance == instanceId && isActiveTemp)
		{
			var text = instance.Text;

			if (!instance.DialogComplete)
			{
				// Rebuilds the visible prefix every frame by summing per-character delays until
				// one falls after the previous frame's elapsed time.
				builder.Length = 0;

				float nTime = 0f;
				bool hasBeep = false;
				for (int i = 0; i < text.Length; i++)
				{
					builder.Append(text[i]);

					// That character is included before stopping, and it beeps if it became due
					// this frame and starts a word. For example, "Hi" at 0.005 s elapsed with a
					// 0.016 s frame shows "H", due at 0, with a beep.
					if (instTimeA - Time.deltaTime < nTime)
					{
						if (instTimeA >= nTime)
						{
							bool cueSpeech = !char.IsWhiteSpace(text[i]) && (i == 0 || char.IsWhiteSpace(text[i - 1]));
							if (cueSpeech)
								hasBeep = true;
						}

						textAnimTime = 0f;
						break;
					}

					// Delays after each character: space 0.02 s, comma 0.03 s, '.' or '!' 0.1 s
					// only if more than three characters followed the last sentence end, otherwise
					// 0.01 s. So in "Hi." the dot waits only 0.01 s.
					bool sentence = text[i] == '.' || text[i] == '!';

					if (text[i] == ' ')
						nTime += 0.02f;
					else if (text[i] == ',')
						nTime += 0.03f;
					else if (sentence && lastPrinted > 3)
						nTime += 0.1f;
					else
						nTime += 0.01f;

					lastPrinted = sentence ? 0 : lastPrinted + 1;
				}

				// Once the whole text fits, later frames skip the loop; CancelSpeech sets the same
				// flag to reveal everything at once.
				if (text.Length == builder.Length)
					instance.DialogComplete = true;

				if (hasBeep)
					PlayAudioBeep(instanceId);

				// While typing, this leaves textAnimTime at zero or below; after the final pass it
				// is the time since the last delay ran out, which drives AnimateAfterText.
				textAnimTime -= nTime;
				text = builder.ToString();
			}

			template.SpeechText.text = text;
		}

		if (template.TapCue != null)
		{
			// The tap cue shows only for timed speech once Duration has passed, fading in over 0.5
			// s.
			template.TapCue.gameObject.SetActive(instance.Duration >= 0f && instTimeA > instance.Duration);
			template.TapCue.alpha = Mathf2.Unlerp(0f, 0.5f, instTimeA - instance.Duration);
		}

		if (avatar != null)
		{
			var at = avatar.rectTransform;

			if (character.Character != null)
			{
				at.localRotation = character.Character.transform.localRotation;

				var anchor = at.anchorMin;
				at.anchorMax = at.anchorMin = anchor.OX(character.Character.Position == DCharacter.Positions.Left ? 0 : 1);
			}

			// A non-zero DialogPosition makes the avatar grow out of that world point, found on
			// screen through the main camera and then through a UI camera ray. Over 0 to 0.8 s it
			// stretches up from 0.3 scale; over 0.8 to 1.3 s it moves, rescales and re-pivots to
			// its usual side.
			bool customPos = instance.DialogPosition != Vector3.zero;
			if (customPos)
			{
				if (template.AvatarInfo != null)
					template.AvatarInfo.Apply(at, 1f);

				if (isActiveTemp)
				{
					Vector3 target = instance.DialogPosition;

					var m = Singleton<Scene>.Instance.CameraManager;

					var sct = m.MainCamera.WorldToScreenPoint(target);
					var rayUI = m.UICamera.ScreenPointToRay(sct);
					target = rayUI.ProjectTo(Vector3.forward);

					var o = at.position;

					float appear = Mathf.InverseLerp(0f, 0.8f, instTimeA);
					float bubbleThresh = Mathf.InverseLerp(0.8f, 1.3f, instTimeA);

					Vector3 s = new Vector3(0.3f, 0.3f, 1f);

					var p = GetDesiredPivot(template.Avatar, character);
					p = Vector2.Lerp(new Vector2(0.5f, 0.5f), p, bubbleThresh);
					at.pivot = p;

					s.y = Easing.BubbleEase(0f, s.y, 1f, 3, appear);
					s = Vector3.Lerp(s, scale, Easing.PowerInOut(0f, 1f, 3, bubbleThresh));

					var sm = Vector3.Lerp(target, o + (Vector3.right * Easing.PowerOut(10f, 0f, 3, bubbleThresh)), Easing.PowerInOut(0f, 1f, 3, bubbleThresh));

					at.localScale = s;
					at.position = sm;
				}
			}
			else
			{
				// AllowParentChange templates only scale the avatar. The others also offset it
				// toward its side of the screen, by up to 100 units while entering and 200 while
				// leaving.
				if (template.AllowParentChange)
				{
					at.localScale = scale * ((isActiveTemp) ? Easing.BackOut(0f, 1f, 0.2f, Mathf2.Unlerp(0f, 0.25f, instTimeA)) : Easing.PowerIn(1f, 0f, 3f, Mathf2.Unlerp(0.05f, 0.3f, instTimeA)));
				}
				else
				{
					if (template.AvatarInfo != null)
						template.AvatarInfo.Apply(at, 1f);

					at.localScale = scale * ((isActiveTemp) ? Easing.BackOut(0.5f, 1f, 0.2f, Mathf2.Unlerp(0f, 0.35f, instTimeA)) : Easing.PowerIn(1f, 0f, 3f, Mathf2.Unlerp(0.05f, 0.3f, instTimeA)));
					at.localPosition += (character.Character.Position == DCharacter.Positions.Left ? Vector3.left : Vector3.right) * ((isActiveTemp) ? Easing.PowerOut(100f, 0f, 3f, Mathf2.Unlerp(0f, 0.35f, instTimeA)) : Easing.PowerIn(0f, 200f, 3f, Mathf2.Unlerp(0.05f, 0.2f, instTimeA)));
				}
			}
		}

		if (bubble != null)
		{
			if (isActiveTemp)
			{
				// Entering: the bubble rises from 200 units below. Any positive ease value
				// stretches it vertically instead, e.g. 30 gives a height scale of 1.1.
				float disOut = Easing.BubbleEase(-200f, 0f, 0.5f, 2f, Mathf2.Unlerp(0f, 0.8f, instTimeA));
				SetOffsetMin(bubble, new Vector2(0f, Mathf.Min(0f, disOut)));
				bubble.localScale = new Vector3(1f, 1f + Mathf.Max(0f, disOut) / 300f, 1f);

				if (cg != null)
					cg.alpha = Mathf2.Unlerp(0f, 0.2f, instTimeA);
			}
			else
			{
				// Leaving: the bubble drops 200 units and squashes to 0.9 height over 0.15 s while
				// the group fades.
				SetOffsetMin(bubble, new Vector2(0f, Easing.PowerIn(0f, -200f, 3f, Mathf2.Unlerp(0f, 0.15f, instTimeA))));
				bubble.localScale = new Vector3(1f, Easing.PowerIn(1f, 0.9f, 2f, Mathf2.Unlerp(0f, 0.15f, instTimeA)), 1f);

				if (cg != null)
					cg.alpha = Mathf2.Unlerp(0.15f, 0f, instTimeA);
			}
		}

		if (isActiveTemp)
		{
			// Extra widgets pop in during the second after typing ends, since textAnimTime stays
			// non-positive until then.
			for (int j = 0; j < template.AnimateAfterText.Length; j++)
			{
				var w = template.AnimateAfterText[j];
				w.localScale = Vector3.one * Easing.BubbleEase(0f, 1f, 1f, 3f, Mathf.InverseLerp(0f, 1f, textAnimTime));
			}
		}
	}

	void PlayAudioBeep(int instanceId)
	{
		var instance = instances[instanceId];
		var character = instance.Character;

		character.Character.SpeechAudio.PlayOrNull(Vector3.zero, character.Character.Pitch, 1f);
	}

	/// <summary>
	/// A tap on this object advances speech without forcing it.
	/// </summary>
	public void OnPointerDown(PointerEventData eventData)
	{
		CancelSpeech(false);
	}

	public void CancelSpeech(SpeechInstance instance)
	{
		instance.Deactivate();
	}

	/// <summary>
	/// Acts only on the active instance, or on every active instance when none is selected.
	/// Unforced, the first call finishes the typing, and a later one deactivates timed speech only
	/// after its Duration; untimed speech (Duration below 0) needs force.
	/// </summary>
	public void CancelSpeech(bool force = true)
	{
		for (int i = 0; i < instances.Count; i++)
		{
			if ((activeInstance >= 0 && i != activeInstance) || !instances[i].IsActive)
				continue;

			var instance = instances[i];

			if (!force)
			{
				if (!instance.DialogComplete)
				{
					instance.DialogComplete = true;
					continue;
				}

				if (instance.Duration < 0f || instance.TimeSinceActive < instance.Duration)
					continue;
			}

			instance.Deactivate();
		}
	}

	void SetInstanceActive(int instanceId, bool active)
	{
		var instance = instances[instanceId];
		var template = Templates[instance.TemplateId];
		var characterVariant = instance.Character;

		// Showing a template resets the avatar pivot, sprite, name and text so it carries nothing
		// from the previous speaker.
		template.gameObject.SetActive(active);
		if (active)
		{
			if (template.Avatar != null)
				template.Avatar.rectTransform.pivot = GetDesiredPivot(template.Avatar, characterVariant);

			if (template.Avatar != null)
				template.Avatar.sprite = characterVariant.Sprite;
			if (template.NameText != null)
				template.NameText.text = characterVariant.Name;
			if (template.SpeechText != null)
				template.SpeechText.text = string.Empty;
		}
	}

	void SetActiveInstance(int instanceId)
	{
		activeInstance = instanceId;
		activeInstTime = Time.time;

		// Switching the active instance beeps once for the new speaker.
		if (activeInstance >= 0)
			PlayAudioBeep(activeInstance);
	}
	/// <summary>
	/// Pivot x is 0 for left-positioned characters, 1 for right and 0.5 otherwise; y is kept.
	/// </summary>
	Vector2 GetDesiredPivot(Image avatar, DCharacterVariant character)
	{
		var p = avatar.rectTransform.pivot;
		p.x = character.Character.Position == DCharacter.Positions.Left ? 0f : (character.Character.Position == DCharacter.Positions.Right ? 1f : 0.5f);
		return p;
	}

	/// <summary>
	/// Moves the rect while keeping its size. For example, offsets (0,0)-(300,100) moved to (0,-50)
	/// become (0,-50)-(300,50).
	/// </summary>
	void SetOffsetMin(RectTransform bubble, Vector2 offMin)
	{
		Vector2 diff = bubble.offsetMax - bubble.offsetMin;

		bubble.offsetMin = offMin;
		bubble.offsetMax = offMin + diff;
	}

	/// <summary>
	/// Per-template winner during weighing: the instance index and its visibility weight.
	/// </summary>
	struct TemplateActivation
	{
		public int Id;
		public float Amount;
	}
	TemplateActivation[] _tmpTemplateActive = null;

	/// <summary>
	/// Reused every frame to build the typed prefix.
	/// </summary>
	StringBuilder builder = new StringBuilder();
}
