/*
 * UI graphic that draws bursts of spinning coin sprites. Begin adds a burst of 10 coins if none is
 * running, otherwise 5. LateUpdate keeps the mesh dirty while bursts exist and drops each burst
 * one second after it starts. OnPopulateMesh computes each coin's 0–1 progress with GetTime,
 * places it with GetPosScale and emits a rotated quad. Coins that reach 1 are retired and play
 * Particle_Void at their position, and Sound_End plays when the count of nearly finished coins
 * changes.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;


	public class CoinBounce : MaskableGraphic {

		[SerializeField] private Sprite m_Sprite;
		// Sprite used for the graphic.
		public Sprite sprite {
			get { return m_Sprite; }
			set { m_Sprite = value; SetAllDirty(); }
			}

		[System.NonSerialized] private Sprite m_OverrideSprite;
		// Override-Sprite used for the Graphic.
		public Sprite overrideSprite {
			get { return m_OverrideSprite == null ? sprite : m_OverrideSprite; }
			set { m_OverrideSprite = value; SetAllDirty(); }
			}

		public AudioSourceRandomizer Sound_End;
		public ParticleSystem Particle_Void;
		public float TDur = 0.5f, IDur = 0.3f;
		public float Size = 20;

		private struct Instance {
			public float Time;
			public int Used, Count;
			public List<int> PartActive;
			}
		private List<Instance> instances = new List<Instance>();

		private static int[] _quadInds = { 0, 3, 1, 0, 2, 3 };


		public override Texture mainTexture {
			get { return overrideSprite == null ? s_WhiteTexture : overrideSprite.texture; }
			}

		public void Begin() {
			// PartActive lists the indices of coins still flying; finished coins are removed from
			// it.
			var it = new Instance { Time = Time.time, Count = instances.Count == 0 ? 10 : 5, PartActive = new List<int>() };
			for (int i = 0; i < it.Count; i++) {
				it.PartActive.Add(i);
				}
			instances.Add(it);
			SetVerticesDirty();
			}
		public void LateUpdate() {
			if(instances.Count>0) SetVerticesDirty();
			for (int i = 0; i < instances.Count; i++) {
				if(Time.time - instances[i].Time > 1) {
					instances.RemoveAt(i--);
					}
				}
			}

		protected override void OnPopulateMesh(VertexHelper vh) {
			var rt = rectTransform;
			var rect = rt.rect;
			var uvs = sprite != null ? UnityEngine.Sprites.DataUtility.GetOuterUV(sprite) : Vector4.zero;
			var uvRect = Rect.MinMaxRect(uvs.x, uvs.y, uvs.z, uvs.w);
			var spriteAsp = sprite != null ? (sprite.rect.width/sprite.rect.height) : 1;

			vh.Clear();

			for (int i = 0; i < instances.Count; i++) {
				var inst = instances[i];
				float begTime = inst.Time;
				float timeDt = Time.time - begTime;
				int count = inst.Count;
				int usedNow = 0;

				for (int j = 0; j < inst.PartActive.Count; j++) {
					int ind = inst.PartActive[j];
					// Spreads indices over 0..1: with 10 coins, index 3 gives 0.333.
					float cind = ind / (float)(count-1);

					float valC = GetTime(cind, timeDt);
					if(valC <= 0) { continue; }
					if(valC >= 0.9f) usedNow++;
					// Derived only from the index and start time, so each coin keeps the same
					// offsets every frame.
					float valRnd = ((ind * (ind+5+Mathf.Abs(begTime)%1.3f)) % 3.1f) / 3.1f;
					float valRnd2 = (valRnd*5) % 1;

					Vector2 pos;
					float size;
					GetPosScale(rect, valC, cind, valRnd,valRnd2, out pos, out size);



					if(valC>=1) {
						inst.Used--;
						usedNow--;
						inst.PartActive.RemoveAt(j--);
						if(Particle_Void != null) {
							Particle_Void.transform.position = this.transform.TransformPoint(pos);
							Particle_Void.Play();
							}
						continue;
						}

					int curCount = vh.currentVertCount;
					for (int x = 0; x < 2; x++) {
						for (int y = 0; y < 2; y++) {
							// The four vertices go in order x*2+y, which _quadInds splits into two
							// triangles; each coin turns 90 degrees over its life from its own
							// starting angle.
							float angle = Mathf.Lerp(0, 90, valC) + ind*36;
							vh.AddVert(new UIVertex {
								position = pos + (Vector2)(Quaternion.AngleAxis(angle, Vector3.forward) * new Vector3((x-0.5f)*size*spriteAsp, (y-0.5f)*size)),
								uv0 = RectEx.Lerp(uvRect, x,y),
								color = color
								});
							}
						}
					for (int x = 0; x < _quadInds.Length; x+=3) {
						vh.AddTriangle(curCount + _quadInds[x + 0], curCount + _quadInds[x + 1], curCount + _quadInds[x + 2]);
						}
					}

				// Used holds last frame's count of coins at or past 0.9 progress; a change plays
				// the end sound.
				if(usedNow!=inst.Used) {
					inst.Used = usedNow;
					Sound_End.PlayOrNull();
					}
				// Instance is a struct, so the edited copy must be stored back for Used to
				// persist.
				instances[i] = inst;
				}

			}

		private float GetTime(float cLerp, float time) {
			// Coin windows stagger by index. With TDur 0.5 and IDur 0.3, the first coin runs from
			// 0 to 0.3 s and the last from 0.06 to 0.5 s.
			float t = Mathf.Lerp(0, (TDur-IDur)*0.3f, cLerp);
			float tT = Mathf.Lerp(IDur, TDur, cLerp);

			return Mathf.InverseLerp(t, tT, time);
			}
		private void GetPosScale(Rect rect, float timeC, float cLerp, float rnd, float rnd2, out Vector2 pos, out float size) {
			// A sine arc that rises then falls; later coins (higher cLerp) reach higher.
			float y = Mathf.Pow(Mathf.Sin(timeC*3.14f), 0.5f)*Mathf.Lerp(0.3f, 1, cLerp);
			// rnd2*(1-rnd2)/0.25 peaks at 1 when rnd2 is 0.5.
			size = Size * Mathf.Lerp(0.9f, 1, rnd2 * (1-rnd2)/0.25f) * Mathf.Lerp(0.8f, 1, rnd);

			// With a particle set, coins instead ease up to the top by 70% progress and shrink to
			// zero over the last 40%.
			if(Particle_Void != null) {
				y = Easing.PowerOut(0, 1, 3, Mathf.InverseLerp(0, 0.7f, timeC)) * Mathf.Lerp(0.3f, 1, cLerp);
				size *= Easing.PowerIn(1, 0, 2, Mathf.InverseLerp(0.6f, 1, timeC) );
				}

			// rnd2 picks the horizontal position.
			pos = rect.Lerp(rnd2,y);
			}
		}
