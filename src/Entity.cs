/*
 * Entities are named handles whose components live in ComponentManager, and the methods here
 * forward lookups and registrations there with the entity as key.
 */
using System;
using System.Reflection;
using AndResistanceWasFutile.Components;
using AndResistanceWasFutile.Managers;
namespace AndResistanceWasFutile
{
    [Serializable]
    public class Entity
    {
        public string Name;
        public T GetComponent<T>() where T : IComponent
        {
            return ComponentManager.GetComponent<T>(this);
        }

        public void RegisterComponent(IComponent c)
        {
            ComponentManager.RegisterComponent(c,this);
        }

        /// <summary>
        /// Resolves the type name with Type.GetType, then builds GetComponent for it and invokes it
        /// by reflection. An unresolvable name gives null, which MakeGenericMethod rejects with an
        /// exception.
        /// </summary>
        public object GetGenComponent(string type)
        {
            Type genericClass=Type.GetType(type);
            MethodInfo BasicGetComponent = typeof(Entity).GetMethod("GetComponent");

            MethodInfo generic = BasicGetComponent.MakeGenericMethod(genericClass);

            return generic.Invoke(this, null);
        }
    }
}
