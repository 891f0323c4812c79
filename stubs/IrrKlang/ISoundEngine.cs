// Stand-in for the irrKlang sound engine, which is not served by any package registry: it plays
// nothing and writes the file it was asked to play to the console.
using System;

namespace IrrKlang
{
    public class ISoundEngine
    {
        public void Play2D(string soundFileName, bool playLooped)
        {
            Console.WriteLine("sound: " + soundFileName);
        }
    }
}
