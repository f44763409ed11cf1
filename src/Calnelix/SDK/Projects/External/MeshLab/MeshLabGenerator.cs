/*
 * Turns filter objects into a MeshLab filter script file by reflection. Each filter's FilterName
 * attribute supplies its name, and each public property whose type appears in the supported-type
 * table becomes a typed parameter built by ParamHelper. Filters are gathered through the
 * constructors or Add, and GenrerteScript then wraps every one and serializes the whole script
 * with XmlSerializer into an indented file without an XML declaration.
 */
using Calnelix.SDK.Projects.External.MeshLab.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using System.Globalization;

namespace Calnelix.SDK.Projects.External.MeshLab
{
    /// <summary>
    /// Builds an MeshLab filter script from filter objects. Filters are written in the order they
    /// were added.
    /// </summary>
    public class MeshLabGenerator
    {
        /// <summary>
        /// This exposes the live list, so filters added or removed through it are included in the
        /// next GenrerteScript call.
        /// </summary>
        public List<IMeshLabFilter> Filters
        {
            get { return m_Filters; }
        }
        private readonly List<IMeshLabFilter> m_Filters = new List<IMeshLabFilter>();

        public MeshLabGenerator() { }

        public MeshLabGenerator(IMeshLabFilter filter)
        {
            Add(filter);
        }

        public MeshLabGenerator(IEnumerable<IMeshLabFilter> filters)
        {
            Add(filters);
        }

        public void Add(IMeshLabFilter filter)
        {
            m_Filters.Add(filter);
        }

        public void Add(IEnumerable<IMeshLabFilter> filters)
        {
            m_Filters.AddRange(filters);
        }
        public void GenrerteScript(string scpritFile)
        {
            // All filters are wrapped before the writer opens the file, so a filter lacking
            // FilterNameAttribute throws before the target file is created or overwritten.
            MeshScriprt script = new MeshScriprt();
            script.Filters = Filters.Select(f => GetXMLFilterWrapper(f)).ToList();
            XmlSerializer serializer = new XmlSerializer(typeof(MeshScriprt));
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // An empty prefix and namespace keep xmlns attributes out of the script.
            namespaces.Add(string.Empty, string.Empty);

            XmlWriterSettings ws = new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true };
            using (XmlWriter xmlWriter = XmlWriter.Create(scpritFile, ws))
            {
                serializer.Serialize(xmlWriter, script, namespaces);
            }
        }

        /// <summary>
        /// Only properties of these types become script parameters. Properties of other types are
        /// ignored.
        /// </summary>
        private static readonly Dictionary<Type, TypeParam> SuportedTypes = new Dictionary<Type, TypeParam>()
        {
            { typeof(int), TypeParam.RichInt },
            { typeof(float), TypeParam.RichFloat },
            { typeof(bool), TypeParam.RichBool },
            { typeof(BoundedFloat), TypeParam.RichAbsPerc },
        };


        public MeshFilter GetXMLFilterWrapper(IMeshLabFilter filter)
        {
            var ret = new MeshFilter();
            // Every filter class needs FilterName, because it supplies the name MeshLab knows the
            // filter by.
            var attr = filter.GetType().GetCustomAttributes(typeof(FilterNameAttribute), false).SingleOrDefault() as FilterNameAttribute;
            if(attr == null)
                    throw new Exception("Missing FilterNameAttribute on " + filter.GetType().ToString() );

            ret.Name = attr.Name;
            ret.Params = creatParameters(filter);

            return ret;
        }

        protected List<FilterParam> creatParameters(IMeshLabFilter filter)
        {
            List<FilterParam> parameters = new List<FilterParam>();
            // A property qualifies only if its declared type matches a key exactly, so an int? or
            // double property is skipped; parameter order follows GetProperties, which reflection
            // does not guarantee.
            foreach (var prop in filter.GetType().GetProperties().Where(p => SuportedTypes.Keys.Contains(p.PropertyType)).ToList())
            {
                var typeParam = SuportedTypes[prop.PropertyType];
                // The value is read from the filter when the script is generated, so changes made
                // to a filter after Add are still written.
                var param = ParamHelper.CreateParm(prop.GetValue(filter, null), typeParam);
                param.Name = ParamHelper.GetPpteName(prop);
                parameters.Add(param);
            }

            return parameters;
        }

        /// <summary>
        /// Floats use the invariant culture so the separator is always a dot, for example 0.5 gives
        /// "0.5" and never "0,5"; bools become "true" or "false".
        /// </summary>
        private string formatParameter(object obj)
        {
            if(obj is float)
                return ((float)obj).ToString(CultureInfo.InvariantCulture);

            if(obj is bool)
                return obj.ToString().ToLower();

            return obj.ToString();
        }

    }
}
