using System;
using System.Collections.Generic;

namespace AndResistanceWasFutile.Managers
{
    /// <summary>
    /// Holds Name-Entity and Tag-Entity mapping. Conforms to the In-Game entity and their logical identification "mapping".
    /// </summary>
    public static class TagManager
    {
        /// <summary>
        /// Entities queued for removal, handled by Flush so that lists are not changed while they
        /// are being iterated.
        /// </summary>
        public static List<Entity> RemoveThese = new List<Entity>();

        /// <summary>
        /// Names are unique; a later registration under a name already taken is ignored.
        /// </summary>
        private static readonly Dictionary<string, Entity> NameEntityMapping = new Dictionary<string, Entity>();
        private static readonly Dictionary<string, List<Entity>> TagEntityListMapping = new Dictionary<string, List<Entity>>();

        /// <summary>
        /// Creates Name-Entity mapping
        /// </summary>
        /// <param name="name">Name that is held by Entity e</param>
        /// <param name="e">Entity instance</param>
        public static void RegisterEntityName(string name, Entity e)
        {
            // The first entity registered keeps the name.
            if (!NameEntityMapping.ContainsKey(name))
                NameEntityMapping.Add(name, e);
        }

        /// <summary>
        /// Creates a new Tag-Entity mapping.
        /// </summary>
        /// <param name="tag">Tag string</param>
        /// <param name="e">Entity instance</param>
        public static void RegisterEntityTag(string tag, Entity e)
        {
            // Creates the tag list when first used, so every tag key has a non-null list.
            if (!TagEntityListMapping.ContainsKey(tag))
                TagEntityListMapping.Add(tag, new List<Entity>());
            // Keeps each entity at most once per tag.
            if (!(TagEntityListMapping[tag].Contains(e)))
                TagEntityListMapping[tag].Add(e);
        }

        /// <summary>
        /// Finds an entity from string using the Name-Entity mapping
        /// </summary>
        /// <param name="name">The entity name string.</param>
        /// <returns>Entity from its name string</returns>
        public static Entity GetEntityByName(string name)
        {
            // Throws KeyNotFoundException for an unknown name.
            return NameEntityMapping[name];
        }

        /// <summary>
        /// Finds all entities of tag using the Tag-Entity mapping.
        /// </summary>
        /// <param name="tag">The Tag.</param>
        /// <returns>List of every entity with that tag</returns>
        public static List<Entity> GetEntitiesByTag(string tag)
        {
            // An unknown tag gives a fresh empty list; a known tag gives the live list.
            return !TagEntityListMapping.ContainsKey(tag) ? new List<Entity>() : TagEntityListMapping[tag];
        }

        /// <summary>
        /// Clears name and tag mappings only; component data in ComponentManager stays in place.
        /// </summary>
        public static void RemoveEntity(Entity e)
        {
            // The name is skipped when null, since Dictionary.Remove throws on a null key.
            if(e.Name != null)
                NameEntityMapping.Remove(e.Name);
            foreach (var list in TagEntityListMapping.Values)
            {
                list.Remove(e);
            }
        }

        /// <summary>
        /// Defers removal until Flush, so this may be called during iteration over tag lists.
        /// </summary>
        public static void SafeRemoveEntity(Entity e)
        {
            RemoveThese.Add(e);
        }

        /// <summary>
        /// Same as the single-argument overload; tagName has no effect.
        /// </summary>
        public static void SafeRemoveEntity(Entity e, string tagName)
        {
            RemoveThese.Add(e);
        }

        /// <summary>
        /// Call between iterations, never inside a loop over tag lists.
        /// </summary>
        public static void Flush()
        {
            foreach (var e in RemoveThese)
            {
                RemoveEntity(e);
            }
            // Replaced after the loop rather than cleared during it, since changing RemoveThese
            // while enumerating it would throw.
            RemoveThese = new List<Entity>();
        }
    }
}
