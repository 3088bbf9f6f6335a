using UnityEngine;


/// <summary>
/// Node component of the BCTexturePack engine
/// 
/// </summary>
[ExecuteInEditMode]
public class BCNode : MonoBehaviour 
{
    #region Editor
    /// <summary>
    /// Pack this node belongs to; the pack's NodeBinding entries refer back to nodes.
    /// </summary>
    public BCTexturePack TexturePack;
    public bool IncludeChildren = true;
    #endregion Editor
}
