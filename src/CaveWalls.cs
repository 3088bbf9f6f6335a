/*
 * Builds a two-submesh wall mesh along the left and right edges of the RectTransform, shaped by
 * EdgeX and EdgeY. While drillN is above zero, the walls are also offset by a scrolling wave.
 * UpdateMesh fills shared static vertex, UV and index lists, uploads them to the MeshFilter's mesh
 * and clears them again, so the lists must be empty when a call begins. Submesh 0 holds textured
 * strips along each edge. Submesh 1 fills the space between three anchors per side and an inner
 * row of edge points.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;


	public class CaveWalls : MonoBehaviour {

		private struct Edge {
			public float Lerp;
			public Vector2 Position;
			public Vector2 Normal;
		}

		private static int[] _quadInds = { 0, 3, 1, 0, 2, 3 };


		public AnimationCurve EdgeWave;
		public AnimationCurve EdgeX;
		public AnimationCurve EdgeY;

		private Mesh mesh;
		private static List<Vector3> vertices = new List<Vector3>();
		private static List<Vector2> uvs = new List<Vector2>();
		private static List<int> indices1 = new List<int>();
		private static List<int> indices2 = new List<int>();
		private static List<Edge> _edge = new List<Edge>();

		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		[ContextMenu( "Update Mesh" )]
		public void UpdateMesh(float drillN) {
			var energy = Game.Instance.Energy;
			var rt = rectTransform;
			var rect = rt.rect;
			var time = (Time.time*0.3f) % 1f;

			// The six anchors are added first, so GetEdgeVertex(side, row) = row + side*3 indexes
			// them directly.
			for (int i = 0; i < 2; i++) {
				for (int j = 0; j < 3; j++) {
					float l = j/2f;
					vertices.Add(rect.Lerp(i, l).Z());
					uvs.Add(new Vector2(i, l));
					}
				}

			for (int i = 0; i < 2; i++) {
				for (int j = 0; j < 12; j++) {
					float l = j/11f;

					float waveN = drillN>0 ? GetEdgeWave(i, time, l) : 0;
					Vector2 r0 = GetEdgeP(l, i, rect, drillN), r1 = GetEdgeP(l+0.01f, i, rect, drillN);
					// This is the perpendicular of the forward difference to a sample 0.01 further
					// along. Side 0 is negated because its curve is mirrored.
					Vector2 normal = new Vector2(r1.y - r0.y, -(r1.x - r0.x))*(i==0 ? -1 : 1);
					normal.Normalize();

					if(j==0) normal = new Vector2(0, -1);
					_edge.Add(new Edge { Lerp = l, Position = r0 + normal*waveN, Normal = normal });
					}
				for (int j = 0; j < _edge.Count; j++) {
					var r = _edge[j].Position;
					var n = _edge[j].Normal;
					float el = _edge[j].Lerp;
					for (int k = 0; k < 2; k++) {
						Vector2 op = r + n*(drillN>0 ? k*40 : 0);
						vertices.Add(op.Z());
						uvs.Add(new Vector2(Mathf.Lerp(1, 0, k), time - el*0.3f));
						}
					if(drillN>0 && j>0)
					for (int k = 0; k < _quadInds.Length; k++) {
						// After each pair past the first, vertices.Count-4..-1 are the previous
						// and current pairs, which form one quad. Side 0 reads _quadInds backwards
						// to reverse the winding for the mirrored side.
						indices1.Add(vertices.Count + (i==0 ? -4 + _quadInds[_quadInds.Length-1 - k] : -4 + _quadInds[k]));
						}
					}

				int midS = vertices.Count;
				for (int j = 0; j < _edge.Count; j++) {
					var r = _edge[j].Position + _edge[j].Normal*(drillN>0 ? 20 : 0);
					vertices.Add(r.Z());
					uvs.Add(rect.InverseLerp(r));
					}
				_edge.Clear();

				// Zips the anchors (ie0 counts 0..2) and the inner points (ie1 is a vertex index
				// from midS) into triangles, advancing whichever next vertex has the lower y. The
				// inner row is the last thing added, so vertices.Count marks its end.
				int ie0 = 0, ie1 = midS;
				while(true) {
					int ie0i = ie0+1<3 ? GetEdgeVertex(i, ie0+1) : -1;
					int ie1i = ie1+1<vertices.Count ? ie1+1 : -1;

					if(ie0i==-1 && ie1i==-1) break;

					bool takeAnchor = ie0i==-1 ? false : ie1i==-1 ? true : vertices[ie0i].y < vertices[ie1i].y ;

					if(i==0) {
						indices2.Add(ie1); indices2.Add(GetEdgeVertex(i, ie0));
						} else {
						indices2.Add(GetEdgeVertex(i, ie0)); indices2.Add(ie1);
						}
					if(takeAnchor) {
						indices2.Add(ie0i);
						ie0++;
						} else {
						indices2.Add(ie1i);
						ie1 = ie1i;
						}
					}
				}


				// Vertices 0 and 3 are each side's first anchor; 30 = 6 anchors + 24 strip
				// vertices, which is side 0's first inner point.
				indices2.Add(GetEdgeVertex(0, 0)); indices2.Add(GetEdgeVertex(2, 0)+24); indices2.Add(GetEdgeVertex(1, 0));


			if(mesh==null) {
				var mf = GetComponent<MeshFilter>();
				if(mf.sharedMesh==null) {
					mf.sharedMesh = new Mesh { name = "CaveWalls" };
					}
				mesh = mf.sharedMesh;
				}

			mesh.Clear();
			mesh.vertices = vertices.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.subMeshCount = 2;
			mesh.SetTriangles(indices1.ToArray(), 0);
			mesh.SetTriangles(indices2.ToArray(), 1);
			vertices.Clear();
			uvs.Clear();
			indices1.Clear();
			indices2.Clear();
			}
		private Vector2 GetEdgeP(float el, int x, Rect rt, float yNorm) {
			// With yNorm at 0, every point sits at y=1 of the rect; at 1, the height follows
			// EdgeY.
			return rt.Lerp( 0.5f + (x==0 ? -1 : 1)*EdgeX.Evaluate(el), Mathf.Lerp(1, EdgeY.Evaluate(el), yNorm));
			}
		private int GetEdgeVertex(int x, int y) {
			return y + x*3;
			}
		private float GetEdgeWave(int x, float t, float l) {
			// The +1 keeps the phase non-negative before wrapping. The amplitude 10*(1-(1-l)^3) is
			// 0 at l=0, 8.75 at l=0.5 and 10 at l=1.
			return EdgeWave.Evaluate((t + x*0.4f + 1 - l*0.2f) % 1) * Mathf.Lerp(0, 10, 1-(1-l)*(1-l)*(1-l));
			}
		}
