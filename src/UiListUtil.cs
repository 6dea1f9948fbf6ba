/*
 * Helpers for list UIs: Clear empties a content container but keeps a template that lives under
 * it, and Spawn instantiates a row under it, activates it and wires cursor hover on its
 * interactive parts.
 */
using UnityEngine;

public static class UiListUtil
{
    public static void Clear(Transform content, Component template = null)
    {
        if (content == null)
            return;

        Transform templateTransform = null;
        if (template != null && template.transform != null)
        {
            // The template is kept only when it is content itself or a descendant of it, and is
            // deactivated so it never appears as a row.
            if (template.transform == content || template.transform.IsChildOf(content))
            {
                templateTransform = template.transform;
                templateTransform.gameObject.SetActive(false);
            }
        }

        // Walks children from last to first; Destroy takes effect at frame end, so the child count
        // does not change during the loop.
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            Transform child = content.GetChild(i);
            if (templateTransform != null && child == templateTransform)
                continue;
            Object.Destroy(child.gameObject);
        }
    }

    public static T Spawn<T>(Transform content, T prefab) where T : Component
    {
        // Returns null without instantiating when either argument is null.
        if (content == null || prefab == null)
            return null;
        T inst = Object.Instantiate(prefab, content, false);
        inst.gameObject.SetActive(true); // prefab tape souvent inactif; rendre les pets storage visibles
        CursorHover.WireInteractiveUnder(inst.transform); // descriptions sur éléments interactifs du prefab
        return inst;
    }

    public static GameObject Spawn(Transform content, GameObject prefab)
    {
        if (content == null || prefab == null)
            return null;
        GameObject inst = Object.Instantiate(prefab, content, false);
        inst.SetActive(true);
        CursorHover.WireInteractiveUnder(inst.transform);
        return inst;
    }
}
