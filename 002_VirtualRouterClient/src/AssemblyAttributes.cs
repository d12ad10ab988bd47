using System.Reflection;

namespace VirtualRouterClient
{
    /// <summary>
    /// The product, version and copyright of this program, read from its assembly, for the About box.
    /// </summary>
    static class AssemblyAttributes
    {
        public static string AssemblyProduct
        {
            get { return ((AssemblyProductAttribute)Assembly.GetExecutingAssembly().GetCustomAttribute(typeof(AssemblyProductAttribute))).Product; }
        }

        public static string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public static string AssemblyCopyright
        {
            get { return ((AssemblyCopyrightAttribute)Assembly.GetExecutingAssembly().GetCustomAttribute(typeof(AssemblyCopyrightAttribute))).Copyright; }
        }
    }
}
