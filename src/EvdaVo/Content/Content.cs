/*
 * Base ScriptableObject for content bound to a child of a parent GameObject: Setup stores the
 * parent, the child's name or path and an id, and Init then collects that child's direct children
 * into items. Process and Remove are empty hooks for subclasses.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvdaVo.Content
{
    public class Content : ScriptableObject
    {
        public GameObject parent;
        public List<Transform> items;
        public string field;
        public string contentId;

        public virtual void Setup(GameObject parentGO, string contentField, string contId)
        {
            parent = parentGO;
            field = contentField;
            contentId = contId;
        }

        public virtual void Init()
        {
            Transform container = parent.transform.Find(field);

            items = new List<Transform>();

            // A missing child leaves items as an empty list rather than null.
            if (container == null)
            {
                return;
            }
            
            for (int i = 0; i < container.childCount; i++)
            {
                items.Add(container.transform.GetChild(i));
            }
        }

        public virtual void Process()
        {
            
        }

        public virtual void Remove()
        {
            
        }
    }
}
