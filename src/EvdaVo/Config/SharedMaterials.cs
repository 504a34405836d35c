using System.Collections.Generic;
using UnityEngine;

namespace EvdaVo
{
    /// <summary>
    /// One material per content category and id, so every surface showing the same id shares one
    /// texture.
    /// </summary>
    public class SharedMaterials : MonoBehaviour
    {
        [SerializeField] public Material visualsMaterial;
        [SerializeField] public Material hologramsMaterial;

        Dictionary<string, Material> _materials = new Dictionary<string, Material>();

        #region Singleton
        static SharedMaterials _instance;

        public static SharedMaterials Instance
        {
            get { return _instance; }
        }

        void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }
        #endregion

        /// <summary>
        /// Made on first request from hologramsMaterial for "greenScreen" and from visualsMaterial
        /// for the other categories; later requests give the same instance.
        /// </summary>
        public Material GetMaterial(string category, string id)
        {
            string key = category + "_" + id;
            if (!_materials.TryGetValue(key, out Material material))
            {
                material = new Material(category == "greenScreen" ? hologramsMaterial : visualsMaterial);
                material.name = key;
                _materials[key] = material;
            }
            return material;
        }
    }
}
