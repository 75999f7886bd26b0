/*
 * Resolves assemblies the runtime cannot find by loading them from this assembly's manifest
 * resources, and writes out native library resources picked by process bitness. Building the
 * singleton attaches an AssemblyResolve handler and fills two maps from a key to a resource
 * suffix, one for 32-bit and one for 64-bit processes. GetUnmanagedLibraryResourcePath picks the
 * map by Environment.Is64BitProcess and prefixes an assembly's short name; both the handler and
 * DumpUnmanagedLibraryResource go through it. The handler falls back to a default resource name,
 * and Load caches each result per resource name under the lock that also guards creation of the
 * singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;

namespace Caldafen.Bigbox.Utils.Fu
{
    internal class EmbeddedAssembler
    {
        /// <summary>
        /// Key to resource suffix for 32-bit processes. Each suffix starts with a dot so it can be
        /// appended straight to an assembly's short name.
        /// </summary>
        private readonly Dictionary<String, String> LIB32 = new Dictionary<String, String>();
        /// <summary>
        /// Same keys as LIB32, with the suffixes for 64-bit processes.
        /// </summary>
        private readonly Dictionary<String, String> LIB64 = new Dictionary<String, String>();

        /// <summary>
        /// Assemblies already loaded, by the resource they came from, so a name resolved again gets
        /// the same assembly.
        /// </summary>
        private readonly Dictionary<String, Assembly> loadedAssemblies = new Dictionary<String, Assembly>();

        private EmbeddedAssembler()
        {
            AttachHandlerForEmbeddedLibraries();

            // Every key goes into both maps, so a lookup succeeds in either bitness. The resolve
            // handler looks up the requested assembly's short name here, so a key that equals such
            // a name also maps that assembly to its per-bitness resource.
            LIB32["Ghostscript"] = ".Resources.Libraries.Unmanaged.gsdll#32bit-9.2.0.dll";
            LIB64["Ghostscript"] = ".Resources.Libraries.Unmanaged.gsdll#64bit-9.2.0.dll";
            LIB32["Meta.Vlc"] = ".Resources.Libraries.Unmanaged.Meta.Vlc#32bit-16.5.1.dll";
            LIB64["Meta.Vlc"] = ".Resources.Libraries.Unmanaged.Meta.Vlc#64bit-16.5.1.dll";
            LIB32["Meta.Vlc.Wpf"] = ".Resources.Libraries.Unmanaged.Meta.Vlc.Wpf#32bit-16.5.1.dll";
            LIB64["Meta.Vlc.Wpf"] = ".Resources.Libraries.Unmanaged.Meta.Vlc.Wpf#64bit-16.5.1.dll";
            LIB32["SlimDX"] = ".Resources.Libraries.Unmanaged.SlimDX#32bit-Jan2012.dll";
            LIB64["SlimDX"] = ".Resources.Libraries.Unmanaged.SlimDX#64bit-Jan2012.dll";
            LIB32["VlcLibs"] = ".Resources.Libraries.Unmanaged.VlcLibs#32bit-2.2.6.zip";
            LIB64["VlcLibs"] = ".Resources.Libraries.Unmanaged.VlcLibs#64bit-2.2.6.zip";
        }

        /// <summary>
        /// Created on first use under SINGLETON_LOCK, so the constructor and its handler
        /// registration run once. Load takes the same lock.
        /// </summary>
        public static EmbeddedAssembler Instance
        {
            get
            {
                lock (SINGLETON_LOCK)
                {
                    if (INSTANCE == null)
                    {
                        INSTANCE = new EmbeddedAssembler();
                    }
                }
                return INSTANCE;
            }
        }    // Instance

        /// <summary>
        /// Returns a file path, a directory for zip resources, or null when the key is unknown or
        /// no such resource exists. With the assembly at C:\App\X.dll and a key K whose suffix ends
        /// in .zip, the archive is written to C:\App\X.dllK.zip and extracted into C:\App\X.dll-K.
        /// </summary>
        public String DumpUnmanagedLibraryResource(
            String key,
            Boolean overwrite = false)
        {
            // No assembly is passed, so the prefix comes from the calling assembly, which here is
            // this method's own assembly.
            String resPath = GetUnmanagedLibraryResourcePath(key);
            if (resPath != null)
            {
                String loc = Assembly.GetExecutingAssembly().Location;
                String fullname = String.Format(
                    "{0}{1}{2}", loc, key, Path.GetExtension(resPath));
                String extractDir = String.Format("{0}-{1}", loc, key);
                // Earlier output is reused unless overwrite is set. For a zip only the directory
                // is checked, because the archive is deleted after extraction.
                if (fullname.EndsWith(".zip")
                    && Directory.Exists(extractDir) && !overwrite)
                {
                    return extractDir;
                }
                else if (File.Exists(fullname) && !overwrite)
                {
                    return fullname;
                }

                // else
                using (MemoryStream memStream = new MemoryStream())
                using (Stream stream = Assembly.GetExecutingAssembly()
                    .GetManifestResourceStream(resPath))
                {
                    // A missing resource leaves stream null and the method falls through to return
                    // null.
                    if (stream != null)
                    {
                        stream.CopyTo(memStream);
                        using (FileStream fs = new FileStream(fullname,
                            FileMode.Create, FileAccess.Write))
                        {
                            memStream.WriteTo(fs);
                        }
                        if (fullname.EndsWith(".zip"))
                        {
                            // An earlier extraction is replaced, since extracting over it throws.
                            if (Directory.Exists(extractDir))
                            {
                                Directory.Delete(extractDir, true);
                            }
                            ZipFile.ExtractToDirectory(fullname, extractDir);
                            // Only the extracted directory is kept; the archive file is removed.
                            File.Delete(fullname);
                            return extractDir;
                        }
                        return fullname;
                    }
                }
            }
            return null;
        }

        public String GetUnmanagedLibraryResourcePath(
            String key, Assembly containingAsm = null)
        {
            var asmName = (containingAsm == null ?
                Assembly.GetCallingAssembly() : containingAsm)
                .FullName.Split(',')[0];

            if (Environment.Is64BitProcess)
            {
                if (!LIB64.ContainsKey(key))
                {
                    return null;
                }
                return String.Format("{0}{1}",
                    asmName, LIB64[key]);
            }
            if (!LIB32.ContainsKey(key))
            {
                return null;
            }
            return String.Format("{0}{1}",
                    asmName, LIB32[key]);
        }    // GetUnmanagedLibraryResourcePath

        /// <summary>
        /// Synonym of Instance getter. 
        /// Just trigger the singleton construction to take place.
        /// </summary>
        public static void Thump()
        {
            _ = Instance;
        }    // Thump

        private void AttachHandlerForEmbeddedLibraries()
        {
            AppDomain.CurrentDomain.AssemblyResolve +=
                new ResolveEventHandler(AssemblyResolveHandler);
        }    // AttachHandlerForEmbeddedLibraries

        /// <summary>
        /// args.Name is a full display name, of which only the part before the first comma is used.
        /// A name found in the maps resolves to its per-bitness resource; otherwise the resource
        /// "&lt;short name&gt;.Resources.Libraries.&lt;name&gt;.dll" is tried. Load throws when
        /// that resource does not exist.
        /// </summary>
        private Assembly AssemblyResolveHandler(
            Object sender, ResolveEventArgs args)
        {
            // The runtime raises the event, so the resources are looked up in this assembly.
            var asm = Assembly.GetExecutingAssembly();
            var asmName = asm.FullName.Split(',')[0];

            if (args.Name != null)
            {
                var name = args.Name.Split(',')[0];
                var assemblyName = String.Format("{0}.dll", name);
                String libPath = GetUnmanagedLibraryResourcePath(name, asm);

                String resourceName = libPath != null ? libPath :
                    String.Format("{0}.Resources.Libraries.{1}",
                    asmName, assemblyName);

                return Instance.Load(resourceName, assemblyName, asm);
            }
            return null;
        }    // AssemblyResolveHandler

        /// <summary>
        /// Returns the cached assembly for a resource name when there is one. Otherwise it loads
        /// from the bytes in memory, and if that throws, writes the bytes to a file in the temp
        /// directory and loads it from there.
        /// </summary>
        private Assembly Load(
            String embeddedResource, String fileName, Assembly containingAsm)
        {
            lock (SINGLETON_LOCK)
            {
                if (loadedAssemblies.ContainsKey(embeddedResource))
                {
                    return loadedAssemblies[embeddedResource];
                }

                Byte[] assemblyData = null;

                using (Stream stream = containingAsm.GetManifestResourceStream(embeddedResource))
                {
                    if (stream == null)
                    {
                        throw new Exception(embeddedResource + " is not found as an Embedded Resource.");
                    }

                    assemblyData = new Byte[stream.Length];
                    stream.Read(assemblyData, 0, (int)stream.Length);
                    // Any exception from loading the bytes is dropped; control then moves to the
                    // file path below.
                    try
                    {
                        Assembly res = Assembly.Load(assemblyData);
                        loadedAssemblies.Add(embeddedResource, res);
                        return res;
                    }
                    catch { }
                }

                Boolean fileOk = false;
                String tempFile = String.Empty;
                // The SHA-1 hashes of the resource bytes and of an existing temp file are
                // compared, so an identical file is reused and a different file with the same name
                // is overwritten.
                using (var sha1 = new SHA1CryptoServiceProvider())
                {
                    String origHash =
                        BitConverter.ToString(sha1.ComputeHash(assemblyData))
                        .Replace("-", String.Empty);

                    // The temp file is named only by fileName, so every process shares one file
                    // per assembly name.
                    tempFile = System.IO.Path.GetTempPath() + fileName;
                    if (File.Exists(tempFile))
                    {
                        Byte[] currentHashData = File.ReadAllBytes(tempFile);
                        String currentHash =
                              BitConverter.ToString(sha1.ComputeHash(currentHashData))
                              .Replace("-", String.Empty);
                        if (origHash == currentHash)
                        {
                            fileOk = true;
                        }
                        else
                        {
                            fileOk = false;
                        }
                    }
                    else
                    {
                        fileOk = false;
                    }
                }

                if (!fileOk)
                {
                    File.WriteAllBytes(tempFile, assemblyData);
                }

                // The file-loaded assembly is cached under the same resource name, so later
                // resolves skip the disk.
                Assembly asm2 = Assembly.LoadFile(tempFile);
                loadedAssemblies.Add(embeddedResource, asm2);
                return asm2;
            }
        }    // Load

        private static EmbeddedAssembler INSTANCE = null;
        private static readonly Object SINGLETON_LOCK = new Object();
    }    // class EmbeddedAssembler
}    // Caldafen.Bigbox.Utils.Fu
