// Stand-in for Grasshopper (the host's SDK, not served by any registry): the document, which holds
// the objects and runs solutions.
using System.Collections.Generic;
using System.Linq;

namespace Grasshopper.Kernel
{
    public class GH_Document
    {
        private readonly List<GH_DocumentObject> _objects = new List<GH_DocumentObject>();
        private bool _solving;

        public IList<GH_DocumentObject> Objects => _objects.AsReadOnly();

        /// <summary>Adds the object (its attributes made), calls AddedToDocument; with update, solves.</summary>
        public bool AddObject(GH_DocumentObject obj, bool update)
        {
            if (obj == null || _objects.Contains(obj)) return false;
            _objects.Add(obj);
            obj.m_document = this;
            obj.Attributes.ExpireLayout();
            obj.AddedToDocument(this);
            if (update) NewSolution(false);
            return true;
        }

        public bool RemoveObject(GH_DocumentObject obj, bool update)
        {
            if (!_objects.Remove(obj)) return false;
            obj.RemovedFromDocument(this);
            obj.m_document = null;
            if (update) NewSolution(false);
            return true;
        }

        /// <summary>
        /// Solves every expired component, upstream before downstream; with expireAllObjects every
        /// component is expired first. A request made while a solution runs leaves the expired
        /// objects for the next solution.
        /// </summary>
        public void NewSolution(bool expireAllObjects)
        {
            if (_solving) return;
            var components = _objects.OfType<GH_Component>().ToList();
            if (expireAllObjects)
                foreach (var c in components) c.ExpireDownstream();
            _solving = true;
            try
            {
                foreach (var c in components) c.Solve();
            }
            finally
            {
                _solving = false;
            }
        }
    }
}
