/*
 * Shows a screen-space progress bar above a world object and fills it over a set time.
 * FindOrCreate returns the bar already registered for a source object. When asked, it instead
 * instantiates one from the resource prefab and registers it in a static list, and OnDestroy
 * removes it again. SetActionAndShow sets the followed transform and parents the bar under the
 * game panel; Update destroys the bar as soon as that transform or the source is missing.
 * StartGathering runs a coroutine that updates the fill and the percentage text each frame and
 * calls the completion action once at 100%.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIMapElementActionProgress : MonoBehaviour
{
    // Liste statique pour suivre toutes les barres de progression
    private static List<UIMapElementActionProgress> All = new List<UIMapElementActionProgress>();

    // Référence vers l’objet source (le parent GameObject)
    internal GameObject gameObjectSource;

    [Header("Références UI - DRAG AND DROP OBLIGATOIRE")]
    public GameObject gameObjectProgressBar;
    public GameObject gameObjectProgressText;
    public GameObject gameObjectProgressIcon;
    // GameObject pour la flèche
    public GameObject gameObjectIndicatorBottom;
    
    // Containers pour la barre de progression et l'icône des outils
    public GameObject gameObjectContainerProgressBar;
    public GameObject gameObjectContainerIconTools;

    /// <summary>
    /// Stays null until SetActionAndShow runs, and the next Update destroys the bar while it is
    /// null. Callers must therefore set it right after creating the bar.
    /// </summary>
    private Transform target;
    private Func<bool> funcAction;
    private Coroutine gatherCoroutine;
    private Action onGatherComplete;
    /// <summary>
    /// True from StartGathering until the coroutine finishes or StopGathering runs. Starting again
    /// while it is true cancels the earlier fill and drops its completion action.
    /// </summary>
    private bool isGathering = false;

    /// <summary>
    /// Crée ou récupère une barre existante associée au GameObject cible
    /// </summary>
    public static UIMapElementActionProgress FindOrCreate(GameObject gameObjectTarget, bool IsAutoCreateIfNotFoundEnabled=false)
    {
        //Search for an already existing progress in All
        var result = All.Find(item => item.gameObjectSource == gameObjectTarget);

        //Instantiate a copy if there is not one already created 
        if (!result && IsAutoCreateIfNotFoundEnabled)
        {
            //Instantiate
            result = GameObject.Instantiate(RessourcesManager.Main.UIMapElementActionProgress).GetComponentInChildren<UIMapElementActionProgress>();
            // The source is recorded before the bar is registered, so later FindOrCreate calls for
            // the same target find this instance instead of creating another.
            result.gameObjectSource = gameObjectTarget;
            //Exposes all instances
            All.Add(result);
        }

        // Null when no bar exists for the target and auto-create is off.
        return result;
    }

    void Start()
    {
        // Les références UI sont maintenant assignés via Drag and Drop dans l'Inspector
    }

    void Update()
    {
        // Suivre la position de l'objet en temps réel
        if(target == null || gameObjectSource == null)
        {
            // Destroying the object also runs OnDestroy, which stops any running fill and removes
            // the bar from the static list.
            Destroy(gameObject);
            return;
        }

        RefreshPosition();
    }

    /// <summary>
    /// Met à jour la position de la barre de progression en fonction de la cible
    /// </summary>
    void RefreshPosition()
    {
        // Conversion des coordonnées du monde en coordonnées d’écran UI
        var pos = Camera.main.WorldToScreenPoint(target.position);

        // Ajustement spécifique pour l'affichage au-dessus de l'objet
        gameObjectIndicatorBottom.SetActive(true);


        // Places the bar 115 screen pixels below the target's projected point. Only x and y are
        // kept; the depth returned by WorldToScreenPoint is dropped.
        transform.position = new Vector3(pos.x, pos.y-115);
    }

    /// <summary>
    /// Configure l’action contextuelle liée à l’objet.
    /// </summary>
    public void SetActionAndShow(Func<bool> onClickFunction, Transform transformTarget, Sprite spriteToolused = null)
    {
        target = transformTarget;
        
        // Position manuelle initiale
        transform.SetParent(PanelUIGame.Instance.transform);
        // SetParent keeps world scale by default, so the scale is reset here to stop the panel's
        // scale from distorting the bar.
        transform.localScale = new Vector3(1f, 1f, 1f);

        RefreshPosition();

        // Afficher/masquer l'icône selon la présence d'un outil
        ApplyToolIcon(spriteToolused);
    }

    /// <summary>
    /// Démarre une progression de jauge qui se remplit sur une durée donnée
    /// </summary>
    /// <param name="gatherTime">Durée en secondes pour remplir la jauge de 0% à 100%</param>
    /// <param name="onComplete">Action à exécuter quand la jauge atteint 100%</param>
    public void StartGathering(float gatherTime, Action onComplete, Sprite spriteToolused = null)
    {
        // Restarting cancels the running fill without calling its completion action.
        if(isGathering)
        {
            StopGathering();
        }

        isGathering = true;
        onGatherComplete = onComplete;
        
        // Afficher/masquer l'icône selon la présence d'un outil
        ApplyToolIcon(spriteToolused);
        
        // Initialiser à 0%
        UpdateProgress(0f);

        // Démarrer la coroutine de progression
        if(gatherCoroutine != null)
        {
            StopCoroutine(gatherCoroutine);
        }
        gatherCoroutine = StartCoroutine(GatheringCoroutine(gatherTime));
    }

    /// <summary>
    /// Coroutine qui gère le remplissage progressif de la jauge
    /// </summary>
    private IEnumerator GatheringCoroutine(float gatherTime)
    {
        // With gatherTime 2 and 0.5 s elapsed, progress is 0.25 and the text shows 25%. A
        // gatherTime of zero or less skips the loop, so completion fires right away inside
        // StartGathering.
        float elapsedTime = 0f;

        // Remplir progressivement la jauge
        while(elapsedTime < gatherTime)
        {
            elapsedTime += Time.deltaTime;
            float progress = Mathf.Clamp01(elapsedTime / gatherTime);
            UpdateProgress(progress);
            yield return null;
        }

        // S'assurer qu'on atteint exactement 100%
        UpdateProgress(1f);

        // Exécuter l'action de complétion
        Action completed = onGatherComplete;
        isGathering = false;
        gatherCoroutine = null;
        if(completed != null)
        {
            // The state is cleared before the callback runs, so the callback may start a new fill.
            completed();
        }
    }

    /// <summary>
    /// Met à jour la barre de progression visuelle
    /// </summary>
    /// <param name="progress">Valeur entre 0 (0%) et 1 (100%)</param>
    private void UpdateProgress(float progress)
    {
        // Mise à jour de la barre de progression
        if(gameObjectProgressBar != null)
        {
            // fillAmount only changes what is drawn when the Image uses a filled type.
            Image progressImage = gameObjectProgressBar.GetComponent<Image>();
            if(progressImage != null)
            {
                progressImage.fillAmount = progress;
            }
        }

        // Mise à jour du texte de progression (optionnel)
        if(gameObjectProgressText != null)
        {
            TextMeshProUGUI tmpText = gameObjectProgressText.GetComponent<TextMeshProUGUI>();
            if(tmpText != null)
            {
                // Rounds to the nearest whole percent; for example, 0.456 shows 46%.
                tmpText.text = Mathf.RoundToInt(progress * 100f) + "%";
            }
            else
            {
                // Falls back to legacy UI Text when there is no TextMeshPro component.
                Text uiText = gameObjectProgressText.GetComponent<Text>();
                if(uiText != null)
                {
                    uiText.text = Mathf.RoundToInt(progress * 100f) + "%";
                }
            }
        }
    }

    /// <summary>
    /// Arrête la progression de gathering
    /// </summary>
    public void StopGathering()
    {
        if(gatherCoroutine != null)
        {
            StopCoroutine(gatherCoroutine);
            gatherCoroutine = null;
        }
        isGathering = false;
        // Clearing the callback means a stopped fill never reports completion.
        onGatherComplete = null;
    }

    /// <summary>
    /// Applique l'icône de l'outil et affiche/masque les containers selon la présence d'un outil
    /// </summary>
    private void ApplyToolIcon(Sprite spriteToolused)
    {
        // Both the container and the icon follow whether a sprite is given, so passing null hides
        // the whole tool icon area.
        bool hasTool = spriteToolused != null;

        // Afficher/masquer le container de l'icône des outils
        if(gameObjectContainerIconTools != null)
        {
            gameObjectContainerIconTools.SetActive(hasTool);
        }

        // Appliquer l'icône si elle existe
        if(gameObjectProgressIcon != null)
        {
            gameObjectProgressIcon.SetActive(hasTool);
            if(hasTool)
            {
                Image iconImage = gameObjectProgressIcon.GetComponent<Image>();
                if(iconImage != null)
                {
                    iconImage.sprite = spriteToolused;
                    // Assurer que l'icône est visible en blanc
                    iconImage.color = Color.white;
                }
            }
        }
    }

    void OnDestroy()
    {
        StopGathering();
        // Retirer l'instance de la liste statique
        All.Remove(this);
    }
}
