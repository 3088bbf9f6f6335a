/*
 * Mirrors this object's active state onto PushTo and the inverse onto PushInvTo whenever the
 * component is enabled or disabled.
 */
using UnityEngine;

public class CloneEnable : MonoBehaviour {
	public GameObject[] PushTo;
	public GameObject[] PushInvTo;

	public void OnEnable() {
		Set( gameObject.activeSelf );
		}
	public void OnDisable() {
		Set( gameObject.activeSelf );
		}

	private void Set(bool enable) {
		for (int i = 0; i < PushTo.Length; i++) {
			PushTo[i].SetActive(enable);
			}
		for (int i = 0; i < PushInvTo.Length; i++) {
			PushInvTo[i].SetActive(!enable);
			}
		}
	}
