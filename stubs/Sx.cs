// Stand-in for the CAD host's system layer (ZalsaNia.Kernel.SX): the real one ships with the host,
// which is not on this machine. Only what the plug-in calls, done plainly.
using System;
using System.Collections.Concurrent;

namespace ZalsaNia.Kernel.SX
{
    /// <summary>
    /// Version of the host's algorithms, handed to the geometry makers.
    /// </summary>
    public sealed class Version
    {
        private Version()
        {
        }

        /// <summary>
        /// Gets the version the running host works with.
        /// </summary>
        public static Version Current { get; } = new Version();
    }

    /// <summary>
    /// The host's settings, kept in memory per type and key.
    /// </summary>
    public static class Config
    {
        private static readonly ConcurrentDictionary<(Type, string), string> values = new ConcurrentDictionary<(Type, string), string>();

        /// <summary>
        /// Gets the value saved for the type and key, or inDefault when none was saved.
        /// </summary>
        public static string GetStringValue(Type inType, string inKey, string inDefault)
        {
            string value;
            return values.TryGetValue((inType, inKey), out value) ? value : inDefault;
        }

        /// <summary>
        /// Saves the value for the type and key.
        /// </summary>
        public static void SetStringValue(Type inType, string inKey, string inValue)
        {
            values[(inType, inKey)] = inValue;
        }
    }
}

namespace ZalsaNia.Kernel.SX.Collections.Generic
{
    /// <summary>
    /// The host's list.
    /// </summary>
    public class List<T> : System.Collections.Generic.List<T>
    {
    }
}

namespace ZalsaNia.Kernel.SX.Collections
{
    /// <summary>
    /// A list of strings, such as a log.
    /// </summary>
    public class StringList : ZalsaNia.Kernel.SX.Collections.Generic.List<string>
    {
    }
}

namespace ZalsaNia.Kernel.SX.Globalization
{
    /// <summary>
    /// A text that may be translated; the stand-in keeps it as given.
    /// </summary>
    public class LocalizableString
    {
        /// <summary>
        /// Initializes the string with its text.
        /// </summary>
        public LocalizableString(string inText)
        {
            NotLocalizedString = inText;
        }

        /// <summary>
        /// Gets or sets the text as given.
        /// </summary>
        public string NotLocalizedString { get; set; }
    }
}

namespace ZalsaNia.Kernel.SX.Protection
{
    /// <summary>
    /// The licensed modules.
    /// </summary>
    public enum LicenseModule
    {
        /// <summary>
        /// The Revit import.
        /// </summary>
        Other_RevittExport
    }

    /// <summary>
    /// The host's licence manager. The stand-in has no licence server and refuses every module.
    /// </summary>
    public static class LicenseManager
    {
        /// <summary>
        /// Tells whether the module is licensed, taking the licence when inTakes is true. Always
        /// false here.
        /// </summary>
        public static bool IsValid(LicenseModule inModule, bool inTakes)
        {
            return false;
        }

        /// <summary>
        /// Gives back a licence taken by IsValid.
        /// </summary>
        public static void Release(LicenseModule inModule)
        {
            // IsValid never grants a licence here, so there is none to give back.
        }
    }
}

namespace ZalsaNia.Kernel.SX.Drawing
{
    /// <summary>
    /// An RGB colour.
    /// </summary>
    /// <param name="R">Red, 0-255.</param>
    /// <param name="G">Green, 0-255.</param>
    /// <param name="B">Blue, 0-255.</param>
    public readonly record struct Color(byte R, byte G, byte B)
    {
        /// <summary>
        /// Gets white.
        /// </summary>
        public static Color White => new Color(255, 255, 255);
    }

    /// <summary>
    /// A transparency.
    /// </summary>
    /// <param name="Value">0 for opaque to 1 for invisible.</param>
    public readonly record struct Transparency(double Value)
    {
        /// <summary>
        /// Gets the half transparency.
        /// </summary>
        public static Transparency SemiTransparent => new Transparency(0.5);
    }
}
