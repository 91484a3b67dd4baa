using System.Linq;
using System.Reflection;

namespace Garvaren.Management
{
    /// <summary>
    /// Tells which platform an on-board user interface executable was built for.
    /// </summary>
    public class AssemblyChecker
    {
        // Public key token of the .NET Compact Framework's mscorlib (Windows CE builds).
        private static readonly byte[] CompactFrameworkToken = { 0x96, 0x9d, 0xb8, 0x05, 0x3d, 0x33, 0x22, 0xac };

        /// <summary>
        /// False when the executable references the Compact Framework's mscorlib, true for a full
        /// framework (embedded XP) build.
        /// </summary>
        public bool DesignedForEmbeddedXP(string exePath)
        {
            foreach (AssemblyName reference in Assembly.ReflectionOnlyLoadFrom(exePath).GetReferencedAssemblies())
            {
                byte[] token = reference.GetPublicKeyToken();
                if (reference.Name == "mscorlib" && token != null && token.SequenceEqual(CompactFrameworkToken))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
