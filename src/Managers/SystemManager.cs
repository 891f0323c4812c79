using System;
using System.Collections.Generic;
using AndResistanceWasFutile.Systems;

namespace AndResistanceWasFutile.Managers
{
    /// <summary>
    /// Static manager of all ISystem variants.
    /// </summary>
    public static class SystemManager
    {
        /// <summary>
        /// At most one system per concrete type.
        /// </summary>
        private static readonly Dictionary<Type, ISystem> Systems = new Dictionary<Type, ISystem>();

        /// <summary>
        /// Maps new system to type Type.
        /// </summary>
        /// <param name="s">ISystem instance.</param>
        public static void RegisterSystem(ISystem s)
        {
            // The indexer assignment below already adds or replaces, so a later registration of
            // the same type replaces the earlier instance.
            if(!Systems.ContainsKey(s.GetType()))
                Systems.Add(s.GetType(), s);
            Systems[s.GetType()] = s;
        }

        /// <summary>
        /// Retrieve ISystem instance from Systems mapping.
        /// </summary>
        /// <typeparam name="T">Type mapping of ISystem.</typeparam>
        /// <returns>ISystem instance.</returns>
        public static T GetSystem<T>() where T : ISystem
        {
            // Throws KeyNotFoundException if no system of type T was registered.
            return (T) Systems[typeof(T)];
        }

    }
}
