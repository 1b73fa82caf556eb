// Stand-in for the R2API library (R2API, R2API.ContentManagement): prefab clones, language tokens
// and content registration, which keeps what it gets. Not the real library.
using System;
using System.Collections.Generic;
using R2API.ContentManagement;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace R2API
{
    public static class PrefabAPI
    {
        /// <summary>A copy that is a prefab: it and what is added under it get no life-cycle calls.</summary>
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            GameObject clone = Host.Clone(g, null, true);
            clone.name = nameToSet;
            return clone;
        }
    }

    public static class LanguageAPI
    {
        public static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        public static void Add(string key, string value) => tokens[key] = value;
    }

    public static class ContentAddition
    {
        public static bool AddBody(GameObject bodyPrefab) => Keep(AddedContent.bodies, bodyPrefab);
        public static bool AddSurvivorDef(SurvivorDef survivorDef) => Keep(AddedContent.survivors, survivorDef);
        public static bool AddSkillDef(SkillDef skillDef) => Keep(AddedContent.skillDefs, skillDef);
        public static bool AddSkillFamily(SkillFamily skillFamily) => Keep(AddedContent.skillFamilies, skillFamily);
        public static bool AddBuffDef(BuffDef buffDef) => Keep(AddedContent.buffDefs, buffDef);
        public static bool AddNetworkSoundEventDef(NetworkSoundEventDef networkSoundEventDef) => Keep(AddedContent.soundDefs, networkSoundEventDef);
        public static Type AddEntityState(Type entityStateType, out bool wasAdded)
        {
            wasAdded = Keep(AddedContent.entityStates, entityStateType);
            return entityStateType;
        }

        /// <summary>
        /// This accepts every item, duplicates included, and always reports success, while R2API
        /// checks content before adding it and can return false.
        /// </summary>
        static bool Keep<T>(List<T> list, T item)
        {
            list.Add(item);
            return true;
        }
    }
}

namespace R2API.ContentManagement
{
    /// <summary>What the plugins added, in order.</summary>
    public static class AddedContent
    {
        public static readonly List<GameObject> bodies = new List<GameObject>();
        public static readonly List<SurvivorDef> survivors = new List<SurvivorDef>();
        public static readonly List<SkillDef> skillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> skillFamilies = new List<SkillFamily>();
        public static readonly List<BuffDef> buffDefs = new List<BuffDef>();
        public static readonly List<NetworkSoundEventDef> soundDefs = new List<NetworkSoundEventDef>();
        public static readonly List<Type> entityStates = new List<Type>();
    }
}
