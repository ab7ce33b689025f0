using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named pools of copies of a prefab, filled in Awake from the scene's pool list. A copy is
/// inactive while it waits in its pool and is activated by Spawn. An empty pool makes a new copy.
/// </summary>
public class PoolManager : MonoBehaviour
{
    [System.Serializable]
    public class Pool
    {
        public string name;
        public GameObject prefab;
        public int initialSize;

        [HideInInspector] public Transform holder;
        [HideInInspector] public List<GameObject> passiveObjects;

        public void InitializePool(Transform parent)
        {
            holder = new GameObject("[" + name + "]").transform;
            holder.SetParent(parent);

            passiveObjects = new List<GameObject>();
            for (int i = 0; i < initialSize; i++)
            {
                passiveObjects.Add(CreateObject());
            }
        }

        public GameObject CreateObject()
        {
            // Copied as the prefab is saved, then deactivated, as SkinPoolManager does: a copy of an
            // active prefab runs Awake here, once, before it waits.
            var obj = Instantiate(prefab);
            obj.SetActive(false);
            obj.transform.SetParent(holder, false);
            return obj;
        }

        public GameObject GetNextObject()
        {
            if (passiveObjects.Count == 0)
            {
                return CreateObject();
            }

            var obj = passiveObjects[passiveObjects.Count - 1];
            passiveObjects.RemoveAt(passiveObjects.Count - 1);
            return obj;
        }
    }

    public List<Pool> pools;

    public static PoolManager Instance;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        for (int i = 0; i < pools.Count; i++)
        {
            pools[i].InitializePool(transform);
        }
    }

    /// <summary>
    /// The copy keeps its local position, rotation and scale under the new parent.
    /// </summary>
    public GameObject Spawn(string poolName, Transform parent)
    {
        var obj = GetObjectPool(poolName).GetNextObject();
        obj.transform.SetParent(parent, false);
        obj.SetActive(true);
        return obj;
    }

    /// <summary>
    /// The copy is placed at the root of the scene.
    /// </summary>
    public GameObject Spawn(string poolName, Vector3 position, Quaternion rotation)
    {
        var obj = GetObjectPool(poolName).GetNextObject();
        obj.transform.SetParent(null, false);
        obj.transform.position = position;
        obj.transform.rotation = rotation;
        obj.SetActive(true);
        return obj;
    }

    public void Despawn(string poolName, GameObject obj)
    {
        var pool = GetObjectPool(poolName);
        obj.SetActive(false);
        obj.transform.SetParent(pool.holder, false);
        // Despawning the same object twice keeps one entry.
        if (!pool.passiveObjects.Contains(obj))
        {
            pool.passiveObjects.Add(obj);
        }
    }

    public Pool GetObjectPool(string poolName)
    {
        return pools.Find(p => p.name == poolName);
    }
}
