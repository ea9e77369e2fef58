// Stand-in for the Silverlight runtime (System.Windows.Media): how content fills its area.
namespace System.Windows.Media
{
    public enum Stretch
    {
        None,
        Fill,
        Uniform,
        UniformToFill
    }
}
