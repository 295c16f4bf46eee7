using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace PstReader
{
    class BlockSegments {
      internal List<KeyValuePair<int, int>> segments = new List<KeyValuePair<int, int>>();
    }

    class EmbeddedAssemblyLoader
    {
      private static readonly System.Reflection.Assembly loadedAssembly;
      /// <summary>
      /// The handlers are registered before Assembly.Load, so the load below is itself answered by
      /// OnAssemblyResolve.
      /// </summary>
      static EmbeddedAssemblyLoader()
        {
            AppDomain.CurrentDomain.ResourceResolve += EmbeddedAssemblyLoader.OnResourceResolve;
            AppDomain.CurrentDomain.AssemblyResolve += EmbeddedAssemblyLoader.OnAssemblyResolve;
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string text = EmbeddedAssemblyLoader.GetResourceName(executingAssembly);
            EmbeddedAssemblyLoader.loadedAssembly = Assembly.Load(text);
        }

        /// <summary>
        /// Calling this is enough to run the static constructor once.
        /// </summary>
        internal static void EnsureInitialized()
        {
        }

        private static System.Reflection.Assembly OnAssemblyResolve(object sender, System.ResolveEventArgs args)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();
            string text = EmbeddedAssemblyLoader.GetResourceName(executingAssembly);
            // Requests for any other assembly get null, so the default probing still handles them.
            if (args.Name.StartsWith(text))
            {
                Stream manifestResourceStream = executingAssembly.GetManifestResourceStream(text);
                // The resource bytes are decoded before Assembly.Load can use them.
                byte[] array = ResourceDecoder.Decode(97L, manifestResourceStream);
                return Assembly.Load(array);
            }

            return null;
        }

        private static string GetResourceName(System.Reflection.Assembly assembly)
        {
            string text = assembly.FullName;
            int num = text.IndexOf(',');
            if (num >= 0)
                text = text.Substring(0, num);
            return text + '&';
        }

        private static System.Reflection.Assembly OnResourceResolve(object sender, System.ResolveEventArgs args)
        {
            // Only resource names that the loaded assembly actually contains are answered.
            if (EmbeddedAssemblyLoader.loadedAssembly != null)
            {
                foreach (string manifestResourceName in EmbeddedAssemblyLoader.loadedAssembly.GetManifestResourceNames())
                {
                    if (manifestResourceName == args.Name)
                        return EmbeddedAssemblyLoader.loadedAssembly;
                }

                return null;
            }
            else
                return EmbeddedAssemblyLoader.loadedAssembly;
        }
    }
}
