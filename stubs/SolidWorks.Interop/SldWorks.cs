// Stand-in for SolidWorks, the CAD system that swObj drives over COM; SolidWorks itself is not rebuilt here.
// It holds only the types and members that src/swObj/obj.cs uses. The active document is the JSON file
// that the environment variable SW_ACTIVEDOC names (stubs/models holds two); each face is a flat polygon
// given by its corner points in metres, which Tessellation splits into a fan of triangles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace SolidWorks.Interop.swconst
{
    public enum swDocumentTypes_e { swDocPART = 1, swDocASSEMBLY = 2 }

    public enum swBodyType_e { swSolidBody = 0 }

    public enum swInConfigurationOpts_e { swSpecifyConfiguration = 3 }
}

namespace SolidWorks.Interop.sldworks
{
    public class SldWorks
    {
        public bool Visible { get; set; }

        // null when no document is open: SW_ACTIVEDOC unset or its file missing
        public object ActiveDoc
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("SW_ACTIVEDOC");

                if (path == null || !File.Exists(path))
                {
                    return null;
                }

                return JsonSerializer.Deserialize<ModelDoc2>(File.ReadAllText(path));
            }
        }

        public object GetMathUtility() => new MathUtility();
    }

    public class MathUtility { }

    public class MathPoint { }

    public class MathTransform
    {
        public double[] ArrayData { get; set; }
    }

    public interface IModelDoc2
    {
        int GetType();

        string GetPathName();

        object GetConfigurationNames();
    }

    public interface PartDoc
    {
        double[] MaterialPropertyValues { get; }

        void EnumRelatedBodies2();

        object GetBodies2(int bodyType, bool visibleOnly);
    }

    // A part (Type 1) has Bodies; an assembly (Type 2) the RootComponent of its ActiveConfiguration.
    public class ModelDoc2 : IModelDoc2, PartDoc
    {
        public int Type { get; set; }
        public string PathName { get; set; }
        public string[] ConfigurationNames { get; set; }
        public string MaterialUserName { get; set; }
        public double[] MaterialPropertyValues { get; set; }
        public Body2[] Bodies { get; set; }
        public Configuration ActiveConfiguration { get; set; }

        int IModelDoc2.GetType() => Type;
        public string GetPathName() => PathName;
        public object GetConfigurationNames() => ConfigurationNames;
        public object GetActiveConfiguration() => ActiveConfiguration;
        public void EnumRelatedBodies2() { }
        public object GetBodies2(int bodyType, bool visibleOnly) => Bodies;
    }

    public class Configuration
    {
        public Component2 RootComponent { get; set; }

        public object GetRootComponent() => RootComponent;
    }

    public class Component2
    {
        public string PathName { get; set; }
        public string ReferencedConfiguration { get; set; }
        public MathTransform Transform2 { get; set; }
        public double[] MaterialPropertyValues { get; set; }
        public ModelDoc2 Part { get; set; }
        public Component2[] Children { get; set; } = [];

        public string GetPathName() => PathName;
        public object GetModelDoc2() => Part;
        public object GetChildren() => Children;

        // null where the component has no part: the root or a sub-assembly
        public object GetBodies2(int bodyType) => Part?.Bodies;
    }

    public class Body2
    {
        public string Name { get; set; }
        public double[] MaterialPropertyValues2 { get; set; }
        public Face2[] Faces { get; set; } = [];

        public int GetFaceCount() => Faces.Length;
        public object GetTessellation(object faceList) => new Tessellation(Faces);

        public object GetFirstFace()
        {
            for (int i = 0; i + 1 < Faces.Length; i++)
            {
                Faces[i].next = Faces[i + 1];
            }

            return Faces.FirstOrDefault();
        }
    }

    public class Face2
    {
        internal Face2 next;

        public Feature Feature { get; set; }
        public double[] MaterialPropertyValues { get; set; }
        public double[][] Points { get; set; }

        public Feature GetFeature() => Feature;
        public object GetNextFace() => next;
    }

    public class Feature
    {
        public string Name { get; set; }
        public double[] MaterialPropertyValues { get; set; }

        public object GetMaterialPropertyValues2(int configOption, object configNames) => MaterialPropertyValues;
    }

    public class Tessellation
    {
        readonly Face2[] faces;
        readonly List<double[]> vertices = new List<double[]>();
        readonly List<int[]> fins = new List<int[]>();
        readonly List<int[]> facets = new List<int[]>();
        readonly Dictionary<Face2, int[]> faceFacets = new Dictionary<Face2, int[]>();

        public Tessellation(Face2[] faces)
        {
            this.faces = faces;
        }

        public bool NeedFaceFacetMap { get; set; }
        public double CurveChordAngleTolerance { get; set; }
        public double CurveChordTolerance { get; set; }
        public bool ImprovedQuality { get; set; }
        public int MatchType { get; set; }
        public double MaxFacetWidth { get; set; }
        public double MinFacetWidth { get; set; }
        public double SurfacePlaneAngleTolerance { get; set; }
        public double SurfacePlaneTolerance { get; set; }

        // Each face's corners become vertices of their own; the facets fan out from its first corner.
        public void Tessellate()
        {
            foreach (Face2 face in faces)
            {
                int first = vertices.Count;

                vertices.AddRange(face.Points);

                var ids = new List<int>();

                for (int k = first + 1; k + 1 < vertices.Count; k++)
                {
                    ids.Add(facets.Count);

                    facets.Add(new[] { AddFin(first, k), AddFin(k, k + 1), AddFin(k + 1, first) });
                }

                faceFacets[face] = ids.ToArray();
            }
        }

        int AddFin(int start, int end)
        {
            fins.Add(new[] { start, end });

            return fins.Count - 1;
        }

        public int GetVertexCount() => vertices.Count;
        public object GetVertexPoint(int index) => vertices[index];
        public object GetFaceFacets(Face2 face) => faceFacets[face];
        public object GetFacetFins(int facet) => facets[facet];
        public object GetFinVertices(int fin) => fins[fin];
    }
}
