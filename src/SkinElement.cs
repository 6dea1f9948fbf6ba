using UnityEngine;

/// <summary>
/// One coloured part of a skin; keeps a saved real colour and a temporary preview colour that can
/// be reverted.
/// </summary>
public class SkinElement : MonoBehaviour
{
    private Color realColor;
    private Color tempColor;
    public int groupId;
    public float positionZ;
    /// <summary>
    /// Pupil / iris part that should receive <c>eyeHue</c> hue rotation. Set in the prefab inspector.
    /// This script drives <c>_HSVAAdjust.x</c> on the sprite's material.
    /// </summary>
    public bool isEyePart;

    private static readonly int HSVAAdjustId = Shader.PropertyToID("_HSVAAdjust");
    private SpriteRenderer spriteRenderer;
    private MaterialPropertyBlock _eyeHuePropertyBlock;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        // The renderer's colour from the prefab becomes the initial real colour.
        realColor = spriteRenderer.color;
        updateZ();
    }

    private void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        updateZ();
    }

    private void Update()
    {
        updateZ();
    }

    private void LateUpdate()
    {
        updateZ();
    }

    private void FixedUpdate()
    {
        updateZ();
    }

    private void updateZ()
    {
    }

    public void SetRealColorHex(string c)
    {
        SetRealColor(UtilsUnity.HexToColor(c));
    }

    /// <summary>
    /// Reads the renderer again on each call instead of using the cached field.
    /// </summary>
    private void ApplyRealColor()
    {
        GetComponent<SpriteRenderer>().color = realColor;
    }

    public void SetTempColorHex(string c)
    {
        tempColor = UtilsUnity.HexToColor(c);
        // Only the rendered colour changes; realColor stays as it was, so RevertRealColor can
        // restore it.
        GetComponent<SpriteRenderer>().color = tempColor;
    }

    public void RevertRealColor()
    {
        ApplyRealColor();
    }

    public void SetRealColor(Color c)
    {
        realColor = c;
        ApplyRealColor();
    }

    /// <summary>
    /// Hue rotation on <c>_HSVAAdjust.x</c>. Does nothing if the sprite's material has no such property.
    /// </summary>
    public void ApplyEyeHue(float hue01)
    {
        EnsureSpriteRenderer();
        if (spriteRenderer == null)
        {
            return;
        }
        // The hue goes through the catalog's stored-hue normalisation before use.
        float h = WildPetEyeCatalog.NormalizeStoredHue(hue01);
        Material mat = spriteRenderer.sharedMaterial;
        if (mat == null || !mat.HasProperty(HSVAAdjustId))
        {
            return;
        }
        if (_eyeHuePropertyBlock == null)
        {
            _eyeHuePropertyBlock = new MaterialPropertyBlock();
        }
        // Reads the existing block first so that only x of _HSVAAdjust changes and the other
        // components and properties are kept.
        spriteRenderer.GetPropertyBlock(_eyeHuePropertyBlock);
        Vector4 adj = _eyeHuePropertyBlock.GetVector(HSVAAdjustId);
        adj.x = h;
        _eyeHuePropertyBlock.SetVector(HSVAAdjustId, adj);
        spriteRenderer.SetPropertyBlock(_eyeHuePropertyBlock);
    }

    /// <summary>
    /// Returns the saved (real) color for this slot.
    /// </summary>
    public Color GetRealColor()
    {
        EnsureSpriteRenderer();
        EnsureEditorRealColor();
        return realColor;
    }

    /// <summary>
    /// Reads the color currently rendered on this sprite renderer.
    /// </summary>
    public Color GetCurrentSeeingColor()
    {
        EnsureSpriteRenderer();
        if (spriteRenderer == null)
        {
            // With no renderer this reports white rather than failing.
            return Color.white;
        }
        return spriteRenderer.color;
    }

    /// <summary>
    /// Applied only as a temporary color. Real colors are stored through <c>SetRealColor</c>.
    /// </summary>
    public void SetTempColor(Color c)
    {
        EnsureSpriteRenderer();
        tempColor = c;
        if (spriteRenderer != null)
        {
            spriteRenderer.color = c;
        }
    }

    /// <summary>
    /// True when the color shown on the sprite differs from the saved real color.
    /// </summary>
    public bool IsTempDifferentFromReal()
    {
        // Compares per channel with tolerance, so float rounding after a hex round trip does not
        // count as a change.
        return !ColorsApproximatelyEqual(GetCurrentSeeingColor(), GetRealColor());
    }

    private static bool ColorsApproximatelyEqual(Color a, Color b)
    {
        return Mathf.Approximately(a.r, b.r)
            && Mathf.Approximately(a.g, b.g)
            && Mathf.Approximately(a.b, b.b)
            && Mathf.Approximately(a.a, b.a);
    }

    public void EnsureEditorRealColor()
    {
    }

    private void EnsureSpriteRenderer()
    {
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
    }
}
