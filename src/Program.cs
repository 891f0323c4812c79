/*
 * Entry point that builds a 640 by 480 World, kept in a static field.
 */
using System;
using System.Windows.Forms;

namespace AndResistanceWasFutile
{
    static class Program
    {

        public static World w;

        [STAThread]
        public static void Main()
        {
            w = new World(640, 480);
        }
        
    }
}
