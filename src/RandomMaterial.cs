using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Skins of an object. A skin whose award is not None is unlocked by that award, as shop items are
/// (AchievementsManager.ShopUnlock); a skin with no award listed is always unlocked.
/// </summary>
public class RandomMaterial : MonoBehaviour
{
    public Renderer materialRenderer;
    public List<Material> materials = new List<Material>();
    public List<AwardType> awards = new List<AwardType>();

    public List<Material> unlockedMaterials
    {
        get { return UnlockedIndexes().ConvertAll(i => materials[i]); }
    }

    public void Initialise(int textureIndex)
    {
        if (textureIndex < 0 || textureIndex >= materials.Count)
        {
            return;
        }

        if (materialRenderer == null)
        {
            materialRenderer = GetComponentInChildren<Renderer>();
        }
        materialRenderer.material = materials[textureIndex];
    }

    public int GetRandomUnlockedIndex()
    {
        List<int> unlocked = UnlockedIndexes();
        if (unlocked.Count == 0)
        {
            return 0;
        }
        return unlocked[Random.Range(0, unlocked.Count)];
    }

    /// <summary>
    /// The first unlocked skin after current, wrapping around; current itself when no other is
    /// unlocked.
    /// </summary>
    public int NextUnlockedIndex(int current)
    {
        for (int i = 1; i <= materials.Count; i++)
        {
            int index = ((current + i) % materials.Count + materials.Count) % materials.Count;
            if (IsUnlocked(index))
            {
                return index;
            }
        }
        return current;
    }

    private bool IsUnlocked(int index)
    {
        AwardType award = index < awards.Count ? awards[index] : AwardType.None;
        return award == AwardType.None || AchievementsManager.Instance.ShopUnlock(award);
    }

    private List<int> UnlockedIndexes()
    {
        List<int> unlocked = new List<int>();
        for (int i = 0; i < materials.Count; i++)
        {
            if (IsUnlocked(i))
            {
                unlocked.Add(i);
            }
        }
        return unlocked;
    }
}
