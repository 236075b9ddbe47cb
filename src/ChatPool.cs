/*
 * Keeps one reusable pool of chat-line objects per kind of line, so lines can be shown and hidden
 * without being created and destroyed each time. Awake builds the six static pools from this
 * component's prefabs, so the pools are null until a ChatPool has woken, and a second ChatPool
 * would replace them. A pool hands out the first inactive object it made or instantiates a new
 * one, and takes objects back by deactivating them. Nothing is destroyed, so each pool grows to
 * the most lines of its kind shown at once.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The chat's item pools, one per kind of line, filled from this object's prefabs.
/// </summary>
public class ChatPool : MonoBehaviour
{
    /// <summary>
    /// Holds every object made from one prefab and reads whether an object is free from its active
    /// flag, so deactivating a pooled object anywhere returns it to the pool.
    /// </summary>
    public class Pool
    {
        private GameObject prefab;
        private List<GameObject> objects = new List<GameObject>();

        public Pool(GameObject prefab)
        {
            this.prefab = prefab;
        }

        // An idle item, or a new one, active and last under the grid.
        public GameObject GetPooledObject(Transform parent)
        {
            // Objects are searched in creation order; for example, with three made and only the
            // second hidden, the second is handed out again.
            GameObject ob = objects.Find(x => !x.activeSelf);
            if (ob == null)
            {
                ob = Instantiate(prefab);
                objects.Add(ob);
            }

            // Passing false keeps the prefab's local position, rotation and scale instead of its
            // world ones.
            ob.transform.SetParent(parent, false);
            ob.transform.SetAsLastSibling();
            ob.SetActive(true);
            return ob;
        }

        // Items of other pools are left alone.
        public void UnUse(GameObject ob)
        {
            if (objects.Contains(ob))
            {
                ob.SetActive(false);
            }
        }

        /// <summary>
        /// Frees every object this pool made at once; each stays under its last parent until it is
        /// handed out again.
        /// </summary>
        public void UnUseAll()
        {
            for (int i = 0; i < objects.Count; i++)
            {
                objects[i].SetActive(false);
            }
        }
    }

    public static Pool myChats;
    public static Pool normalChats;
    public static Pool helpRequests;
    public static Pool joinRequests;
    public static Pool legionMatches;
    public static Pool memberMovements;

    [Header("Chat Pool")]
    [SerializeField] private GameObject myChat;
    [SerializeField] private GameObject normalChat;
    [SerializeField] private GameObject helpRequest;
    [SerializeField] private GameObject joinRequest;
    [SerializeField] private GameObject legionMatch;
    [SerializeField] private GameObject memberMovement;

    void Awake()
    {
        myChats = new Pool(myChat);
        normalChats = new Pool(normalChat);
        helpRequests = new Pool(helpRequest);
        joinRequests = new Pool(joinRequest);
        legionMatches = new Pool(legionMatch);
        memberMovements = new Pool(memberMovement);
    }
}
