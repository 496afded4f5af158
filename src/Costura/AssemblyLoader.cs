/*
 * Resolves assemblies embedded as resources in this one. Attach hooks ResolveAssembly into
 * AppDomain.AssemblyResolve when the module initializes. Each failed load then checks a cache of
 * names already missed, returns an already loaded assembly with the same name and culture, or
 * reads the matching resource, decompressing it if needed, and loads it with its symbols when
 * present. The name maps are filled once in the static constructor and only read afterwards, while
 * nullCache is shared and guarded by nullCacheLock.
 */
namespace Costura
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Compression;
    using System.Reflection;
    using System.Threading;

    static class AssemblyLoader
    {
        /// <summary>
        /// ResolveAssembly may run on several threads at once, so every read and write of nullCache
        /// takes this lock.
        /// </summary>
        static object nullCacheLock = new object();
        /// <summary>
        /// Keyed by the full requested display name. Only the presence of a key matters, and it
        /// marks a name already searched without success.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Keys are lowercase simple names, prefixed with the culture name for satellite
        /// assemblies. Values are manifest resource names.
        /// </summary>
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Holds only the assemblies that ship symbols, so a lookup miss here just means loading
        /// without symbols.
        /// </summary>
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        /// <summary>
        /// Keys must match what ReadFromEmbeddedResources builds. A request for
        /// "System.Net.Http.resources" with culture "es" becomes "es.system.net.http.resources".
        /// </summary>
        static AssemblyLoader()
        {
            assemblyNames.Add("advanced.tcp.bultos", "costura.advanced.tcp.bultos.dll.compressed");
            symbolNames.Add("advanced.tcp.bultos", "costura.advanced.tcp.bultos.pdb.compressed");
            assemblyNames.Add("advanced.tcp.lib", "costura.advanced.tcp.lib.dll.compressed");
            symbolNames.Add("advanced.tcp.lib", "costura.advanced.tcp.lib.pdb.compressed");
            assemblyNames.Add("advanced.tcp.subcuenta", "costura.advanced.tcp.subcuenta.dll.compressed");
            symbolNames.Add("advanced.tcp.subcuenta", "costura.advanced.tcp.subcuenta.pdb.compressed");
            assemblyNames.Add("alpha.utilidades.general", "costura.alpha.utilidades.general.dll.compressed");
            assemblyNames.Add("alpha.utilidades.general.entidades", "costura.alpha.utilidades.general.entidades.dll.compressed");
            assemblyNames.Add("alpha.utilidadescalnonix.generallib", "costura.alpha.utilidadescalnonix.generallib.dll.compressed");
            symbolNames.Add("alpha.utilidadescalnonix.generallib", "costura.alpha.utilidadescalnonix.generallib.pdb.compressed");
            assemblyNames.Add("autoitx3.assembly", "costura.autoitx3.assembly.dll.compressed");
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            assemblyNames.Add("damnet", "costura.damnet.dll.compressed");
            assemblyNames.Add("dapper", "costura.dapper.dll.compressed");
            assemblyNames.Add("dotnetzip", "costura.dotnetzip.dll.compressed");
            symbolNames.Add("dotnetzip", "costura.dotnetzip.pdb.compressed");
            assemblyNames.Add("es.system.net.http.resources", "costura.es.system.net.http.resources.dll.compressed");
            assemblyNames.Add("exceldatareader", "costura.exceldatareader.dll.compressed");
            assemblyNames.Add("generalutil", "costura.generalutil.dll.compressed");
            assemblyNames.Add("icsharpcode.sharpziplib", "costura.icsharpcode.sharpziplib.dll.compressed");
            assemblyNames.Add("log4net", "costura.log4net.dll.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("npoi", "costura.npoi.dll.compressed");
            assemblyNames.Add("npoi.ooxml", "costura.npoi.ooxml.dll.compressed");
            assemblyNames.Add("npoi.openxml4net", "costura.npoi.openxml4net.dll.compressed");
            assemblyNames.Add("npoi.openxmlformats", "costura.npoi.openxmlformats.dll.compressed");
            assemblyNames.Add("sharpcompress", "costura.sharpcompress.dll.compressed");
            assemblyNames.Add("system.net.http", "costura.system.net.http.dll.compressed");
        }

        /// <summary>
        /// A null culture maps to "", the same as an invariant culture name, so neutral assemblies
        /// compare equal.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }

            return culture.Name;
        }

        /// <summary>
        /// Compares only the simple name and culture, ignoring version and public key, so any
        /// loaded version with that name is returned.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();
                if (String.Equals(assemblyName.Name, name.Name, StringComparison.InvariantCultureIgnoreCase) &&
                    String.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.InvariantCultureIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Copies in 81920-byte chunks until Read returns 0, which marks the end of the source.
        /// </summary>
        static void CopyTo(Stream source, Stream destination)
        {
            byte[] buffer = new byte[81920];
            int read;

            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Resources ending in ".compressed" are deflate-decompressed into memory and rewound to
        /// position 0. The using blocks dispose the resource and deflate streams, but the returned
        /// MemoryStream stays open.
        /// </summary>
        static Stream LoadStream(string fullName)
        {
            var currentAssembly = Assembly.GetExecutingAssembly();

            if (fullName.EndsWith(".compressed"))
            {
                using (var stream = currentAssembly.GetManifestResourceStream(fullName))
                using (var compressStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(compressStream, memStream);
                    memStream.Position = 0;

                    return memStream;
                }
            }

            return currentAssembly.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// Returns null when the name has no mapping, which tells callers the resource is not
        /// embedded.
        /// </summary>
        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            string resourceName;
            if (resourceNames.TryGetValue(name, out resourceName))
            {
                return LoadStream(resourceName);
            }

            return null;
        }

        /// <summary>
        /// Sizes the buffer from stream.Length, so the stream must report its length, as the
        /// MemoryStream or manifest stream from LoadStream does.
        /// </summary>
        static byte[] ReadStream(Stream stream)
        {
            byte[] buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            var fullName = requestedAssemblyName.Name.ToLowerInvariant();

            // Culture-neutral requests keep the bare lowercase name. Otherwise the culture name is
            // prepended.
            if (requestedAssemblyName.CultureInfo != null && !String.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                fullName = requestedAssemblyName.CultureInfo.Name + "." + fullName;
            }

            byte[] assemblyBytes;
            using (var assemblyStream = LoadStream(assemblyNames, fullName))
            {
                if (assemblyStream == null)
                {
                    return null;
                }

                assemblyBytes = ReadStream(assemblyStream);
            }

            using (var symbolsStream = LoadStream(symbolNames, fullName))
            {
                if (symbolsStream != null)
                {
                    var symbolsBytes = ReadStream(symbolsStream);
                    return Assembly.Load(assemblyBytes, symbolsBytes);
                }
            }

            return Assembly.Load(assemblyBytes);
        }

        /// <summary>
        /// Checks run in order: the negative cache, then the loaded assemblies, then the embedded
        /// resources. A miss is recorded so later requests with the same name return null at the
        /// top.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }

            var name = new AssemblyName(e.Name);

            var existingAssembly = ReadExistingAssembly(name);
            if (existingAssembly != null)
            {
                return existingAssembly;
            }

            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, name);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    nullCache[e.Name] = true;
                }

                // Retargetable references that are not embedded are passed back to Assembly.Load
                // by name instead of returning null.
                if ((name.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    // This is needed to load retargetable assemblies
                    return Assembly.Load(name);
                }
            }

            return assembly;
        }

        /// <summary>
        /// Set to 1 on the first Attach and never reset.
        /// </summary>
        static int isAttached;

        /// <summary>
        /// Runs when the module initializes, before other code in it. The Interlocked.Exchange
        /// check adds the handler only once, even if Attach is called again or concurrently.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        public static void Attach()
        {
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }

            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
