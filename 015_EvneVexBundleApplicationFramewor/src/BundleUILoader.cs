using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace EvneVex.BundleApplicationFramework
{
    /// <summary>
    /// Finds and builds the UI plug-in from an assembly placed next to this one.
    /// </summary>
    static class BundleUILoader
    {
        /// <summary>
        /// Returns false with bundleUI null when the assembly is missing or unreadable, or when no
        /// factory yields a UI.
        /// </summary>
        public static bool TryLoadBundleUI(IBundleApplication fgba, out IBundleUI bundleUI)
        {
            bundleUI = null;

            Assembly uiAssembly;
            if (!TryLoadUIAssembly(out uiAssembly))
            {
                return false;
            }

            // Get all the bundle UI Factories declared in the dll
            var bundleUIFactoryTypes = uiAssembly.GetTypes().Where(t => typeof(IBundleUIFactory).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract);

            foreach (var factoryType in bundleUIFactoryTypes)
            {
                // Needs a public parameterless constructor; a factory without one throws here
                // instead of being skipped.
                var factory = (IBundleUIFactory) Activator.CreateInstance(factoryType);

                bundleUI = factory.CreateBundleUI(fgba);

                // The first factory that returns a UI is used.
                if (bundleUI != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only a missing, unloadable or non-.NET file is treated as having no UI; any other
        /// exception propagates to the caller.
        /// </summary>
        private static bool TryLoadUIAssembly(out Assembly uiAssembly)
        {
            // Load the assembly that contains the BundleUI
            string bundleDirectory = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath);
            string bundleUIAssemblyPath = Path.Combine(bundleDirectory, "BundleUI.dll");

            try
            {
                // LoadFile loads from this exact path, bypassing the usual probing rules.
                uiAssembly = Assembly.LoadFile(bundleUIAssemblyPath);
                return true;
            }
            catch(FileLoadException)
            {
                // If there wasn't one defined, eat the exception
            }
            catch (FileNotFoundException)
            {
                // If there wasn't one defined, eat the exception
            }
            catch (BadImageFormatException)
            {
                // The file is not a valid assembly, eat the exception.
            }

            uiAssembly = null;
            return false;
        }
    }
}
