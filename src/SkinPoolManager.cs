/*
 * Keeps one pool of pre-built, inactive head models per skin, keyed by the skin's UUID. Awake
 * builds a pool for each entry in GameManager's skin list, each holding 20 copies of that skin's
 * headModel under a shared parent object. Spawn takes an object out of the matching pool,
 * optionally reparents, positions and rotates it, then activates it. Despawn puts it back and
 * deactivates it. Pools never grow, so an emptied pool returns null until objects are despawned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SkinPoolManager : MonoBehaviour
{
    [System.Serializable]
    public class ObjectPool
    {
        [HideInInspector] public Dictionary<int, GameObject> passiveObjectsDictionary;
        [HideInInspector] public GameObject pool;
        [HideInInspector] public string poolName;

        GameObject tempObject;

        public ObjectPool()
        {

        }

        public void InitializePool(SkinController skinController)
        {
            passiveObjectsDictionary = new Dictionary<int, GameObject>();
            poolName = skinController.UUID;
            pool = new GameObject("[" + poolName + "]");
            pool.transform.SetParent(SkinPoolManager.Instance.poolParent.transform);
            for (int i = 0; i < 20; i++)
            {
                var obj = Instantiate(skinController.headModel);
                obj.SetActive(false);
                obj.transform.SetParent(pool.transform);
                // Objects are keyed by instance id, which is how Despawn avoids adding the same
                // object twice.
                passiveObjectsDictionary.Add(obj.GetInstanceID(), obj);
            }
        }

        public GameObject GetNextObject()
        {
            if (passiveObjectsDictionary.Count > 0)
            {
                // The dictionary's first enumerated entry is taken, so reuse order is whatever
                // order the dictionary yields.
                tempObject = passiveObjectsDictionary.Values.ElementAt(0);
                passiveObjectsDictionary.Remove(passiveObjectsDictionary.Keys.ElementAt(0));
                return tempObject;
            }
            else
            {
                Debug.LogError(string.Format("SkinPoolManager: {0} - passiveObjectsDictionary is empty.", poolName));
                return null;
            }
        }
    }

    List<ObjectPool> pools;

    public static SkinPoolManager Instance;

    GameObject poolParent;

    private void Awake()
    {
        // A second instance destroys itself and returns before building pools, leaving the first
        // as Instance.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        poolParent = new GameObject("[HeadModelsPool]");

        pools = new List<ObjectPool>();
        // GameManager.Instance must already exist with its skin list filled when this Awake runs.
        for (int i = 0; i < GameManager.Instance.skinsList.Count; i++)
        {
            pools.Add(new ObjectPool());
            pools[i].InitializePool(GameManager.Instance.skinsList[i]);
        }
    }

    public GameObject Spawn(string skinUUID, Transform parent = null)
    {
        // Null position and rotation leave the pooled object's current transform values untouched.
        return Spawn(skinUUID, null, null, parent);
    }

    public GameObject Spawn(string skinUUID, Vector3? position, Quaternion? rotation, Transform parent = null)
    {
        var pool = GetObjectPool(skinUUID);
        if (pool == null)
        {
            return null;
        }

        var obj = pool.GetNextObject();
        if (obj == null)
        {
            return null;
        }

        if (parent != null)
        {
            obj.transform.SetParent(parent);
        }

        if (position != null)
        {
            obj.transform.position = position.Value;
        }

        if (rotation != null)
        {
            obj.transform.rotation = rotation.Value;
        }

        obj.SetActive(true);
        return obj;
    }

    public GameObject Spawn(string skinUUID, Vector3 minVector, Vector3 maxVector, Quaternion rotation)
    {
        // Each axis is drawn independently between the two vectors, e.g. min (0,0,0) and max
        // (2,0,4) can give (1.3,0,3.1).
        var randomX = UnityEngine.Random.Range(minVector.x, maxVector.x);
        var randomY = UnityEngine.Random.Range(minVector.y, maxVector.y);
        var randomZ = UnityEngine.Random.Range(minVector.z, maxVector.z);
        var randomPosition = new Vector3(randomX, randomY, randomZ);

        return Spawn(skinUUID, randomPosition, rotation, null);
    }

    public void Despawn(string skinUUID, GameObject obj)
    {
        var pool = GetObjectPool(skinUUID);
        // Reparenting happens before the duplicate check, so despawning an object that is already
        // pooled just reparents and deactivates it.
        obj.transform.SetParent(pool.pool.transform);
        if (!pool.passiveObjectsDictionary.ContainsKey(obj.GetInstanceID()))
        {
            pool.passiveObjectsDictionary.Add(obj.GetInstanceID(), obj);
        }
        obj.SetActive(false);
    }

    public ObjectPool GetObjectPool(string skinUUID)
    {
        for (int i = 0; i < pools.Count; i++)
        {
            // Linear search by UUID; with no match the Spawn overloads return null.
            if (pools[i].poolName.Equals(skinUUID))
            {
                return pools[i];
            }
        }

        return null;
    }
}
