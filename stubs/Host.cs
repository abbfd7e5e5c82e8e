// Stands in for the game (its engine and mod loader), which is not here: only what the mod calls.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }
}

namespace Mohawk.SystemCore
{
    public sealed class UnityProfileScope : IDisposable
    {
        public UnityProfileScope(string zName) { }
        public void Dispose() { }
    }
}

namespace TenCrowns.AppCore
{
    public class ModSettings { }

    public class ModEntryPointAdapter
    {
        public virtual void Initialize(ModSettings modSettings) { }
        public virtual void Shutdown() { }
    }
}
