// Stand-in for the CAD Exchanger SDK: the format readers. STL_Reader and OBJ_Reader read ASCII meshes;
// every other reader refuses its file, as the CAD kernel behind them can't be had.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace cadex
{
    public class Base_ReaderParameters
    {
        public bool ReadPMI { get; private set; }
        public bool DelayedConversion { get; private set; }
        public bool ReadDrawing { get; private set; }
        public void SetReadPMI(bool p_value) { ReadPMI = p_value; }
        public void SetDelayedConversion(bool p_value) { DelayedConversion = p_value; }
        public void SetReadDrawing(bool p_value) { ReadDrawing = p_value; }
    }

    /// <summary>Reads a file (ReadFile) and then moves what it read into a model (Transfer).</summary>
    public class Base_Reader
    {
        protected Base_ReaderParameters m_parameters;
        protected Base_ProgressStatus m_status;
        protected readonly List<ModelData_SceneGraphElement> m_read = new List<ModelData_SceneGraphElement>();

        public void SetParameters(Base_ReaderParameters p_parameters) { m_parameters = p_parameters; }
        public void SetProgressStatus(Base_ProgressStatus p_status) { m_status = p_status; }
        /// <summary>
        /// Gives a zero native pointer in this stub, while the SDK's wrapper hands back the pointer
        /// of the native reader object it wraps.
        /// </summary>
        public static HandleRef getCPtr(Base_Reader p_reader) { return new HandleRef(p_reader, IntPtr.Zero); }

        /// <summary>The formats of the CAD kernel are refused.</summary>
        public virtual bool ReadFile(Base_UTF16String p_fileName) { return false; }

        public bool Transfer(ModelData_Model p_model)
        {
            if (m_read.Count == 0) return false;
            foreach (var element in m_read) p_model.AddRoot(element);
            m_read.Clear();
            return true;
        }

        /// <summary>Adds one part holding a poly representation of the triangles read.</summary>
        protected void AddPart(string p_name, string p_file, List<float> p_coordinates, List<int> p_indices)
        {
            if (p_indices.Count == 0) return;
            var set = new ModelData_IndexedTriangleSet();
            set.Coordinates.AddRange(p_coordinates);
            set.Indices.AddRange(p_indices);
            var poly = new ModelData_PolyRepresentation();
            poly.Get().Append(set);
            var part = new ModelData_Part(new Base_UTF16String(p_name));
            part.AddRepresentation(poly);
            var properties = new ModelData_PropertyTable();
            properties.Add(new Base_UTF16String("Source"), new Base_UTF16String(Path.GetFileName(p_file)));
            properties.Add(new Base_UTF16String("Triangles"), set.NumberOfFaces());
            part.AddProperties(properties);
            m_read.Add(part);
        }

        protected static float ParseFloat(string p_text) { return float.Parse(p_text, NumberStyles.Float, CultureInfo.InvariantCulture); }
    }

    public class ModelData_ModelReader
    {
        private readonly List<Base_ReaderParameters> m_parameters = new List<Base_ReaderParameters>();
        public void SetReaderParameters(Base_ReaderParameters p_parameters) { m_parameters.Add(p_parameters); }
    }

    /// <summary>ASCII STL: one part a solid, from its facets' vertices.</summary>
    public class STL_Reader : Base_Reader
    {
        public override bool ReadFile(Base_UTF16String p_fileName)
        {
            string file = p_fileName.ToString();
            m_read.Clear();
            string[] lines;
            try { lines = File.ReadAllLines(file); }
            catch (IOException) { return false; }
            if (lines.Length == 0 || !lines[0].TrimStart().StartsWith("solid")) return false;
            string name = null;
            var coordinates = new List<float>();
            var indices = new List<int>();
            int facetVertices = 0;
            try
            {
                foreach (var line in lines)
                {
                    var words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0) continue;
                    switch (words[0])
                    {
                        case "solid":
                            name = words.Length > 1 ? string.Join(" ", words, 1, words.Length - 1) : Path.GetFileNameWithoutExtension(file);
                            break;
                        case "outer":
                            facetVertices = 0;
                            break;
                        case "vertex":
                            coordinates.Add(ParseFloat(words[1])); coordinates.Add(ParseFloat(words[2])); coordinates.Add(ParseFloat(words[3]));
                            indices.Add(coordinates.Count / 3 - 1);
                            facetVertices++;
                            break;
                        case "endloop":
                            if (facetVertices != 3) return false;
                            break;
                        case "endsolid":
                            AddPart(name, file, coordinates, indices);
                            coordinates = new List<float>();
                            indices = new List<int>();
                            break;
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
            {
                m_read.Clear();
                return false;
            }
            return m_read.Count > 0;
        }
    }

    /// <summary>OBJ: vertices (v) and faces (f, fanned into triangles), one part an object or group.</summary>
    public class OBJ_Reader : Base_Reader
    {
        public override bool ReadFile(Base_UTF16String p_fileName)
        {
            string file = p_fileName.ToString();
            m_read.Clear();
            string[] lines;
            try { lines = File.ReadAllLines(file); }
            catch (IOException) { return false; }
            var vertices = new List<float>();
            string name = Path.GetFileNameWithoutExtension(file);
            var coordinates = new List<float>();
            var indices = new List<int>();
            var used = new Dictionary<int, int>();
            try
            {
                foreach (var line in lines)
                {
                    var words = line.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length == 0 || words[0].StartsWith("#")) continue;
                    switch (words[0])
                    {
                        case "v":
                            vertices.Add(ParseFloat(words[1])); vertices.Add(ParseFloat(words[2])); vertices.Add(ParseFloat(words[3]));
                            break;
                        case "o":
                        case "g":
                            AddPart(name, file, coordinates, indices);
                            name = words.Length > 1 ? words[1] : name;
                            coordinates = new List<float>();
                            indices = new List<int>();
                            used.Clear();
                            break;
                        case "f":
                            var face = new List<int>();
                            for (int i = 1; i < words.Length; i++)
                            {
                                int v = int.Parse(words[i].Split('/')[0], CultureInfo.InvariantCulture);
                                v = v < 0 ? vertices.Count / 3 + v : v - 1;
                                if (v < 0 || v >= vertices.Count / 3) return false;
                                if (!used.TryGetValue(v, out int local))
                                {
                                    used.Add(v, local = coordinates.Count / 3);
                                    coordinates.AddRange(vertices.GetRange(v * 3, 3));
                                }
                                face.Add(local);
                            }
                            for (int i = 1; i + 1 < face.Count; i++) indices.AddRange(new[] { face[0], face[i], face[i + 1] });
                            break;
                    }
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentOutOfRangeException || e is IndexOutOfRangeException)
            {
                m_read.Clear();
                return false;
            }
            AddPart(name, file, coordinates, indices);
            return m_read.Count > 0;
        }
    }
    public class A3DS_ReaderParameters : Base_ReaderParameters { }
    public class A3DS_Reader : Base_Reader { }
    public class X3MF_ReaderParameters : Base_ReaderParameters { }
    public class X3MF_Reader : Base_Reader { }
    public class ACIS_ReaderParameters : Base_ReaderParameters { }
    public class ACIS_Reader : Base_Reader { }
    public class BRep_ReaderParameters : Base_ReaderParameters { }
    public class BRep_Reader : Base_Reader { }
    public class CAT_ReaderParameters : Base_ReaderParameters
    {
        /// <summary>
        /// The flag is dropped in this stub, whereas in the SDK it decides whether the CATIA reader
        /// imports hidden objects.
        /// </summary>
        public void SetImportHiddenObjects(bool p_value) { }
    }
    public class CAT_Reader : Base_Reader { }
    public class Collada_ReaderParameters : Base_ReaderParameters { }
    public class Collada_Reader : Base_Reader { }
    public class Creo_ReaderParameters : Base_ReaderParameters { }
    public class Creo_Reader : Base_Reader { }
    public class DWG_ReaderParameters : Base_ReaderParameters { }
    public class DWG_Reader : Base_Reader { }
    public class DXF_ReaderParameters : Base_ReaderParameters { }
    public class DXF_Reader : Base_Reader { }
    public class FBX_ReaderParameters : Base_ReaderParameters { }
    public class FBX_Reader : Base_Reader { }
    public class X3DPDF_ReaderParameters : Base_ReaderParameters { }
    public class X3DPDF_Reader : Base_Reader { }
    public class INV_ReaderParameters : Base_ReaderParameters { }
    public class INV_Reader : Base_Reader { }
    public class GLTF_ReaderParameters : Base_ReaderParameters { }
    public class GLTF_Reader : Base_Reader { }
    public class IFC_ReaderParameters : Base_ReaderParameters { }
    public class IFC_Reader : Base_Reader { }
    public class IGES_ReaderParameters : Base_ReaderParameters { }
    public class IGES_Reader : Base_Reader { }
    public class JT_ReaderParameters : Base_ReaderParameters { }
    public class JT_Reader : Base_Reader { }
    public class NX_ReaderParameters : Base_ReaderParameters { }
    public class NX_Reader : Base_Reader { }
    public class OBJ_ReaderParameters : Base_ReaderParameters { }
    public class Para_ReaderParameters : Base_ReaderParameters { }
    public class Para_Reader : Base_Reader { }
    public class Rhino_ReaderParameters : Base_ReaderParameters { }
    public class Rhino_Reader : Base_Reader { }
    public class SLD_ReaderParameters : Base_ReaderParameters { }
    public class SLD_Reader : Base_Reader { }
    public class SLDE_ReaderParameters : Base_ReaderParameters { }
    public class SLDE_Reader : Base_Reader { }
    public class DS3DXML_ReaderParameters : Base_ReaderParameters { }
    public class DS3DXML_Reader : Base_Reader { }
    public class STEP_ReaderParameters : Base_ReaderParameters
    {
        public enum BRepRepresentationType { Exact, Approximate }
        /// <summary>
        /// The chosen type is dropped in this stub, whereas in the SDK it steers which B-Rep
        /// representation the STEP reader prefers.
        /// </summary>
        public void SetPreferredBRepRepresentationType(BRepRepresentationType p_type) { }
    }
    public class STEP_Reader : Base_Reader { }
    public class STL_ReaderParameters : Base_ReaderParameters { }
    public class U3D_ReaderParameters : Base_ReaderParameters { }
    public class U3D_Reader : Base_Reader { }
    public class VRML_ReaderParameters : Base_ReaderParameters { }
    public class VRML_Reader : Base_Reader { }
    public class X3D_ReaderParameters : Base_ReaderParameters { }
    public class X3D_Reader : Base_Reader { }
    public class PLY_ReaderParameters : Base_ReaderParameters { }
    public class PLY_Reader : Base_Reader { }
    public class PRC_ReaderParameters : Base_ReaderParameters { }
    public class PRC_Reader : Base_Reader { }
    public class Revit_ReaderParameters : Base_ReaderParameters { }
    public class Revit_Reader : Base_Reader { }
}
