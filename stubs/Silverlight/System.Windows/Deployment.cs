// Stand-in for the Silverlight runtime (System.Windows): the deployment (its dispatcher) and assembly
// parts loaded from a stream, as a XAP's assemblies are.
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Windows.Threading;

namespace System.Windows
{
    public sealed class Deployment : DependencyObject
    {
        private static readonly Deployment _current = new Deployment();

        public static Deployment Current
        {
            get { return _current; }
        }
    }

    public sealed class AssemblyPart : DependencyObject
    {
        public string Source { get; set; }

        public Assembly Load(Stream assemblyStream)
        {
            return AssemblyLoadContext.Default.LoadFromStream(assemblyStream);
        }
    }
}
