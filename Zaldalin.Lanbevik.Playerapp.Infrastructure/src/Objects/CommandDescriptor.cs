using System.Xml.Linq;

namespace Zaldalin.Lanbevik.Playerapp.Infrastructure.Objects
{
    /// <summary>
    /// A command from the portal page or a command file: its kind (the root element's name) and
    /// its data.
    /// </summary>
    public class CommandDescriptor
    {
        public string Name { get; set; }
        public XElement Data { get; set; }
    }
}
