/*
 * Tags a scene object with a string ID. A static search scans every loaded instance of the
 * component for an exact, case-sensitive match.
 */
using UnityEngine;

public class InteractiveDecorSID : MonoBehaviour
{
    public string IDSID;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// 根据 IDSID 查找任何添加过该组件的物体
    /// </summary>
    public static InteractiveDecorSID Find(string IDSID)
    {
        if (string.IsNullOrEmpty(IDSID))
        {
            return null;
        }
        // Every call scans the scene again without caching. Because the results are unsorted,
        // which object is returned for a duplicate ID is not fixed.
        InteractiveDecorSID[] allObjects = FindObjectsByType<InteractiveDecorSID>(FindObjectsSortMode.None);
        if (allObjects == null || allObjects.Length == 0)
        {
            return null;
        }
        for (int i = 0; i < allObjects.Length; i++)
        {
            var item = allObjects[i];
            // The match is ordinal and case-sensitive, unlike the character name lookup.
            if (item != null&&item.IDSID == IDSID)
            {
                return item;
            }
        }
        return null;
    }

}
