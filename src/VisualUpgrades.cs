/*
 * Each upgrade type has one part object per level. ShowUpgradesUpToMaxLvl sets which finished
 * parts show, PreviewUpgradeLvl shows the next part in the translucent preview color, and
 * CompleteUpgradeLvl makes a part solid. The single preview field lets a new preview hide the old
 * one.
 */
using System;
using UnityEngine;

/// <summary>
/// The garage vehicle's upgrade parts: for each upgrade type, the part that each level adds. The
/// level in progress is shown as a preview until it is complete.
/// </summary>
public class VisualUpgrades : MonoBehaviour
{
    [Serializable]
    public class UpgradeParts
    {
        public GameObject[] levels;
    }

    public static VisualUpgrades Instance;

    // By UpgradeType.
    [SerializeField] private UpgradeParts[] upgrades;
    [SerializeField] private Color previewColor = new Color(1f, 1f, 1f, 0.5f);

    private GameObject preview;

    void Awake()
    {
        Instance = this;
    }

    public void ShowUpgradesUpToMaxLvl(int type, int lvl)
    {
        GameObject[] parts = upgrades[type].levels;
        for (int i = 0; i < parts.Length; i++)
        {
            // lvl counts finished levels: with lvl = 2, parts 0 and 1 show and the rest hide, all
            // tinted white.
            parts[i].SetActive(i < lvl);
            SetColor(parts[i], Color.white);
        }
    }

    public void PreviewUpgradeLvl(int type, int lvl)
    {
        if (preview != null)
        {
            preview.SetActive(false);
            preview = null;
        }

        GameObject[] parts = upgrades[type].levels;
        // At the top level lvl equals parts.Length, so no preview shows.
        if (lvl < parts.Length)
        {
            preview = parts[lvl];
            preview.SetActive(true);
            SetColor(preview, previewColor);
        }
    }

    public void CompleteUpgradeLvl(int type, int lvl)
    {
        GameObject part = upgrades[type].levels[lvl];
        // Once the preview is forgotten, a later PreviewUpgradeLvl cannot hide this finished part.
        if (part == preview)
        {
            preview = null;
        }

        part.SetActive(true);
        SetColor(part, Color.white);
    }

    private void SetColor(GameObject part, Color color)
    {
        foreach (Renderer r in part.GetComponentsInChildren<Renderer>(true))
        {
            // Reading Renderer.material gives the renderer its own material copy, so the tint
            // leaves the shared material as it is.
            r.material.color = color;
        }
    }
}
