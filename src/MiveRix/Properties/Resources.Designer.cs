namespace MiveRix.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("MiveRix.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static byte[] A_Centroid
        {
            get
            {
                object obj = ResourceManager.GetObject("A_Centroid", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Bake_With_Attributes
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Bake_With_Attributes", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] A_Covex_Hull
        {
            get
            {
                object obj = ResourceManager.GetObject("A_Covex_Hull", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] A_Service_Catchment
        {
            get
            {
                object obj = ResourceManager.GetObject("A_Service_Catchment", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] A_Shortest_Path
        {
            get
            {
                object obj = ResourceManager.GetObject("A_Shortest_Path", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Array_Split
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Array_Split", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Calculate_Parcel
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Calculate_Parcel", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Car_Section_A
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Car_Section_A", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Car_Section_B
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Car_Section_B", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Car_Section_C
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Car_Section_C", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Car_Section_D
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Car_Section_D", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Custom_Foreground_Bar
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Custom_Foreground_Bar", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Custom_Recursive_Split
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Custom_Recursive_Split", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Custom_Viewport_Pie
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Custom_Viewport_Pie", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Extract_Parcel
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Extract_Parcel", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Extrude_Building
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Extrude_Building", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Offset_Road
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Offset_Road", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Road_Chamfer
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Road_Chamfer", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Road_Fillet
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Road_Fillet", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Road_Section
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Road_Section", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Tree_Section
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Tree_Section", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] D_Tree_Top
        {
            get
            {
                object obj = ResourceManager.GetObject("D_Tree_Top", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static System.Drawing.Bitmap Logo
        {
            get
            {
                object obj = ResourceManager.GetObject("Logo", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }

        internal static byte[] U_Add_Column
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Add Column", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Edit_Object_Attributes
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Edit_Object_Attributes", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Export_CSV
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Export_CSV", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Export_GeoJSON
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Export_GeoJSON", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Export_XLS
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Export_XLS", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Extract_Object_Attributes
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Extract_Object_Attributes", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Import_CSV
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Import_CSV", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Import_GeoJSON
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Import_GeoJSON", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Import_XLS
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Import_XLS", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Interval_Classifier
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Interval Classifier", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Match_List_Geometry
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Match_List_Geometry", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Match_List_Text
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Match_List_Text", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Pivot_by_Header
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Pivot_by_Header", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Reference_by_Color
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Reference_by_Color", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Reference_by_Layer
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Reference_by_Layer", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Remove_Column
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Remove Column", resourceCulture);
                return ((byte[])(obj));
            }
        }

        internal static byte[] U_Table_Preview
        {
            get
            {
                object obj = ResourceManager.GetObject("U_Table_Preview", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
