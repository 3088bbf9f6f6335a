/*
 * UI graphic that animates a fixed panel mesh into place. Each LateUpdate dirties the vertices,
 * and OnPopulateMesh calls GenerateMesh. GenerateMesh resets every vertex to its rest position in
 * Vertices, steps timer toward targetTimer, and lets UpdatePanels offset the vertices of panels
 * still animating. Panels are grouped by MeshPanelStart, and group i sees timer - i, so the groups
 * play one after another.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;


	public class PanelAnimation : MaskableGraphic {
		[System.Serializable]
		public struct Panel {
			public int UIndexOffset, UIndexCount;
			public Vector3 Centre;
			}

		public Vector2[] Vertices;
		public int[] Indices, UIndices;
		public float ClipY = -0.5f;
		public bool VarianceAtTop = true;
		public float Variance = 0.5f;
		public float Speed = 1;
		public AnimationCurve VarianceStart = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.5f, 1));
		public AnimationCurve VarianceEnd = new AnimationCurve(new Keyframe(0.5f, 0), new Keyframe(1f, 1));
		public Panel[] Panels;
		public int[] MeshPanelStart;
		public AnimationCurve YCurve, ScaleCurve;
		public AudioSourceRandomizer Sound_Panel;
		public MeshFilter[] FaceMeshes;


		[System.NonSerialized]
		private List<UIVertex> vertices;
		[System.NonSerialized]
		private List<int> indices;

		private float timer, targetTimer;
		private int resetCount;

		[System.NonSerialized]
		private int lastCount;

		/// <summary>
		/// Incrementing resetCount also rotates which top panels get the highlight offset.
		/// </summary>
		public void Reset() {
			resetCount++;
			SetTimer(0);
			SetTarget(0);
			}
		public void SetTimer(float value) {
			timer = value;
			}
		public float GetTimer() {
			return timer;
			}
		public void SetTarget(float value) {
			targetTimer = value;
			}
		public float GetTarget() {
			return targetTimer;
			}

		public void GenerateMesh() {
			if (MeshPanelStart == null) return;

			// Rebuilt only when the vertex count changes; the indices are copied at that time.
			if (vertices == null || vertices.Count != Vertices.Length) {
				vertices = new List<UIVertex>();
				while (vertices.Count < Vertices.Length) {
					vertices.Add(UIVertex.simpleVert);
					}
				indices = new List<int>(Indices);
				}

			for (int i = 0; i < vertices.Count; i++) {
				vertices[i] = new UIVertex {
					position = Vertices[i],
					color = Color.white
					};
				}

			// Runs once per mesh rebuild, so the timer advances at Speed units per second.
			timer = Mathf.MoveTowards(timer, targetTimer, Time.deltaTime * Speed);
			int pCount = 0;
			for (int i = 0; i < MeshPanelStart.Length; i++) {
				int pstart = MeshPanelStart[i], pend = (i+1 < MeshPanelStart.Length ? MeshPanelStart[i+1] : Panels.Length);
				pCount += UpdatePanels(pstart, pend,  timer - i);
				}


			if (lastCount != pCount) {
				if (pCount > lastCount) {
					// Plays only when more panels have finished. With lastCount 0, the second
					// value is about 0.8 (plus up to 0.1) and the third is 1; at 30 they are about
					// 1.25 and 0.5.
					Sound_Panel.PlayOrNull(Vector3.zero, Random.value * 0.1f + 2 - 60/(lastCount+50f), 30/(lastCount+30f));
					}
				lastCount = pCount;
				}
			}

		public void UpdateMesh() {
			SetVerticesDirty();
			}

		protected override void OnPopulateMesh(VertexHelper vh) {
			vh.Clear();

			GenerateMesh();

			vh.AddUIVertexStream(vertices, indices);
			}

		private int UpdatePanels(int pstart, int pend, float timeN) {
			Vector3 up = transform.InverseTransformDirection(Vector3.up);

			float varianceValue = Variance;
			int count = 0;
			for (int i = pstart; i < pend; i++) {
				var panel = Panels[i];
				// Position within the group, from 0 toward 1. The curves map it to the start and
				// end of this panel's window in timeN.
				float cn = (i-pstart)/(float)(pend-pstart);
				float cnvS = VarianceStart.Evaluate(cn);
				float cnvE = VarianceEnd.Evaluate(cn);
				if(Panels.Length >= 10 && VarianceAtTop) {
					// vind indexes the last 28 panels. Every sixth one, picked by resetCount%6,
					// gets a value between (vind+5)/28 and 1 (vind 0 gives 0.343), and the others
					// get 0. That value is blended 40% into both ends of the window.
					int vind = i-(Panels.Length-28);
					float vhh = (vind >= 0 && vind % 6 == resetCount%6) ? Mathf.Lerp((vind+5)/28f, 1, 0.2f) : 0;
					cnvS = Mathf.Lerp(cnvS, vhh, 0.4f);
					cnvE = Mathf.Lerp(cnvE, vhh, 0.4f);
					}
				float timerNorm = Mathf.InverseLerp(cnvS, cnvE, timeN);

				float scaleC = 0, yC = 0;
				if (timerNorm > 0) {
					yC = YCurve.Evaluate(timerNorm);
					scaleC = ScaleCurve.Evaluate(timerNorm);
					}
				// Finished panels keep their rest vertices and only add to the count.
				if (timerNorm < 1) {
					for (int j = 0; j < panel.UIndexCount; j++) {
						int ind = UIndices[panel.UIndexOffset + j];

						UIVertex v = vertices[ind];
						Vector3 pos = v.position;

						pos = Vector3.Lerp(panel.Centre, pos, scaleC);
						pos += up * yC;
						// Vertices never drop below ClipY, and depth goes from 0.2 to -0.1 as the
						// panel lands.
						pos.y = Mathf.Max(ClipY, pos.y);
						pos.z = Mathf.Lerp(0.2f, -0.1f, timerNorm);


						v.position = pos;
						// Groups after the first start light grey and reach the vertex colour over
						// the last 20% of their window.
						if(pstart > 0) v.color =  Color.Lerp(new Color(0.9f, 0.9f, 0.9f, 1f), v.color, Mathf.InverseLerp(0.8f, 1, timerNorm));
						vertices[ind] = v;
						}
					}
				else {
					count++;
					}
				}
			return count;
			}

		public void LateUpdate() {
			UpdateMesh();
			}
		}
