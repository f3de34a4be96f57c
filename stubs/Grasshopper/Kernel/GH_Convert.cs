// Stand-in for Grasshopper (the host's SDK, not served by any registry): turning plain values into
// goo and goo into the types that parameters and components ask for.
using System;
using System.Drawing;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public static class GH_Convert
    {
        /// <summary>The goo that fits a plain value best (goo is returned as it is).</summary>
        public static IGH_Goo ToGoo(object data)
        {
            switch (data)
            {
                case null: return null;
                case IGH_Goo goo: return goo;
                case string s: return new GH_String(s);
                case double d: return new GH_Number(d);
                case float f: return new GH_Number(f);
                case int i: return new GH_Integer(i);
                case bool b: return new GH_Boolean(b);
                case Color c: return new GH_Colour(c);
                case Point3d p: return new GH_Point(p);
                case Brep b: return new GH_Brep(b);
                case Curve _:
                case Line _:
                case Circle _:
                case Arc _:
                case Polyline _:
                    var curve = new GH_Curve();
                    curve.CastFrom(data);
                    return curve;
                case GeometryBase g: return new GH_OtherGeometry(g);
                default: return new GH_ObjectWrapper(data);
            }
        }

        /// <summary>
        /// Converts a value or goo into the given type: a goo type (concrete, or an interface such as
        /// IGH_GeometricGoo) or a plain type (string, double, int, bool, Color, Point3d, a curve,
        /// Brep, GeometryBase...).
        /// </summary>
        public static bool TryConvert(object source, Type type, out object result)
        {
            result = null;
            if (source == null) return false;
            if (type.IsInstanceOfType(source)) { result = source; return true; }
            var plain = source is IGH_Goo g ? g.ScriptVariable() : source;
            if (plain == null) return false;
            if (type.IsInstanceOfType(plain)) { result = plain; return true; }

            if (typeof(IGH_Goo).IsAssignableFrom(type))
            {
                IGH_Goo goo;
                if (!type.IsAbstract && !type.IsInterface)
                {
                    goo = (IGH_Goo)Activator.CreateInstance(type);
                    if (!goo.CastFrom(source)) return false;
                }
                else
                {
                    goo = ToGoo(plain);
                    if (source is IGH_GeometricGoo from && goo is IGH_GeometricGoo to) to.ReferenceID = from.ReferenceID;
                }
                if (!type.IsInstanceOfType(goo)) return false;
                result = goo;
                return true;
            }

            IGH_Goo target = GooFor(type) ?? ToGoo(plain);
            if (!target.CastFrom(source)) return false;
            var value = target.ScriptVariable();
            if (!type.IsInstanceOfType(value)) return false;
            result = value;
            return true;
        }

        private static IGH_Goo GooFor(Type type)
        {
            if (type == typeof(string)) return new GH_String();
            if (type == typeof(double)) return new GH_Number();
            if (type == typeof(int)) return new GH_Integer();
            if (type == typeof(bool)) return new GH_Boolean();
            if (type == typeof(Color)) return new GH_Colour();
            if (type == typeof(Point3d)) return new GH_Point();
            if (typeof(Curve).IsAssignableFrom(type)) return new GH_Curve();
            if (type == typeof(Brep)) return new GH_Brep();
            return null;
        }
    }
}
