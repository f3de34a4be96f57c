// Stand-in for Grasshopper (the host's SDK, not served by any registry): what a plug-in assembly
// tells the host at load, and the component server that keeps its tab's names and icons.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Grasshopper.Kernel
{
    /// <summary>Describes a plug-in assembly; the host finds one subclass per assembly.</summary>
    public abstract class GH_AssemblyInfo
    {
        public virtual string Name => GetType().Assembly.GetName().Name;
        public virtual Bitmap Icon => null;
        public virtual string Description => "";
        public abstract Guid Id { get; }
        public virtual string AuthorName => "";
        public virtual string AuthorContact => "";
        public virtual string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
    }

    /// <summary>Runs once at load, before the assembly's components are listed.</summary>
    public abstract class GH_AssemblyPriority
    {
        public abstract GH_LoadingInstruction PriorityLoad();
    }

    /// <summary>Keeps what plug-ins set for their categories (tabs), for the toolbar to read.</summary>
    public class GH_ComponentServer
    {
        private readonly Dictionary<string, string> _shortNames = new Dictionary<string, string>();
        private readonly Dictionary<string, char> _symbols = new Dictionary<string, char>();
        private readonly Dictionary<string, Bitmap> _icons = new Dictionary<string, Bitmap>();

        public void AddCategoryShortName(string category, string shortName) => _shortNames[category] = shortName;
        public void AddCategorySymbolName(string category, char symbol) => _symbols[category] = symbol;
        public void AddCategoryIcon(string category, Bitmap icon) => _icons[category] = icon;

        /// <summary>The short name set for the category, or null.</summary>
        public string GetCategoryShortName(string category) => _shortNames.TryGetValue(category, out var s) ? s : null;
        /// <summary>The symbol set for the category, or '\0'.</summary>
        public char GetCategorySymbolName(string category) => _symbols.TryGetValue(category, out var c) ? c : '\0';
        /// <summary>The icon set for the category, or null.</summary>
        public Bitmap GetCategoryIcon(string category) => _icons.TryGetValue(category, out var b) ? b : null;
    }
}
