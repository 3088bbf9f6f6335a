/*
 * Cycles each light ray's colour through Colors, blending between neighbours. Each ray has its own
 * speed and phase, plus an offset from the instance ID so separate lights differ.
 */
using UnityEngine;
using UnityEngine.UI;


	public class DJLight : MonoBehaviour {
		public Image[] LightRays;
		public Color[] Colors;

		public void Update() {
			for (int i = 0; i < LightRays.Length; i++) {
				float x = (Time.time*(i*0.2f + 0.5f) + i*0.7f + (Mathf.Abs(GetInstanceID() % 0x80)/32f)) % Colors.Length;
				int indx = Mathf.FloorToInt(x);
				float tx = x-indx;
				LightRays[i].color = Color.Lerp(Colors[indx], Colors[(indx+1) % Colors.Length], tx);
				}
			}
		}
