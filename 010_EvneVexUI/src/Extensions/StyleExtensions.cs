/*
 * Writes a WPF Style and its chain of BasedOn styles as XAML inside a ResourceDictionary, either
 * returned as an XDocument or saved to a file named after the key. Dump resets the shared static
 * counter and creates the root element. DumpInternal then recurses down the BasedOn chain, giving
 * each base style a generated key.
 */
using System.IO;
using System.Windows;
using System.Windows.Markup;
using System.Xml.Linq;

namespace EvneVex.UI.Extensions
{
    public static class StyleExtensions
    {
        /// <summary>
        /// Shared by all calls and reset to 1 at the start of each Dump, so generated keys restart
        /// at Style_1 in every document.
        /// </summary>
        private static int StyleCounter = 0;

        public static void Dump(this Style style, object key, string folder)
        {
            var doc = style.Dump(key);
            // The file name is the key's string form plus .xaml; for example, key "Button" gives
            // Button.xaml in the folder.
            doc.Save(Path.Combine(folder, string.Format("{0}.xaml", key)));
        }

        public static XDocument Dump(this Style style, object key)
        {
            StyleCounter = 1;
            var doc = new XDocument();
            doc.Add(new XElement(XNames.ResourceDictionary));
            doc.Root.Add(new XAttribute(XNamespace.Xmlns + "x", XamlNamespace));
            DumpInternal(doc.Root, style, key);
            return doc;
        }

        private static void DumpInternal(XElement parentElement, Style style, object key)
        {
            var styleElement = new XElement(XNames.Style, new XAttribute(XNames.Key, key.ToString()));

            if (style.BasedOn != null)
            {
                // Each ancestor gets the next generated key. A style with two ancestors is written
                // with BasedOn referring to "Style_1", and its base with BasedOn referring to "Style_2".
                string basedOnKey = string.Format("Style_{0}", StyleCounter++);

                styleElement.Add(new XAttribute(XNames.BasedOn, string.Format("{{StaticResource {0}}}", basedOnKey)));
                // The base is appended to the document root before the current style is added, so
                // it appears earlier in the file, where a StaticResource reference can find it.
                DumpInternal(parentElement.Document.Root, style.BasedOn, basedOnKey);
            }

            foreach (Setter setter in style.Setters)
            {
                // A null TargetName yields null content, which XElement skips. A null value
                // becomes Value="{x:Null}". Any other value is serialized with XamlWriter and
                // nested under Setter.Value.
                var setterElement = new XElement(XNames.Setter,
                    new XAttribute(XNames.Property, setter.Property.ToString()),
                    setter.TargetName != null ? new XAttribute(XNames.TargetName, setter.TargetName) : null,
                    setter.Value == null
                        ? (object)new XAttribute("Value", "{x:Null}")
                        : new XElement(WpfNamespace + "Setter.Value", XElement.Parse(XamlWriter.Save(setter.Value))));
                styleElement.Add(setterElement);
            }

            parentElement.Add(styleElement);
        }

        private static class XNames
        {
            internal static XName BasedOn = "BasedOn";

            internal static XName Key = XamlNamespace + "Key";

            internal static XName Property = "Property";

            internal static XName ResourceDictionary = WpfNamespace + "ResourceDictionary";

            internal static XName Setter = WpfNamespace + "Setter";

            internal static XName Style = WpfNamespace + "Style";

            internal static XName TargetName = "TargetName";

            internal static XName Trigger = WpfNamespace + "Trigger";

            internal static XName Value = WpfNamespace + "Value";
        }

        private static XNamespace WpfNamespace { get; } = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

        private static XNamespace XamlNamespace { get; } = "http://schemas.microsoft.com/winfx/2006/xaml";
    }
}
