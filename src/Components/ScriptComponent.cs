/*
 * Pairs an NLua interpreter and a script path with a Lua function reference.
 */
using NLua;

namespace AndResistanceWasFutile.Components
{
    public class ScriptComponent : IComponent
    {
        public Lua Lua;
        public string ScriptPath;
        public LuaFunction UpdateFunction;
    }
}
