/*
 * Loads the shipped map and checks its shape: ten layers whose image files exist, at least three
 * sprites on layer 3, some on layer 4 and one to twelve spawn areas on layer 5. Saving, loading
 * and saving again must give identical text.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace AndResistanceWasFutile.Tests
{
    public class MapTests
    {
        [Fact]
        public void TheMapLoadsWithItsTenLayersAndSavedAndLoadedAgainIsTheSame()
        {
            var map = Map.Load(Path.Combine(Application.StartupPath, "escape.xml"));
            Assert.Equal(10, map.Layers.Length);
            Assert.All(map.Layers, layer => Assert.True(File.Exists(layer.Path)));
            Assert.True(map.Layers[3].Sprites.Count >= 3);
            Assert.NotEmpty(map.Layers[4].Sprites);
            Assert.InRange(map.Layers[5].Sprites.Count, 1, 12);
            // Every spawn area must span y -260 with at least one unit to spare at each end.
            Assert.All(map.Layers[5].Sprites, spawn => Assert.InRange(-260, spawn.Position.Y + 1, spawn.Position.Y + spawn.Size.Y - 1));

            string first = Path.GetTempFileName(), second = Path.GetTempFileName();
            map.Save(first);
            Map.Load(first).Save(second);
            Assert.Equal(File.ReadAllText(first), File.ReadAllText(second));
        }
    }
}
