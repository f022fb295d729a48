using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Galmenix.AppearanceOffsets.Tests
{
    /// <summary>
    /// Runs each test in a load context of its own, as a fresh start of the game: the plugin's
    /// statics (Mod.Instance, the soft dependency checks, Harmony's patch, OnOffsetsChanged), the
    /// engine's and the game's are new for it. xunit and Harmony are shared: Harmony's generated
    /// code only works from the default context.
    /// </summary>
    internal sealed class Sandbox : AssemblyLoadContext
    {
        private static readonly string folder = Path.GetDirectoryName(typeof(Sandbox).Assembly.Location);

        protected override Assembly Load(AssemblyName name)
        {
            string path = Path.Combine(folder, name.Name + ".dll");
            bool shared = name.Name.StartsWith("xunit") || name.Name == "0Harmony";
            return shared || !File.Exists(path) ? null : LoadFromAssemblyPath(path);
        }

        /// <summary>
        /// Outside a sandbox: runs the calling test in a new one and returns true. Inside: false.
        /// </summary>
        public static bool Enter(object test, [CallerMemberName] string method = null)
        {
            if (GetLoadContext(typeof(Sandbox).Assembly) != Default)
            {
                return false;
            }
            Type type = new Sandbox().LoadFromAssemblyPath(typeof(Sandbox).Assembly.Location).GetType(test.GetType().FullName);
            try
            {
                type.GetMethod(method).Invoke(Activator.CreateInstance(type), null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
            return true;
        }
    }
}
