using System;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using LanlaZa.Mobile.DataStructures.ThreeD;
using LanlaZa.Mobile.DataStructures.Algebra;
using LanlaZa.Mobile.DataStructures;

namespace Ciphers
{
    /// <summary>
    /// Turns the Marker elements under Relations into Spline objects. Each required child element
    /// must be present with a non-empty value, or an XmlSchemaException is thrown.
    /// </summary>
    internal class SplineXmlImporter
    {
        private readonly XPathNodeIterator _markersIterator;
        private readonly bool _splinesSectionExists;

        public SplineXmlImporter(XPathNavigator rootNavigator)
        {
            rootNavigator.MoveToRoot();
            if (rootNavigator == null)
            {
                throw new XmlSchemaException("There are no objects in the file");
            }

            // Relations is looked up under the document element, not at any deeper level.
            rootNavigator.MoveToFirstChild();
            var relationsNavigator = rootNavigator.SelectSingleNode("Relations");
            // With no Relations section the flag stays false, so ReadSplines returns false and
            // leaves the model untouched.
            if (relationsNavigator == null)
                return;

            _markersIterator = relationsNavigator.Select("Marker");
            
            if (relationsNavigator.HasChildren && _markersIterator != null)
                _splinesSectionExists = true;
        }

        /// <summary>
        /// Interprets a .dcm file and adds the content to the facet model.
        /// </summary>
        /// <param name="model">Facet model to add the content to</param>
        /// <returns>True if any content was interpret. False otherwise.</returns>
        public bool ReadSplines(IFacetModel model)
        {
            if (!_splinesSectionExists)
                return false;

            bool hasNext = _markersIterator.MoveNext();
            while (hasNext)
            {
                var markerNavigator = _markersIterator.Current;
                if (markerNavigator != null)
                {
                    var miscNavigator = markerNavigator.SelectSingleNode("Misc");
                    if (miscNavigator == null)
                    {
                        throw new XmlSchemaException("Invalid Splines normals order"); // Something is wrong with input data, exit 
                    }

                    // GetAttribute returns an empty string for a missing attribute, so this check
                    // covers both absent and empty values.
                    var miscAttribute = miscNavigator.GetAttribute("Value", "");
                    if (string.IsNullOrEmpty(miscAttribute))
                    {
                        throw new XmlSchemaException("Invalid Splines normals order"); // Something is wrong with input data, exit 
                    }

                    var ballRadiusNavigator = markerNavigator.SelectSingleNode("BallRadius");
                    if (ballRadiusNavigator == null)
                    {
                        throw new XmlSchemaException("Invalid Splines ball radius"); // Something is wrong with input data, exit 
                    }

                    var ballRadiusAttribute = ballRadiusNavigator.GetAttribute("Value", "");
                    if (string.IsNullOrEmpty(ballRadiusAttribute))
                    {
                        throw new XmlSchemaException("Invalid Splines ball radius"); // Something is wrong with input data, exit 
                    }

                    var isCyclicNavigator = markerNavigator.SelectSingleNode("IsCyclic");
                    if (isCyclicNavigator == null)
                    {
                        throw new XmlSchemaException("Invalid Splines is cyclic"); // Something is wrong with input data, exit 
                    }

                    var isCyclicAttribute = isCyclicNavigator.GetAttribute("Value", "");
                    if (string.IsNullOrEmpty(isCyclicAttribute))
                    {
                        throw new XmlSchemaException("Invalid Splines is cyclic"); // Something is wrong with input data, exit 
                    }

                    var nameNavigator = markerNavigator.SelectSingleNode("Name");
                    if (nameNavigator == null)
                    {
                        throw new XmlSchemaException("Invalid Splines name"); // Something is wrong with input data, exit 
                    }

                    var nameAttribute = nameNavigator.GetAttribute("Value", "");
                    if (string.IsNullOrEmpty(nameAttribute))
                    {
                        throw new XmlSchemaException("Invalid Splines name"); // Something is wrong with input data, exit 
                    }

                    var pointsNodeValue = markerNavigator.SelectSingleNode("Points")?.Value;
                    if (string.IsNullOrEmpty(pointsNodeValue))
                    {
                        throw new XmlSchemaException("Invalid Splines control points"); // Something is wrong with input data, exit 
                    }

                    // Invalid base64 throws FormatException rather than XmlSchemaException.
                    var bytes = Convert.FromBase64String(pointsNodeValue);

                    // The en-US culture makes "." the decimal separator whatever the thread
                    // culture is. ToBoolean accepts "true" or "false" in any case and throws on
                    // anything else.
                    var spline = new Spline
                    {
                        Name = nameAttribute,
                        BallRadius = Convert.ToSingle(ballRadiusAttribute, new CultureInfo("en-US")),
                        IsCyclic = Convert.ToBoolean(isCyclicAttribute),
                        Misc = Convert.ToInt32(miscAttribute, new CultureInfo("en-US")),
                        ControlPoints = GetBytesAsListOfVector(bytes)
                    };
                    
                    // Splines from earlier markers stay in the model if a later marker throws.
                    model.Splines.Add(spline);
                }

                hasNext = _markersIterator.MoveNext();
            }

            return true;
        }

        private List<Vector3f> GetBytesAsListOfVector(byte[] bytes)
        {
            // Trailing bytes that do not fill a whole float are dropped, so 38 bytes give 9
            // floats. BitConverter reads in the machine's byte order.
            var rawFloats = new float[bytes.Length / 4];
            for (var i = 0; i < rawFloats.Length; i += 1)
            {
                rawFloats[i] = BitConverter.ToSingle(bytes, i * 4);
            }

            var vectorList = new List<Vector3f>();
            // With the three ++i steps and the loop's ++i, each point uses 4 floats (16 bytes):
            // X, Y, Z, then 1 skipped. If a group starting at i has fewer than 3 floats left, the
            // Y or Z read goes past the array.
            for (var i = 0; i < rawFloats.Length; ++i)
            {
                var vector = new Vector3f();
                vector.X = rawFloats[i];
                vector.Y = rawFloats[++i];
                vector.Z = rawFloats[++i];

                ++i;  //skip 1 extra float 

                vectorList.Add(vector);
            }

            return vectorList;
        }

    }
}
