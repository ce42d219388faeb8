/*
 * Exercises DCM reading from XML Model documents. A scene mesh under Mesh or LegacyMesh, holding
 * encoded vertex and facet data, is loaded into a FacetModel, and a Relations Marker becomes a
 * Spline with its attributes and points. Unknown or old mesh element names and a null navigator
 * are rejected when the handler is constructed. A document without its payload fails to read.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Schema;
using System.Xml.XPath;
using Ciphers;
using LanlaZa.Mobile.DataStructures.Algebra;
using LanlaZa.Mobile.DataStructures.ThreeD;
using Xunit;

namespace LanlaZa.Mobile.DcmHandler.Tests
{
    public class DcmHandlerTests
    {
        // Unit square: vertices (0,0,0) (1,0,0) (1,1,0) (0,1,0); facets (0,1,2) and (3,1,0).
        private const string Vertices = "AAAAAAAAAAAAAAAAAACAPwAAAAAAAAAAAACAPwAAgD8AAAAAAAAAAAAAgD8AAAAA";
        private const string Facets = "BQAAAAABAAAAAgAAAAcDAAAA";
        // Points (0,1,2) (1,1,2) (2,1,2), each x, y, z and one more float.
        private const string Points = "AAAAAAAAgD8AAABAAAAAAAAAgD8AAIA/AAAAQAAAAAAAAABAAACAPwAAAEAAAAAA";

        private static XPathNavigator Navigator(string body)
        {
            // Wraps the body in the Model root, so each test writes only the inner XML.
            return new XPathDocument(new StringReader("<Model>" + body + "</Model>")).CreateNavigator();
        }

        private static XPathNavigator MeshDocument(string meshElement)
        {
            // Puts the same vertex and facet data under the given element name, so one document
            // shape covers both accepted and rejected layouts.
            return Navigator($"<Scene><ModelScene><{meshElement}><VertexData>{Vertices}</VertexData><FacetInfo>{Facets}</FacetInfo></{meshElement}></ModelScene></Scene>");
        }

        [Theory]
        [InlineData("Mesh")]
        [InlineData("LegacyMesh")]
        public void DcmModelHandlerReadsMesh(string meshElement)
        {
            var model = new FacetModel(0, 0);
            new DcmModelHandler(MeshDocument(meshElement)).LoadDcmModel(model);

            Assert.Equal(4, model.VertexCount);
            Assert.Equal(new Vector3f(1, 1, 0), model.Verts[2]);
            Assert.Equal(2, model.FacetCount);
            var facet = model.GetFacet(1);
            // Facet indices come back in the order they were stored, not reordered.
            Assert.Equal(new[] { 3, 1, 0 }, new[] { facet.V0Idx, facet.V1Idx, facet.V2Idx });
        }

        [Fact]
        public void SplineXmlImporterReadsMarkers()
        {
            var nav = Navigator("<Relations><Marker><Misc Value=\"1\"/><BallRadius Value=\"0.25\"/><IsCyclic Value=\"true\"/>" +
                $"<Name Value=\"PrepLineCrv\"/><Points>{Points}</Points></Marker></Relations>");
            var model = new FacetModel(0, 0);

            Assert.True(new SplineXmlImporter(nav).ReadSplines(model));

            var spline = Assert.Single(model.Splines);
            Assert.Equal("PrepLineCrv", spline.Name);
            Assert.Equal(1, spline.Misc);
            // BallRadius is read as a float from the Value attribute.
            Assert.Equal(0.25f, spline.BallRadius);
            Assert.True(spline.IsCyclic);
            Assert.Equal(new[] { new Vector3f(0, 1, 2), new Vector3f(1, 1, 2), new Vector3f(2, 1, 2) }, spline.ControlPoints);
        }

        [Fact]
        public void DcmModelHandlerRejectsUnknownAndOldLayoutsAndNullNavigator()
        {
            // The layout is checked in the constructor, before any load: an unknown element gives
            // the unknown-format message and OldMesh gives the unsupported-format one, both as
            // plain Exception.
            Assert.Equal(Resources.MSG_UNKNOWN_FORMAT, Assert.Throws<Exception>(() => new DcmModelHandler(MeshDocument("Other"))).Message);
            Assert.Equal(Resources.MSG_UNSUPPORTED_FORMAT, Assert.Throws<Exception>(() => new DcmModelHandler(MeshDocument("OldMesh"))).Message);
            // A null navigator surfaces as an XmlSchemaException, not an ArgumentNullException.
            Assert.Throws<XmlSchemaException>(() => new DcmModelHandler(null));
        }

        [Fact]
        public void DocumentReadingFailsWithoutThePayload()
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes("<Model/>")))
                Assert.Throws<NotSupportedException>(() => HpsAndDcmDocument.FromStream(stream));

            // The same missing payload makes a type initializer reached by the constructor fail,
            // so the runtime wraps the NotSupportedException in a TypeInitializationException.
            var e = Assert.Throws<TypeInitializationException>(() => new DcmHandler());
            Assert.IsType<NotSupportedException>(e.InnerException);
        }
    }
}
