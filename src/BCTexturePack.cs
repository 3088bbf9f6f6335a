using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// BC Texture atlas processer
/// 
/// </summary> 
[ExecuteInEditMode]
public class BCTexturePack : MonoBehaviour 
{
    #region Editor

    public const float   Scale = 50;

    public UnityEngine.Material BlitMaterial;
    public UnityEngine.Material SharedMaterial;
    public List<NodeBinding> Nodes = new List<NodeBinding>();
    public int Size = 1024;
    public bool Prepare;
    public bool Process;
    public bool Unprocess;
    public Material[] ExcludeMaterials;

    /// <summary>
    /// Contains bindings between node and materials/meshes
    /// </summary>
    [System.Serializable]
    public struct NodeBinding
    {
        public BCNode Node;
        public MeshRenderer[] Renderers;
        public Mesh[] OriginalMeshes;
        

        /// <summary>
        /// Wraps the inner array because Unity cannot serialize nested arrays directly.
        /// </summary>
        [System.Serializable]
        public struct MaterialSet
        {
            public Material[] Materials;
        }
        public MaterialSet[] OriginalMaterials;
    }


    /// <summary>
    /// Contains information about utilized textures and their'd new atlas rect
    /// </summary>
    [System.Serializable]
    public struct PackData
    {
        public Texture2D    Texture;
        /// <summary>
        /// Area given to this texture inside the combined atlas.
        /// </summary>
        public Rect         Rect;
    }
    public List<PackData> Atlas;

    /// <summary>
    /// Private and not marked serializable, so it is not saved with the scene.
    /// </summary>
    private Texture2D   AtlasTexture;
    #endregion Editor
}
