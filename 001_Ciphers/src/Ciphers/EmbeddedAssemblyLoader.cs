/*
 * Loads an assembly packed as a manifest resource of this assembly. The static constructor
 * registers two AppDomain resolve handlers, then asks for an assembly named after this one's
 * simple name plus '&'. That request goes to the AssemblyResolve handler, which reads the resource
 * bytes and loads them. The result is kept in EmbeddedAssembly, and the ResourceResolve handler
 * uses it to answer resource lookups.
 */
using System;
using System.Reflection;

namespace Ciphers
{
internal class EmbeddedAssemblyLoader
{
    private static readonly Assembly EmbeddedAssembly;

    static EmbeddedAssemblyLoader()
    {
        AppDomain.CurrentDomain.ResourceResolve += EmbeddedAssemblyLoader.LoadAssemblyFromResource;
        AppDomain.CurrentDomain.AssemblyResolve += EmbeddedAssemblyLoader.LoadAssemblyFromResourceStream;

        Assembly thisAssembly = Assembly.GetExecutingAssembly();
        string fullResourceName = AssemblyResourceName(thisAssembly);

        // The handlers must be registered first: this name cannot be found by normal probing, so
        // it resolves only through LoadAssemblyFromResourceStream.
        EmbeddedAssembly = Assembly.Load(fullResourceName);
    }

    /// <summary>
    /// Calling this empty method forces the static constructor to run.
    /// </summary>
    internal static void Touch()
    {
    }

    private static Assembly LoadAssemblyFromResourceStream(object sender, ResolveEventArgs args)
    {
        var thisAssembly = Assembly.GetExecutingAssembly();
        var resourceName = AssemblyResourceName(thisAssembly);

        // Only names starting with this one's resource name are served here. Any other name
        // returns null.
        if (args.Name.StartsWith(resourceName))
        {
           byte[] resource;
           using (var stream = thisAssembly.GetManifestResourceStream(resourceName))
           {
              resource = StreamHelper.ReadFully(97L, stream);
           }

           return Assembly.Load(resource);
        }
        else
            return null;
    }

    private static Assembly LoadAssemblyFromResource(object sender, ResolveEventArgs e)
    {
        // During the static constructor's own Load call, EmbeddedAssembly is still null, so every
        // lookup returns null.
        if (EmbeddedAssemblyLoader.EmbeddedAssembly != null)
        {
            foreach (var name in EmbeddedAssemblyLoader.EmbeddedAssembly.GetManifestResourceNames())
                if (name == e.Name)
                    return EmbeddedAssemblyLoader.EmbeddedAssembly;
            // Returning null lets other handlers or the runtime try the lookup.
            return null;
        }
        else
            return EmbeddedAssemblyLoader.EmbeddedAssembly;
    }

    /// <summary>
    /// Returns the simple name of the assembly (the part of its full name before the first ',') followed by '&amp;'.
    /// </summary>
    /// <param name="assembly">The assembly.</param>
    /// <returns>The resource name.</returns>
    private static string AssemblyResourceName(Assembly assembly)
    {
       var name = assembly.FullName;

       int commaIndex = name.IndexOf(',');
       if (commaIndex >= 0) name = name.Substring(0, commaIndex);

       return name + '&';  
    }
 }
}
