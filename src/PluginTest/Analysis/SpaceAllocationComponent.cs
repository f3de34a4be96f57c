/*
 * Wraps a non-modal Eto window (SpaceAllocationWindow) as a Grasshopper component that is switched
 * on and off by a toggle on its custom attributes. The toggle callback stores the on or off state
 * and closes any open window, then forces a new solve. SolveInstance reads the optional inputs,
 * fills in defaults, opens the window when the toggle is on, and outputs the window's allocated
 * areas and totals while it is visible. Otherwise the required areas pass straight through. The
 * window's events feed back in: each value change recomputes, and closing it resets the state.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MiveRix.CustomUI;
using Eto.Forms;
using Rhino.UI;

namespace PluginTest.Analysis
{
    public class SpaceAllocationComponent : GH_Component
    {
        /// <summary>
        /// Null whenever no window is open; every close path sets it back to null so the next solve
        /// builds a fresh window.
        /// </summary>
        private SpaceAllocationWindow _window;
        /// <summary>
        /// Read by SolveInstance to decide whether a window should exist; the window's Closed
        /// handler also resets it to false.
        /// </summary>
        private bool _showUI = false;

        public SpaceAllocationComponent()
          : base("Space Allocation", "SpaceAlloc",
              "Interactive space allocation analysis with real-time visualization",
              "OPlan", "Analysis")
        {
        }

        public override void CreateAttributes()
        {
            // Swaps the default attributes for a toggle whose changes call OnToggleChanged.
            m_attributes = new CustomUI.ToggleUIAttributes(this, "Deactivate", "Activate", OnToggleChanged,"Space Allocation");
        }

        public void OnToggleChanged(bool isOn)
        {
            _showUI = isOn;
            // Turning off closes the window here; turning on only sets the flag, and the window is
            // created by the solve that ExpireSolution triggers.
            if (!isOn)
            {
                if (_window != null && _window.Visible)
                {
                    _window.Close();
                    _window = null;
                }
            }
            // Recomputing switches the outputs between window values and the pass-through values.
            ExpireSolution(true);
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddNumberParameter("Required Areas", "Req", "Required areas in m² for each function", GH_ParamAccess.list);
            pManager.AddTextParameter("Function Names", "Names", "Names for each function", GH_ParamAccess.list);
            pManager.AddColourParameter("Colors", "Colors", "Colors for each function bar", GH_ParamAccess.list);
            
            // All inputs are optional, so the component still solves with nothing connected by
            // using the defaults below.
            pManager[0].Optional = true;
            pManager[1].Optional = true;
            pManager[2].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddNumberParameter("Allocated Areas", "Alloc", "User-adjusted allocated areas from UI", GH_ParamAccess.list);
            pManager.AddNumberParameter("Total Required", "TotalReq", "Sum of required areas", GH_ParamAccess.item);
            pManager.AddNumberParameter("Total Used", "TotalUsed", "Sum of allocated areas", GH_ParamAccess.item);
            pManager.AddNumberParameter("Variance", "Var", "Difference between total used and total required", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<double> reqAreas   = new List<double>();
            List<string> names      = new List<string>();
            List<Color>  colors     = new List<Color>();

            DA.GetDataList(0, reqAreas);
            DA.GetDataList(1, names);
            DA.GetDataList(2, colors);

            // Defaults
            if (reqAreas.Count == 0) reqAreas = new List<double> { 10, 16, 18, 15 };
            // Defaults apply only to an empty input; names are then padded to the area count, so 5
            // areas with the 4 default names gain "Function 05". Colors get no default and may
            // reach the window empty.
            if (names.Count == 0)    names    = new List<string>  { "Function 01", "Function 02", "Function 03", "Function 04" };

            // Ensure names list matches areas list length
            while (names.Count < reqAreas.Count)
                names.Add($"Function {names.Count + 1:00}");

            try
            {
                // Handle UI window lifecycle
                if (_showUI)
                {
                    // A visible window is reused, so the repeated solves caused by ValuesChanged
                    // don't open new ones; input lists reach the window only when it is created
                    // here.
                    if (_window == null || !_window.Visible) // Only create/show if not already open
                    {
                        _window = new SpaceAllocationWindow(reqAreas, names, colors);
                        _window.Owner = RhinoEtoApp.MainWindow;
                        
                        // A user close clears both fields and recomputes, so the outputs fall back
                        // to the pass-through values.
                        _window.Closed += (s, e) => 
                        {
                            _window = null;
                            _showUI = false;
                            ExpireSolution(true);
                        };
                        
                        // Each edit in the window recomputes, so downstream outputs follow the
                        // window live.
                        _window.ValuesChanged += (s, e) => ExpireSolution(true);
                        _window.Show(); // Use Show instead of Display for better non-modal tracking
                    }
                }
                else if (_window != null && _window.Visible)
                {
                    _window.Close();
                    _window = null;
                }

                // Checked after the lifecycle block, so a window opened in this same solve already
                // supplies the outputs.
                if (_window != null && _window.Visible)
                {
                    DA.SetDataList(0, _window.AllocatedAreas);
                    DA.SetData(1, _window.TotalRequired);
                    DA.SetData(2, _window.TotalUsed);
                    DA.SetData(3, _window.Variance);
                }
                else
                {
                    // Fallback if window is closed (pass-through)
                    DA.SetDataList(0, reqAreas);
                    // Allocated equals required here, so both totals match and variance is 0; the
                    // default areas give 59 for each total.
                    DA.SetData(1, reqAreas.Sum());
                    DA.SetData(2, reqAreas.Sum());
                    DA.SetData(3, 0.0);
                }
            }
            catch (Exception ex)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Error in Space Allocation: " + ex.Message);
            }
        }

        /// <summary>
        /// Hidden exposure keeps the component off the toolbar.
        /// </summary>
        public override GH_Exposure Exposure => GH_Exposure.hidden;

        protected override System.Drawing.Bitmap Icon => null;

        public override Guid ComponentGuid 
        {
            get { return new Guid("F1E2D3C4-B5A6-4789-ABCD-EF0123456789"); }
        }
    }
}
