/*
 * Draws gizmos, in edit mode too, for village item records read in OnEnable, marking in red those
 * whose Id contains filter.
 */
using Fenratro;
using Fenratro.Data;
using Fenratro.Features;
using UnityEngine;

[ExecuteInEditMode]
public class VillageItemVisualizer : MonoBehaviour
{
    [SerializeField]
    CullingLevel level = CullingLevel.SceneLoad256;
    [SerializeField]
    CullingLevel level2 = CullingLevel.SceneLoad512;
    [SerializeField]
    string filter;
    VillageThingItem[] items;

    void OnEnable()
    {
        // The local shadows the items field, hence this.items below; the path is relative to the
        // working directory, the project root in the editor.
        FileHelpers.FileHelperEngine<VillageThingItem> items = new FileHelpers.FileHelperEngine<VillageThingItem>();
        var temp = items.ReadFile("Assets/Config/TextFiles/VillageThingItem.txt");
        this.items = temp;
    }


    private void OnDrawGizmos()
    {
        for (int i = 0; i < items.Length; i++)
        {
            if (!string.IsNullOrEmpty(filter) && items[i].Id.Contains(filter))
            {
                Gizmos.color = Color.red;
                // Radius is the length of Extend, e.g. (3, 4, 0) gives 5.
                Gizmos.DrawWireSphere(items[i].Position, items[i].Extend.magnitude);
            }
            else
            {
                Gizmos.color = Color.white;
                Gizmos.DrawWireSphere(items[i].Position, items[i].Extend.magnitude);
            }
        }
        // Blue and green spheres around this object show the radius CullingManager reports for
        // each chosen level.
        var value = CullingManager.GetValueByLevel(level);
        var value2 = CullingManager.GetValueByLevel(level2);
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, value);
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, value2);
    }
}
