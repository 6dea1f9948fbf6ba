/*
 * A paint bucket placed on a map. Its trigger collider is tagged "PaintBucket"; while this
 * player's character stands in it, PlatformerCharacter2DCustom's ground check asks the server to
 * paint the character with the bucket's colour (a SET_COLOR effect carrying
 * RecolorElement.colorToHtmlCode(color)).
 */
using UnityEngine;

public class BucketPrefab : MonoBehaviour
{
    /// <summary>The colour a character touching the bucket is painted with; set in the scene.</summary>
    public Color color = Color.white;
}
