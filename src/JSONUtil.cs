/*
 * Reads a resource embedded in an assembly and returns it as text. The resource is found by a name
 * made of the assembly name, a folder and a file name, joined with dots.
 */
namespace Torvonix.Core.PageObjects
{
    using System.IO;
    using System.Reflection;

    public class JSONUtil
    {
        #region Public Methods

        public static string GetJSONAsText(string filename, Assembly assembly = null, string folderInProject = "Mocks")
        {
            // With no assembly given, it uses the assembly of the method that called this one, so
            // the resource must be embedded there.
            var resourceAssembly = assembly ?? Assembly.GetCallingAssembly();
            // For example, assembly "Tests", folder "Mocks" and file "a.json" give the resource
            // name "Tests.Mocks.a.json".
            using (var stream = resourceAssembly.GetManifestResourceStream(
                $"{resourceAssembly.GetName().Name}.{folderInProject}.{filename}"))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        #endregion
    }
}
