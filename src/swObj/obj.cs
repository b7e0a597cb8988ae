/*
 * Exports the active SolidWorks part or assembly as Wavefront OBJ geometry with companion material
 * and info files. Main reads the output base path, a short name and optional tessellation settings
 * from the command line, then attaches to SolidWorks through COM. For an assembly, Traverse walks
 * the component tree twice: first only counting exporting components for progress, then calling
 * ExportObj for each. A part gets a single ExportObj call over its solid bodies. Each ExportObj
 * call writes a numbered .obj, an optional .mtl and an .inf file. Progress overwrites a .out file,
 * and a .stp file next to the output requests a stop.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using SolidWorks.Interop.sldworks;
using SolidWorks.Interop.swconst;
using System.Runtime.InteropServices;
using System.Globalization;

namespace Launcher
{
    static class Program
    {

        /// <summary>
        /// scal is 1/mm = 1000; part vertices, which the API reports in metres, are multiplied by
        /// it, so a point at 0.025 m is written as 25.000000.
        /// </summary>
        const double mm = 0.001;

        static double scal = 1.0 / mm;

        public static SldWorks swApp;

        /// <summary>
        /// Number of vertices already written to the current .obj; OBJ face indices count across
        /// the whole file, so faces of a later body must add the vertex counts of earlier bodies.
        /// Reset at the start of each ExportObj.
        /// </summary>
        static uint offset = 0;

        /// <summary>
        /// Count of components handled so far; the counting pass of Traverse raises it per
        /// exporting component, and in the export pass ExportObj raises it, feeding overall
        /// progress (num-1+perc)/totalnum.
        /// </summary>
        static uint num;

        /// <summary>
        /// Starts at 1 so a part export, which has no counting pass, divides progress by 1.
        /// </summary>
        static uint totalnum = 1;

        /// <summary>
        /// Suffix of the next output file set; raised only after ExportObj has written its files,
        /// so Main returns filenum-1 as the number of sets written.
        /// </summary>
        static int filenum = 1;

        static int level = 0;

        static string shortfilename = "file";

        /// <summary>
        /// Base path for every output file; shortfilename is used only inside the mtllib line of
        /// the .obj.
        /// </summary>
        static string filename = "file";

        static string options = "";

        /// <summary>
        /// Set when args[2] starts with "O="; then ExportObj applies all eight tessellation fields
        /// below instead of only MatchType.
        /// </summary>
        static bool cmdlineoptions = false;

        /// <summary>
        /// Defaults for the tessellation settings, overwritten in this order by the comma-separated
        /// values after "O=".
        /// </summary>
        static double m_CurveChordAngleTolerance = 0.5236;
        static double m_CurveChordTolerance = 0.000054;
        static bool m_ImprovedQuality = false;
        static int m_MatchType = 0;
        static double m_MaxFacetWidth = 0.0;
        static double m_MinFacetWidth = 0.0;
        static double m_SurfacePlaneAngleTolerance = 0.5336;
        static double m_SurfacePlaneTolerance = 0.000054;

        static MathUtility mathutil;

        static MathPoint pp;

        /// <summary>
        /// Set to 1 by isuserstop; Main then returns -3.
        /// </summary>
        static int stopped = 0;

        /// <summary>
        /// Recreates filename.out on each call (FileMode.Create truncates), so the file only ever
        /// holds the latest progress message.
        /// </summary>
        static void outmsg(string msg)
        {
            FileStream fs = new FileStream(filename + ".out", FileMode.Create, FileAccess.Write);

            if (fs != null)
            {
                byte[] b = Encoding.Default.GetBytes(msg);

                fs.Write(b, 0, b.Length);

                fs.Close();

            }

        }


        /// <summary>
        /// The .stp file is not removed here, so once it exists every later check returns true and
        /// each caller unwinds.
        /// </summary>
        static bool isuserstop()
        {

            if (System.IO.File.Exists(filename + ".stp"))
            {

                stopped = 1;

                return true;

            }

            return false;

        }

        /// <summary>
        /// Writes one file set for one component or part: vertices and per-face triangles into
        /// .obj, materials into .mtl, and name, parent file number and transform into .inf. A
        /// body's material is looked up from its first face's feature, then that face, then the
        /// body, then the component, and falls back to the caller's material. A user stop returns
        /// before any file is written and leaves filenum unchanged.
        /// </summary>
        static void ExportObj(int parent, Component2 comp,IModelDoc2 doc, string name,object bodies,double[] material,MathTransform transform)
        {
            StringBuilder sb = new StringBuilder();

            StringBuilder sbmtl = new StringBuilder();

            StringBuilder sbinf = new StringBuilder();
            
            // Raised before progress is computed; e.g. the 2nd of 4 components halfway through
            // gives (2-1+0.5)/4 = 0.375 overall.
            num++;

            sb.Append("# Solidworks to Virtual Universe\r\n");

            var varArray = (Array)bodies;

            // using length method to get the number of elements in an array
            int arrayLength = (bodies == null) ? 0 : varArray.Length;

            Body2 body;

            uint material_num = 1;

            offset = 0;

            // the mtllib line goes here once the bodies have shown whether there is a material
            int mtllibpos = sb.Length;
           

            // The referenced configuration name, when the component has one, is prefixed to the
            // name.
            if (comp == null || comp.ReferencedConfiguration == null)
            {
                sbinf.Append("#NAME=" + name + "\r\n");
            }
            else
            {
                sbinf.Append("#NAME=" + comp.ReferencedConfiguration + " " + name + "\r\n");
            }

            // -1 marks a top-level export; children get the file number of their parent's set.
            sbinf.Append("#PARENT=" + parent + "\r\n");

            if (transform != null)
            {

                // The 16 values of the transform's ArrayData are written in order with six
                // decimals and an invariant decimal point.
                double[] data = (double[])transform.ArrayData;

                sbinf.Append("#TRANSFORM");

                for (int i = 0; i < 16; i++)
                {
                    sbinf.Append(" " + data[i].ToString("0.000000", CultureInfo.InvariantCulture));

                    
                }

                sbinf.Append("\r\n");

            }

            for (int j = 0; j < arrayLength; j++)
            {
                body = (Body2)varArray.GetValue(j);

                // Progress message and stop check for every tenth body (j = 0, 10, 20, ...).
                if (j % 10 == 0)
                {
                    if (comp == null || comp.ReferencedConfiguration == null)
                    {
                        outmsg(name + " " + body.Name);
                    }
                    else
                    {
                        outmsg(comp.ReferencedConfiguration + " " + name + " " + body.Name);
                    }

                    if (isuserstop())
                    {
                        return;
                    }
                }

                sb.Append("\r\n");


                // A bare "g" line starts a group with no name before the body's vertices.
                sb.Append("#Body " + name + " " + body.Name + "\r\ng\r\n");


                // True when the material came from the component; the per-face lookup below is
                // then skipped so every face keeps that material.
                bool compmaterial = false;

                // The first face serves both the material lookup and as the start of the face loop
                // below.
                Face2 face = (Face2)body.GetFirstFace();

                double[] matprop = null;

                if (face != null)
                {

                    Feature feature = face.GetFeature();

                    if (feature != null)
                    {

                        var configs = doc.GetConfigurationNames();

                        matprop = (double[])feature.GetMaterialPropertyValues2(
                            (int)swInConfigurationOpts_e.swSpecifyConfiguration,
                            configs
                            );
                    }

                    // The code treats a first element of -1.0 as "no material set here" and moves
                    // on to the next source.
                    if (matprop == null || (matprop[0] == -1.0))
                    {
                        matprop = face.MaterialPropertyValues;
                    }
                }

                if (matprop == null || (matprop[0] == -1.0))
                {
                    matprop = (double[])body.MaterialPropertyValues2;
                }

                if (comp != null)
                {
                    if (matprop == null || (matprop[0] == -1.0))
                    {
                        matprop = comp.MaterialPropertyValues;

                        if (matprop != null && matprop[0] != -1.0)
                        {
                            compmaterial = true;
                        }
                    }
                }

                // The material parameter is overwritten and kept for later bodies, so a body with
                // no material of its own reuses the last one found or the caller's fallback.
                if (matprop != null)
                {
                    material = matprop;
                }

                string usemtl = "";

                // Array layout as read here: [0..2] colour, [3] ambient, [4] diffuse, [5]
                // specular, [6] shininess, [7] transparency. Ka, Kd and Ks are colour times
                // factor, e.g. red 0.8 with ambient 0.5 gives 0.400000; d is 1 - transparency, so
                // 0.25 gives 0.750000. usemtl is kept for faces without their own material.
                if (material != null)
                {
                    usemtl = "usemtl mat" + material_num + "\r\n";

                    sb.Append(usemtl);

                    sbmtl.Append("newmtl mat" + material_num + "\r\n");

                    double Red = material[0];
                    double Green = material[1];
                    double Blue = material[2];

                    sbmtl.Append("Ka " + (Red * material[3]).ToString("0.000000", CultureInfo.InvariantCulture) + " "
                                + (Green * material[3]).ToString("0.000000", CultureInfo.InvariantCulture) + " "
                                + (Blue * material[3]).ToString("0.000000", CultureInfo.InvariantCulture) + "\r\n");

                    sbmtl.Append("Kd " + (Red * material[4]).ToString("0.000000", CultureInfo.InvariantCulture) + " "
                                + (Green * material[4]).ToString("0.000000", CultureInfo.InvariantCulture) + " "
                                + (Blue * material[4]).ToString("0.000000", CultureInfo.InvariantCulture) + "\r\n");

                    sbmtl.Append("Ks " + (Red * material[5]).ToString("0.000000", CultureInfo.InvariantCulture) + " "
                                + (Green * material[5]).ToString("0.000000", CultureInfo.InvariantCulture) + " "
                                + (Blue * material[5]).ToString("0.000000", CultureInfo.InvariantCulture) + "\r\n");


                    sbmtl.Append("Ns " + material[6].ToString("0.000000", CultureInfo.InvariantCulture) + "\r\n");

                    sbmtl.Append("d " + (1.0 - material[7]).ToString("0.000000", CultureInfo.InvariantCulture) + "\r\n");



                    material_num++;
                }

                // NeedFaceFacetMap must be set before Tessellate so GetFaceFacets can map each
                // face to its facets below.
                Tessellation tess = (Tessellation)body.GetTessellation(null);

                tess.NeedFaceFacetMap = true;

                // Without command-line options only MatchType is set and the other settings keep
                // the tessellation's own values.
                if (cmdlineoptions)
                {
                    tess.CurveChordAngleTolerance = m_CurveChordAngleTolerance;
                    tess.CurveChordTolerance = m_CurveChordTolerance;
                    tess.MatchType = m_MatchType;
                    tess.ImprovedQuality = m_ImprovedQuality;
                    tess.MaxFacetWidth = m_MaxFacetWidth;
                    tess.MinFacetWidth = m_MinFacetWidth;
                    tess.SurfacePlaneAngleTolerance = m_SurfacePlaneAngleTolerance;
                    tess.SurfacePlaneTolerance = m_SurfacePlaneTolerance;
                }
                else
                {
                    tess.MatchType = 0;
                }

                tess.Tessellate();


                // All of the body's vertices are written first, in tessellation index order
                // 0..count-1, which the face lines refer to.
                System.Int64 vertexcount = tess.GetVertexCount();


                for (System.Int64 i = 0; i < vertexcount; i++)
                {
                    // Vertices cover the first half of the body's progress: with 101 vertices, i =
                    // 50 gives 50/100/2 = 0.25. Message format is "name body:body progress:overall
                    // progress".
                    double perc = i * 1.0 / (vertexcount - 1) / 2.0;

                    outmsg(name + " " + body.Name + ":" + perc.ToString("0.000000", CultureInfo.InvariantCulture) + ":" + ((num - 1 + perc) / totalnum).ToString("0.000000", CultureInfo.InvariantCulture));

                    if (isuserstop())
                    {
                        return;
                    }

                    double[] point = (double[])tess.GetVertexPoint((int)i);

                    // Component vertices are written unscaled alongside a transform in the .inf;
                    // part vertices, with no transform, are scaled to millimetres.
                    if (transform != null)
                    {

                        sb.Append("v " + point[0].ToString("0.000000", CultureInfo.InvariantCulture) + " "
                                    + point[1].ToString("0.000000", CultureInfo.InvariantCulture) + " "
                                    + point[2].ToString("0.000000", CultureInfo.InvariantCulture) + "\r\n");

                    }
                    else
                    {

                        sb.Append("v " + (point[0] * scal).ToString("0.000000", CultureInfo.InvariantCulture) + " "
                                    + (point[1] * scal).ToString("0.000000", CultureInfo.InvariantCulture) + " "
                                    + (point[2] * scal).ToString("0.000000", CultureInfo.InvariantCulture) + "\r\n");

                    }
                }

                // 1-based face counter used in group names and for the second half of progress.
                System.Int64 realcount = 0;

                int numface = body.GetFaceCount();

                while (face != null)
                {
                    // Faces cover progress 0.5 to 1.0 for the body.
                    double perc = 0.5 + realcount * 1.0 / (numface - 1) / 2.0;

                    outmsg(name + " " + body.Name + ":" + perc.ToString("0.000000", CultureInfo.InvariantCulture) + ":" + ((num - 1 + perc) / totalnum).ToString("0.000000", CultureInfo.InvariantCulture));
                    
                    if (isuserstop())
                    {
                        return;
                    }

                    realcount++;

                    Feature feature = face.GetFeature();

                    // Each face becomes its own group named by body, feature and face number.
                    sb.Append("g " + body.Name + " " + feature.Name + " face" + realcount + "\r\n");
                            
                    // A face whose feature or face carries a material gets a new matN entry, even
                    // when identical to an earlier one; otherwise the body-level usemtl line is
                    // repeated, which is empty if the body had no material.
                    if (!compmaterial)
                    {
                        matprop = null;

                        if (face != null)
                        {

                            Feature feature2 = face.GetFeature();

                            if (feature2 != null)
                            {

                                var configs = doc.GetConfigurationNames();
                                
                                matprop = (double[])feature2.GetMaterialPropertyValues2(
                                    (int)swInConfigurationOpts_e.swSpecifyConfiguration,
                                    configs
                                    );
                            }

                            if (matprop == null || (matprop[0] == -1.0))
                            {
                                matprop = face.MaterialPropertyValues;
                            }
                        }

                        if (matprop != null && (matprop[0] != -1.0))
                        {

                            material = matprop;

                            sb.Append("usemtl mat" + material_num + "\r\n");

                            sbmtl.Append("newmtl mat" + material_num + "\r\n");

                            double Red = material[0];
                            double Green = material[1];
                            double Blue = material[2];

                            sbmtl.Append("Ka " + (Red * material[3]).ToString("0.000000", CultureInfo.InvariantCulture) + " "
                                        + (Green * material[3]).ToString("0.000000", CultureInfo.InvariantCulture) + " "
                                        + (Blue * material[3]).ToString("0.000000", CultureInfo.InvariantCulture) + "\r\n");

                            sbmtl.Append("Kd " + (Red * material[4]).ToString("0.000000", CultureInfo.InvariantCulture) + " "
                                        + (Green * material[4]).ToString("0.000000", CultureInfo.InvariantCulture) + " "
                                        + (Blue * material[4]).ToString("0.000000", CultureInfo.InvariantCulture) + "\r\n");

                            sbmtl.Append("Ks " + (Red * material[5]).ToString("0.000000", CultureInfo.InvariantCulture) + " "
                                        + (Green * material[5]).ToString("0.000000", CultureInfo.InvariantCulture) + " "
                                        + (Blue * material[5]).ToString("0.000000", CultureInfo.InvariantCulture) + "\r\n");


                            sbmtl.Append("Ns " + material[6].ToString("0.000000", CultureInfo.InvariantCulture) + "\r\n");

                            sbmtl.Append("d " + (1.0 - material[7]).ToString("0.000000", CultureInfo.InvariantCulture) + "\r\n");

                            material_num++;

                        }
                        else
                        {
                            sb.Append(usemtl);
                        }

                    }

                    

                    // Each facet has three fins; the first vertex of each fin gives a triangle
                    // corner, shifted by offset and by 1 for OBJ's 1-based indices. E.g. after a
                    // first body with 120 vertices, vertex 0 of the second body is written as 121.
                    int[] varFacet = (int[])tess.GetFaceFacets(face);

                    if (varFacet != null)
                    {

                        int facet_size = varFacet.Length;

                        for (int facet = 0; facet < facet_size; facet++)
                        {

                            int[] fin = (int[])tess.GetFacetFins(varFacet[facet]);

                            int varVertice = ((int[])tess.GetFinVertices(fin[0]))[0];

                            int varVertice2 = ((int[])tess.GetFinVertices(fin[1]))[0];

                            int varVertice3 = ((int[])tess.GetFinVertices(fin[2]))[0];

                            sb.Append("f " + (offset + 1 + varVertice) + " " + (offset + 1 + varVertice2) + " " + (offset + 1 + varVertice3) + "\r\n");

                        }

                    }

                    face = (Face2)face.GetNextFace();

                }

                // Advances by this body's vertex count so the next body's indices follow on.
                offset += (uint)tess.GetVertexCount();

            }
            



            // The mtllib line goes in right after the header so it comes before every usemtl; it
            // is written only if some material was found or passed in.
            if (material != null)
            {
                sb.Insert(mtllibpos, "mtllib " + shortfilename + filenum + ".mtl\r\n");

            }

            // Files share the base path plus filenum, e.g. filename "out" and filenum 3 give
            // out3.obj, out3.mtl and out3.inf.
            FileStream objf = new FileStream(filename + filenum + ".obj", FileMode.Create, FileAccess.Write);

            if (objf != null)
            {
                byte[] b = Encoding.Default.GetBytes(sb.ToString());

                objf.Write(b, 0, b.Length);

                objf.Close();

            }

            if (material != null)
            {

                FileStream mtlf = new FileStream(filename + filenum + ".mtl", FileMode.Create, FileAccess.Write);

                if (mtlf != null)
                {
                    byte[] b = Encoding.Default.GetBytes(sbmtl.ToString());

                    mtlf.Write(b, 0, b.Length);

                    mtlf.Close();

                }

            }

            FileStream inff = new FileStream(filename + filenum + ".inf", FileMode.Create, FileAccess.Write);

            if (inff != null)
            {
                byte[] b = Encoding.Default.GetBytes(sbinf.ToString());

                inff.Write(b, 0, b.Length);

                inff.Close();

            }

            // Raised only after all writes, so Traverse can read the just-written set's number as
            // filenum-1.
            filenum++;

        }

        /// <summary>
        /// Depth-first walk of the component tree. A component with solid bodies is exported with
        /// its bodies and transform; one without bodies but with children gets a set holding only
        /// its name and transform; others write nothing. With onlycollect set it only counts what
        /// would be exported. Returns -1 on a user stop, and every caller up the recursion returns
        /// -1 at once.
        /// </summary>
        static int Traverse(int parent, Component2 comp, bool onlycollect)
        {

            
            level++;

            // The code treats a null body array as a component with no solid bodies.
            var varArray = (Array)comp.GetBodies2((int)swBodyType_e.swSolidBody);

            var children = (Array)comp.GetChildren();

            int number = children.Length;

            if (varArray != null)
            {
                var part = (PartDoc)comp.GetModelDoc2();

                var doc = (IModelDoc2)comp.GetModelDoc2();

                // Reduces the document path to its file name without extension, e.g.
                // "...\\bracket.sldprt" becomes "bracket".
                string name = doc.GetPathName();
                int index = name.LastIndexOf('\\');
                name = name.Substring(index + 1);
                index = name.LastIndexOf('.');
                name = name.Substring(0, index);

                if (onlycollect)
                {
                    num++;
                }
                else
                {
                    // The part document's material is the last fallback for bodies without their
                    // own.
                    ExportObj(parent, comp, doc, name, varArray, (double[])part.MaterialPropertyValues, comp.Transform2);
                }
            }
            else if (number > 0)
            {

                string name = comp.GetPathName();
                int index = name.LastIndexOf('\\');
                name = name.Substring(index + 1);
                index = name.LastIndexOf('.');
                name = name.Substring(0, index);

                if (onlycollect)
                {
                    num++;
                }
                else
                {
                    // No document and no bodies: the .obj holds only the header, while the .inf
                    // carries the name, parent and transform.
                    ExportObj(parent, comp, null, name, null, null, comp.Transform2);

                }
            }

            int i;
            // Read after this component's own export, so it is this component's file number; if
            // this component wrote nothing it is the number of the last set written. In the
            // counting pass filenum does not change.
            int childparent = filenum-1;

            for (i = 0; i < number; i++)
            {

                // Stop check before each child, so a stop is seen between components as well as
                // inside ExportObj.
                if (isuserstop())
                {
                    level--;
                    return -1;
                }

                if (Traverse(childparent,(Component2)children.GetValue(i),onlycollect) < 0)
                {
                    level--;

                    return -1;
                }
            }

            level--;

            return 0;
        }

        /// <summary>
        /// Reads the field from pos up to the next comma or the end, parses it as an
        /// invariant-culture double, and leaves pos after the comma. Returns true only if text
        /// remains. For "O=0.5,0.0001" the first call reads "0.5", sets pos to 6 and returns true;
        /// the second reads "0.0001" and returns false. A field that is not a number throws.
        /// </summary>
        static bool getparad(string options, ref int pos, ref int oldpos, ref double d)
        {

            oldpos = pos;

            while (pos < options.Length && options.Substring(pos, 1) != ",")
            {
                pos++;
            }

            string str;

            if (pos < options.Length)
            {
                str = options.Substring(oldpos, pos - oldpos);
            }
            else
            {
                str = options.Substring(oldpos);
            }
            d = Convert.ToDouble(str, CultureInfo.InvariantCulture);

            pos++; 

            if (pos < options.Length)
            {
                return true;
            }

            return false;
        }


        /// <summary>
        /// Same field scan as getparad; the field is parsed as an integer and any nonzero value
        /// gives true.
        /// </summary>
        static bool getparab(string options, ref int pos, ref int oldpos, ref bool b)
        {

            oldpos = pos;

            while (pos < options.Length && options.Substring(pos, 1) != ",")
            {
                pos++;
            }

            string str;

            if (pos < options.Length)
            {
                str = options.Substring(oldpos, pos - oldpos);
            }
            else
            {
                str = options.Substring(oldpos);
            }

            if (Convert.ToInt32(str) == 0)
            {
                b = false;
            }
            else
            {
                b = true;
            }

            pos++;

            if (pos < options.Length)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same field scan as getparad, storing the field as an integer.
        /// </summary>
        static bool getparai(string options, ref int pos, ref int oldpos, ref int i)
        {

            oldpos = pos;

            while (pos < options.Length && options.Substring(pos, 1) != ",")
            {
                pos++;
            }

            string str;

            if (pos < options.Length)
            {
                str = options.Substring(oldpos, pos - oldpos);
            }
            else
            {
                str = options.Substring(oldpos);
            }
            i =Convert.ToInt32(str);
            
            pos++;

            if (pos < options.Length)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Arguments are the output base path, the short name used in mtllib lines, and optional
        /// "O=" tessellation values. Returns -1 without an application, -2 without an active
        /// document, -3 after a user stop, otherwise the number of file sets written.
        /// </summary>
        static int Main(string[] args)
        {

            if (args.Length > 0)
            {

                filename = args[0];

            }

            if (args.Length > 1)
            {

                shortfilename = args[1];

            }

            if (args.Length>2)
            {

                options = args[2];

                // The && chain stops after the first call that finds no more text. With three
                // values, the remaining five settings keep their defaults, yet cmdlineoptions is
                // still set, so those defaults are applied explicitly.
                if ((options.Length >= 3) && (options.Substring(0, 2) == "O="))
                {

                    int pos = 2;

                    int oldpos = pos;

                    cmdlineoptions = true;

                    if (getparad(options, ref pos, ref oldpos, ref m_CurveChordAngleTolerance)
                    && getparad(options, ref pos, ref oldpos, ref m_CurveChordTolerance)
                    && getparab(options, ref pos, ref oldpos, ref m_ImprovedQuality)
                    && getparai(options, ref pos, ref oldpos, ref m_MatchType)
                    && getparad(options, ref pos, ref oldpos, ref m_MaxFacetWidth)
                    && getparad(options, ref pos, ref oldpos, ref m_MinFacetWidth)
                    && getparad(options, ref pos, ref oldpos, ref m_SurfacePlaneAngleTolerance))
                    {
                        getparad(options, ref pos, ref oldpos, ref m_SurfacePlaneTolerance);
                    }

                }

            }

            // The application is created through COM from the class id, with the SldWorks type
            // used if that lookup yields null.
            object obj = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("7FF07B79-B555-4072-B882-6251ED7BF085")) ?? typeof(SldWorks));

            swApp = (SldWorks)obj;

            if (swApp == null)
            {
                return -1;
            }

             
            mathutil = (MathUtility)swApp.GetMathUtility();

            swApp.Visible = true;

            var doc = swApp.ActiveDoc as ModelDoc2;

            if (doc == null)
            {
                return -2;
            }

            int doctype = ((IModelDoc2)doc).GetType();

            // The first pass only counts exporting components to set totalnum; num is then reset
            // so the export pass counts again from zero.
            if (doctype == (int)swDocumentTypes_e.swDocASSEMBLY)
            {
                var config = (Configuration)doc.GetActiveConfiguration();

                Component2 root = (Component2)config.GetRootComponent();

                Traverse(-1,root,true);

                totalnum = num;

                num = 0;

                Traverse(-1, root, false);

            }


            // A part is exported once with no component and no transform, so its vertices are
            // scaled to millimetres.
            if (doctype == (int)swDocumentTypes_e.swDocPART)
            {

                var part = (PartDoc)doc;

                string name = doc.MaterialUserName.ToString();

                string s = doc.GetPathName();
                int index = s.LastIndexOf('\\');
                s = s.Substring(index + 1);
                index = s.LastIndexOf('.');
                s = s.Substring(0, index);

                part.EnumRelatedBodies2();

                // The second argument of GetBodies2 limits the export to visible solid bodies.
                ExportObj(-1, null, doc, s, part.GetBodies2((int)swBodyType_e.swSolidBody, true), (double[])part.MaterialPropertyValues, null);
                
            }

            swApp = null;

            if (stopped==1)
            {
                return -3;
            }

            // Each completed ExportObj raised filenum once, e.g. three sets leave filenum at 4 and
            // return 3.
            return (filenum-1);
        }
    }
}
