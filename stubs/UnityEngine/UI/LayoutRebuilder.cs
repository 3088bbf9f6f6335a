// Part of the stand-in for the Unity engine (UI): runs the layout of a hierarchy at once.
namespace UnityEngine.UI
{
    public class LayoutRebuilder
    {
        // Unity's order: horizontal sizes are set parents first, then vertical sizes are calculated
        // children first and set parents first. Only active and enabled layout groups take part.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            if (layoutRoot == null) return;
            var groups = layoutRoot.GetComponentsInChildren<LayoutGroup>();
            for (int i = 0; i < groups.Length; i++)
                if (groups[i].isActiveAndEnabled) groups[i].SetLayoutHorizontal();
            for (int i = groups.Length - 1; i >= 0; i--)
                if (groups[i].isActiveAndEnabled) groups[i].CalculateLayoutInputVertical();
            for (int i = 0; i < groups.Length; i++)
                if (groups[i].isActiveAndEnabled) groups[i].SetLayoutVertical();
        }
    }
}
