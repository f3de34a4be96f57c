/*
 * Registers the plugin assembly with Grasshopper under a fixed id and reports its version from the
 * compiled assembly's own metadata.
 */
using System;
using System.Drawing;
using Grasshopper;
using Grasshopper.Kernel;

namespace MiveRix
{
    public class MiveRixInfo : GH_AssemblyInfo
    {
        public override string Name => "MiveRix";
        
        public override Bitmap Icon => null;
        
        public override string Description => "";
        
        /// <summary>
        /// Must stay constant so Grasshopper recognises the plugin across loads.
        /// </summary>
        public override Guid Id => new Guid("906398b7-2934-42d6-993b-3dd523c18961");

        public override string AuthorName => "Alex Example";
        
        public override string AuthorContact => "";

        public override string AssemblyVersion => GetType().Assembly.GetName().Version.ToString();
    }
}
