/*
 * Scatters hidden spheres on the XZ plane, indexes them by transform position in a QuadTree built
 * in Awake, and each frame shows only the spheres within walkerRange of this object. Update and
 * OnDrawGizmos share the result set: Update hides last frame's hits, clears the set, queries with
 * a sphere and reactivates the hits, and the gizmos outline them in red.
 */
using System.Collections.Generic;
using Fenratro;
using Fenratro.Utility;
using UnityEngine;

public class OctTreeTest : MonoBehaviour
{
    public int count = 100;

    public float range = 20;
    public float sphereMaxSize = 5;
    public float sphereMinSize = 1;

    QuadTree<GameObject> tree;

    public Bounds walkerBound;

    public float walkerRange = 5;

    public Bounds queryBound;

    public HashSet<GameObject> result = new HashSet<GameObject>();

    void Awake()
    {
        // The root covers twice range on X and Z, e.g. range 20 gives a 40 by 1 by 40 box at the
        // origin, matching the -range to range spawn positions.
        tree = new QuadTree<GameObject>(new Bounds(Vector3.zero,
            new Vector3(range * 2, 1, range * 2)),
            (GameObject go) => go.transform.position);
    }

    // Start is called before the first frame update
    void Start()
    {
        //随机创建一批球形物体
        for (int i = 0; i < count; i++)
        {
            Vector3 pos = new Vector3(Random.Range(-range, range), 0, Random.Range(-range, range));
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.transform.position = pos;
            go.transform.localScale = Vector3.one * Random.Range(sphereMinSize, sphereMaxSize);
            go.name += $" ({i})";
            //插入到四叉树里
            tree.Add(go);
            //强制隐藏所有物体
            go.SetActive(false);
            // Destroy takes effect at the end of the frame; the tree was given a
            // transform-position getter, not colliders.
            Collider collider = go.GetComponent<Collider>();
            if (collider)
            {
                Destroy(collider);
            }
        }

        //标记显示范围
        walkerBound.center = new Vector3(transform.position.x, 0, transform.position.z);
        // Update replaces this size with twice walkerRange on every frame, so this box only lasts
        // until the first Update.
        walkerBound.size = new Vector3(walkerRange, 1, walkerRange);
    }

    // Update is called once per frame
    void Update()
    {
        //标记显示范围
        walkerBound.center = transform.position;
        walkerBound.size = new Vector3(walkerRange * 2, 1, walkerRange * 2);

        //先把上一次的显示物体关闭
        foreach (var go in result)
        {
            go.SetActive(false);
        }

        result.Clear();
        //查询范围内的所有物体
        tree.Query(new BoundingSphere(transform.position, walkerRange), ref result);
        //强制显示范围内的物体
        foreach (var go in result)
        {
            if (!go.activeSelf)
            {
                go.SetActive(true);
            }
        }
    }

    private void OnGUI()
    {
        if (GUILayout.Button("Add"))
        {
            // Unlike Start, the new sphere stays active and keeps its collider; Update only hides
            // it once it has been in a query result.
            Vector3 pos = new Vector3(Random.Range(-range, range), 0, Random.Range(-range, range));
            GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            go.transform.position = pos;
            go.transform.localScale = Vector3.one * Random.Range(sphereMinSize, sphereMaxSize);
            //插入到四叉树里
            tree.Add(go);
        }
        if (GUILayout.Button("Query"))
        {
            result.Clear();
            // The box query's hits last only until the next Update, which clears result and runs
            // its sphere query again.
            tree.Query(walkerBound, ref result);
        }
        if (GUILayout.Button("Remove"))
        {
        }
        if (GUILayout.Button("Enumerator"))
        {
            foreach (var a in tree)
            {
                // Qualified because UnityEngine also defines a Logger type.
                Fenratro.Logger.Log(a.name);
            }
        }
        if (GUILayout.Button("Query Tree"))
        {
        }
    }

    public void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(walkerBound.center, walkerRange);

        //避免进入Play模式前调用
        if (tree == null)
        {
            return;
        }

        Gizmos.color = Color.white;
        //简单绘制Tree
        tree.DrawDebug();

        Gizmos.color = Color.red;

        //绘制出满足查询条件的球
        foreach (var go in result)
        {
            Gizmos.DrawWireSphere(go.transform.position, go.transform.lossyScale.x);
        }
    }
}
