/*
 * Stores the factory and slime meta passed in by UISlimeFactory; its Update does nothing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;

public class UIFactorySlice : MonoBehaviour
{
    public UISlimeFactory Factory;
    public SlimeMeta Meta;
    
    public void Initialise(UISlimeFactory factory, SlimeMeta meta)
    {
        Factory = factory;
        Meta = meta;

    }

    public void Update()
    {

    }
}
