namespace AndResistanceWasFutile.Managers
{
    using System.Collections.Generic;
    using System.Linq;

    using AndResistanceWasFutile.Components;

    /// <summary>
    /// Component and entity mapping.
    /// </summary>
    public static class ComponentManager
    {
        /// <summary>
        /// Per-entity lookup, keyed by concrete component type, so each entity holds at most one
        /// component per type.
        /// </summary>
        private static readonly Dictionary<Entity, Dictionary<System.Type, IComponent>> ComponentsOnEntity =
            new Dictionary<Entity, Dictionary<System.Type, IComponent>>();

        /// <summary>
        /// Reverse index from component type to entities; RemoveComponent keeps it in step with
        /// ComponentsOnEntity.
        /// </summary>
        private static readonly Dictionary<System.Type, List<Entity>> EntitiesWithComponent =
            new Dictionary<System.Type, List<Entity>>();

        /// <summary>
        /// Every component ever registered per type; nothing here removes entries, so removed
        /// components stay listed.
        /// </summary>
        private static readonly Dictionary<System.Type, List<IComponent>> ComponentsWithType =
            new Dictionary<System.Type, List<IComponent>>();

        /// <summary>
        /// Entity and component mapping, if the mapping does not exists it will create it.
        /// </summary>
        /// <param name="c">The component instance.</param>
        /// <param name="e">The entity instance.</param>
        public static void RegisterComponent(IComponent c, Entity e)
        {
            // A second component of the same type is ignored here; use SetComponent to replace
            // one.
            if (!ComponentsOnEntity.ContainsKey(e))
                ComponentsOnEntity.Add(e, new Dictionary<System.Type, IComponent> { { c.GetType(), c } });
            else if(!ComponentsOnEntity[e].ContainsKey(c.GetType()))
               ComponentsOnEntity[e].Add(c.GetType(), c);

            // Keys use c.GetType(), so a subclass instance is indexed under the subclass, not
            // under its base type.
            if (!EntitiesWithComponent.ContainsKey(c.GetType()))
                EntitiesWithComponent.Add(c.GetType(), new List<Entity>{e});
            else if(!EntitiesWithComponent[c.GetType()].Contains(e))
                EntitiesWithComponent[c.GetType()].Add(e);

            if (!ComponentsWithType.ContainsKey(c.GetType()))
                ComponentsWithType.Add(c.GetType(), new List<IComponent>{c});
            else if(!ComponentsWithType[c.GetType()].Contains(c))
                ComponentsWithType[c.GetType()].Add(c);
        }

        /// <summary>
        /// Retrieve a list of all active entities with a specific component type.
        /// </summary>
        /// <typeparam name="T">The component type.</typeparam>
        /// <returns>List of all active entities with a specific component type.</returns>
        public static List<Entity> GetEntities<T>() where T : IComponent
        {
            // Throws KeyNotFoundException if no component of type T was ever registered, and
            // returns the live list, not a copy.
            return EntitiesWithComponent[typeof(T)];
        }

        /// <summary>
        /// Gets the component of type T on entity with id e.
        /// </summary>
        /// <typeparam name="T">Component type.</typeparam>
        /// <param name="e">Entity of type Entity.</param>
        /// <returns>Component instance.</returns>
        public static T GetComponent<T>(Entity e) where T : IComponent
        {
            // Throws if the entity or its component of type T is absent.
            return (T)ComponentsOnEntity[e][typeof(T)];
        }

        /// <summary>
        /// Get component instance by type from entity searched using a string ID from TagManager.
        /// </summary>
        /// <typeparam name="T">Component type.</typeparam>
        /// <param name="entityName">Entity name string.</param>
        /// <returns>Component instance.</returns>
        public static T GetComponent<T>(string entityName) where T : IComponent
        {
            // Throws if the name is unknown to TagManager or the entity lacks a component of type
            // T.
            return (T)ComponentsOnEntity[TagManager.GetEntityByName(entityName)][typeof(T)];
        }

        /// <summary>
        /// Retrieve a list of all the components on a specific entity.
        /// </summary>
        /// <param name="e">Entity.</param>
        /// <returns>Components on a specific entity.</returns>
        public static List<IComponent> GetComponentsOnEntity(Entity e)
        {
            // Returns a new list, so callers may change it without altering the entity.
            return ComponentsOnEntity[e].Values.ToList();
        }

        /// <summary>
        /// Get components of type T, cast to T.
        /// </summary>
        /// <typeparam name="T">Component type.</typeparam>
        /// <returns>IEnumerable of components cast to type T.</returns>
        public static IEnumerable<T> GetComponents<T>() where T : IComponent
        {
            // Lazy cast over the live list, and it includes components from removed entities.
            return ComponentsWithType[typeof(T)].Cast<T>();
        }

        /// <summary>
        /// Set component instance on specified entity.
        /// </summary>
        /// <param name="e">Entity instance.</param>
        /// <param name="c">Component instance.</param>
        public static void SetComponent(Entity e, IComponent c)
        {
            // Replaces or adds in the per-entity map, then lists the component in the type indexes
            // so that GetEntities and GetComponents see a newly added type.
            ComponentsOnEntity[e][c.GetType()] = c;
            RegisterComponent(c, e);
        }

        /// <summary>
        /// Remove component of type T from entity.
        /// </summary>
        /// <typeparam name="T">Component type.</typeparam>
        /// <param name="e">Entity instance.</param>
        public static void RemoveComponent<T>(Entity e) where T : IComponent
        {
            // Throws if the entity was never registered; ComponentsWithType keeps the component.
            ComponentsOnEntity[e].Remove(typeof(T));
            EntitiesWithComponent[typeof(T)].Remove(e);
        }
    }
}
