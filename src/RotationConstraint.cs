/*
 * Each frame turns every listed transform to face lookAt, keeping only the yaw so items stay
 * upright. The public list starts empty in the singleton's Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class RotationConstraint : MonoBehaviour
{
    [SerializeField]
    public Transform lookAt;

    public static RotationConstraint Instance { get; private set; }
    public List<Transform> itemsToLookAt;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            itemsToLookAt = new List<Transform>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (itemsToLookAt.Count > 0 && lookAt != null)
        {
            foreach (var item in itemsToLookAt)
            {
                if (item == null)
                {
                    // Removes one destroyed entry per frame and skips the rest of that frame.
                    // Returning here stops the foreach from moving on over the changed list.
                    itemsToLookAt.Remove(item);
                    return;
                }

                item.transform.LookAt(lookAt);
                Vector3 rot = item.rotation.eulerAngles;
                rot = new Vector3(0f, rot.y, 0f);
                item.transform.rotation = Quaternion.Euler(rot);
            }
        }
    }
}
