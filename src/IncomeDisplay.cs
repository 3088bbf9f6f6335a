/*
 * Floating income popup. Create clones a template at a position and adds the first amount; later
 * AddAmount calls accumulate the total and bump the text. LateUpdate rises, scales and fades the
 * popup in, then fades it out OutDelay after the latest action and destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;


public class IncomeSource {
	public IncomeDisplay DisplayInstance;
	}

public class IncomeDisplay : MonoBehaviour {
	public Transform TextPivot;
	public Text TextMesh;
	public CanvasGroup Group;
	public float OutDelay;
	public bool AnimateAlphaIn;

	private float createTime = -1;
	private float augmentTime = -1;

	public string Prefix = "+", PostfixSingular = string.Empty, PostfixMultiple = string.Empty;

	public bool AnimateY = true, AnimateScale = true, AnimateAlphaOut = true;

	public float TimeSinceCreated { get { return Time.time - createTime; } }
	public float TimeSinceAugment { get { return Time.time - augmentTime; } }
	public float TimeSinceAction { get {
			float r = TimeSinceCreated;
			// augmentTime stays -1 until a later AddAmount, so until then only the creation time
			// counts.
			if(augmentTime >= 0) r = Mathf.Min(r, TimeSinceAugment);
			return r;
			}}

	public string Text {
		get { return TextMesh.text; }
		set { TextMesh.text = value; }
		}
	public Number Amount { get; private set; }

	public void Awake() {
		createTime = Time.time;
		}

	public void AddAmount(Number amount) {
		Amount += amount;
		// Skips the frame of creation so the first amount does not trigger the bump.
		if (createTime != Time.time) {
			augmentTime = Time.time;
			}
		Text = Prefix + UIGame.StringifyValue(Amount, false, 2) + (Amount == Number.One ? PostfixSingular : PostfixMultiple);
		}
	public void SetText(string text) {
		Text = text;
		}

	public void LateUpdate() {
		float ctime = Mathf2.Unlerp(0, 0.4f, TimeSinceCreated);
		float atime = TimeSinceAugment;
		// Each AddAmount restarts this fade-out.
		float otime = Mathf2.Unlerp(0, 0.6f, TimeSinceAction - OutDelay);
		Transform pivot = TextPivot;

		if (AnimateY) {
			pivot.localPosition = Vector3.up* Easing.PowerOut(0, 70, 5, ctime);
			}
		if (AnimateScale) {
			// The bump decays by 0.001^atime. Before any augment, atime is Time.time+1, so the
			// bump is negligible.
			pivot.localScale = Vector3.one* Easing.PowerOut(0, 1, 8, ctime) * (1 + 0.3f*Mathf.Sin(atime*60) * Mathf.Pow(0.001f, atime));
			}
		float alpha = 1;
		if(AnimateAlphaIn) alpha *= Easing.PowerOut(0, 1, 8, ctime);
		if(AnimateAlphaOut) alpha *= Easing.PowerIn(1, 0, 4, otime);
		if (Group != null) {
			Group.alpha = alpha;
			} else {
			TextMesh.color = TextMesh.color.SetA(alpha);
			}
		if(otime >= 1) Destroy(this.gameObject);
		}

	public void Create(Transform parent, Vector3 pos, Number amount) {
		var clone = UnityExt.Instantiate(this, parent, true, true);

		clone.transform.position = pos;
		clone.AddAmount(amount);
		}
	}
