using System;
using UnityEngine;

/// <summary>
/// Gizmo helpers.
/// </summary>
public static class GizmosExt
{
	/// <summary>
	/// Sets Gizmos.matrix for the scope of a using block and restores the previous one after.
	/// </summary>
	public struct GizmosMatrix : IDisposable
	{
		private readonly Matrix4x4 previous;

		public GizmosMatrix(Matrix4x4 matrix)
		{
			previous = Gizmos.matrix;
			Gizmos.matrix = matrix;
		}

		public void Dispose()
		{
			Gizmos.matrix = previous;
		}
	}
}
