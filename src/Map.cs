/*
 * Holds a level as an array of layers and reads or writes it as XML, building a new XmlSerializer
 * for Map on each Load or Save call.
 */
using System.IO;
using System.Xml.Serialization;
using AndResistanceWasFutile.Graphics;

namespace AndResistanceWasFutile
{
    [System.Serializable]
    public class Map
    {
        public Layer[] Layers;

        public static Map Load(string path)
        {
            using (FileStream f = File.OpenRead(path))
            {
                var m = new XmlSerializer(typeof(Map));
                return (Map)m.Deserialize(f);
            }
        }

        public void Save(string path)
        {
            // File.Create overwrites any existing file at path.
            using (FileStream f = File.Create(path))
            {
                var m = new XmlSerializer(typeof(Map));
                m.Serialize(f, this);
            }
        }
    }
}
