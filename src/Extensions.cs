/*
 * Adds a DeepClone extension that copies an object graph by binary-serializing it into a memory
 * stream and reading it back, so every reachable type must be serializable.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using AndResistanceWasFutile.Components;

namespace AndResistanceWasFutile
{
    public static class Extensions
    {
        public static T DeepClone<T>(this T obj)
        {
            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, obj);
                // Serialize leaves the stream at its end; rewinding lets Deserialize start from
                // the first byte.
                ms.Position = 0;

                return (T)formatter.Deserialize(ms);
            }
        }
    }
}
