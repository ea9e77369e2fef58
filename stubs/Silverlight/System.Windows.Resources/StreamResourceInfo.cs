// Stand-in for the Silverlight runtime (System.Windows.Resources): a resource stream and the lookup of
// files embedded in the application's assemblies.
using System.IO;
using System.Linq;
using System.Reflection;

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream, string contentType)
        {
            Stream = stream;
            ContentType = contentType;
        }

        public Stream Stream { get; private set; }

        public string ContentType { get; private set; }
    }

    /// <summary>
    /// Finds an embedded file by "/Assembly;component/folder/file" or by a path relative to the given assembly.
    /// The projects embed their files with the path as the resource name ("folder/file").
    /// </summary>
    internal static class ResourceLocator
    {
        internal static Stream Open(Uri uri, Assembly relativeTo)
        {
            string path = uri.IsAbsoluteUri ? uri.AbsolutePath : uri.OriginalString;
            Assembly assembly = relativeTo;
            int component = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (component >= 0)
            {
                string name = path.Substring(0, component).TrimStart('/');
                assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.Load(name);
                path = path.Substring(component + ";component/".Length);
            }
            if (assembly == null)
            {
                return null;
            }
            path = path.TrimStart('/').Replace('\\', '/');
            string resource = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, path, StringComparison.OrdinalIgnoreCase));
            return resource == null ? null : assembly.GetManifestResourceStream(resource);
        }
    }
}
