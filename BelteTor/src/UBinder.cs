using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace BelteTor
{
    /// <summary>
    /// Resolves the types of serialized profiles and devices. The product assemblies are loaded
    /// with Assembly.LoadFrom (DeviceBase.ScanDevice), which BinaryFormatter's own lookup does not
    /// see, so their types are looked up among the loaded assemblies and then in
    /// DeviceBase.ProductDllPaths, by simple name, so data written by another build of a product
    /// still loads.
    /// </summary>
    public class UBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // The resolver is also used for the assemblies named inside generic arguments.
            return Type.GetType(string.Format("{0}, {1}", typeName, assemblyName), ResolveAssembly, null, true);
        }

        private static Assembly ResolveAssembly(AssemblyName name)
        {
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => string.Equals(a.GetName().Name, name.Name, StringComparison.OrdinalIgnoreCase));
            if (loaded != null)
            {
                return loaded;
            }

            if (DeviceBase.ProductDllPaths != null)
            {
                foreach (string path in DeviceBase.ProductDllPaths)
                {
                    if (string.Equals(Path.GetFileNameWithoutExtension(path), name.Name, StringComparison.OrdinalIgnoreCase) && File.Exists(path))
                    {
                        return Assembly.LoadFrom(path);
                    }
                }
            }
            return Assembly.Load(name);
        }
    }
}
