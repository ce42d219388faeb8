/*
 * Checks the 3D data structures. Facet models built vertex by vertex get facet and per-vertex
 * normals, and a degenerate facet gets zero instead of a unit normal. Spline sets become tube
 * meshes, with too-short splines emptied and repeated neighbouring points handled. An affine
 * matrix built from three axis columns and a translation is checked for transforming, rotating and
 * inverting.
 */
using System;
using System.Collections.Generic;
using LanlaZa.Mobile.DataStructures.Algebra;
using LanlaZa.Mobile.DataStructures.ThreeD;
using Xunit;

namespace LanlaZa.Mobile.DataStructures.Tests
{
    public class DataStructuresTests
    {
        [Fact]
        public void FacetModelBuildsFacetsWithUnitNormals()
        {
            var model = new FacetModel(0, 0);
            model.VertexCreate(new Vector3f(0, 0, 0));
            model.VertexCreate(new Vector3f(1, 0, 0));
            model.VertexCreate(new Vector3f(1, 1, 0));
            model.VertexCreate(new Vector3f(0, 0, 1));
            // The cross product of the two edges from v0 gives the facet normal: for (0,1,2) it is
            // (1,0,0)×(1,1,0)=(0,0,1), and for (0,3,1) it is (0,0,1)×(1,0,0)=(0,1,0).
            model.FacetCreate(0, 1, 2);
            model.FacetCreate(0, 3, 1);

            model.NormalizeAllNormals();

            Assert.Equal(2, model.FacetCount);
            Assert.Equal(new Vector3f(0, 0, 1), model.GetFacet(0).Normal);
            Assert.Equal(new Vector3f(0, 1, 0), model.GetFacet(1).Normal);
            // Vertex 0 belongs to both facets, so its normal mixes (0,0,1) and (0,1,0); only its
            // unit length is checked.
            var shared = model.Normals[0];
            Assert.Equal(1.0, Math.Sqrt(shared.X * shared.X + shared.Y * shared.Y + shared.Z * shared.Z), 5);
            // Vertex 1 is the second index of facet 0, so its order in that facet is V1.
            Assert.Equal(VertexOrder.V1, model.GetVertex(1).GetVertexOrderForFacetID(0));
        }

        [Fact]
        public void DegenerateFacetGetsZeroNormal()
        {
            var model = new FacetModel(0, 0);
            model.VertexCreate(new Vector3f(0, 0, 0));
            model.VertexCreate(new Vector3f(1, 0, 0));
            model.VertexCreate(new Vector3f(2, 0, 0));
            model.FacetCreate(0, 1, 2);
            model.NormalizeAllNormals();

            // Three collinear points give a zero cross product, and the result stays zero rather
            // than being divided by its zero length.
            Assert.Equal(new Vector3f(0, 0, 0), model.GetFacet(0).Normal);
            Assert.Equal(new Vector3f(0, 0, 0), model.Normals[0]);
        }

        [Fact]
        public void SplinesBecomeTubesAndShortSplinesAreEmptied()
        {
            var spline = new Spline { ControlPoints = { new Vector3f(0, 1, 2), new Vector3f(1, 1, 2), new Vector3f(2, 1, 2) } };
            var shortSpline = new Spline { ControlPoints = { new Vector3f(0, 0, 0), new Vector3f(1, 0, 0) } };

            // The open three-point curve has two neighbouring pairs, giving 2 tubes of 64 facets
            // each, 128 in all; making it cyclic adds a third pair, giving 192.
            var model = SplineModel.CreateOrUpdateSplinesFacetModel(new HashSet<Spline> { spline, shortSpline });

            // An open curve gets a tube per neighbouring pair; a cyclic one is closed by one more.
            Assert.Equal(2 * 2 * 32, model.FacetCount);
            // Each facet owns its three vertices, so no vertex is shared between facets of the
            // tube mesh.
            Assert.Equal(3 * model.FacetCount, model.VertexCount);
            // The two-point spline contributes no facets and has its control points cleared in
            // place.
            Assert.Empty(shortSpline.ControlPoints);
            spline.IsCyclic = true;
            Assert.Equal(3 * 2 * 32, SplineModel.CreateOrUpdateSplinesFacetModel(new HashSet<Spline> { spline }).FacetCount);
        }

        [Fact]
        public void EqualNeighbouringPointsAreFound()
        {
            var point = new Vector3f(1, 2, 3);
            // A cylinder between two equal points has no axis, and the call throws.
            Assert.Throws<Exception>(() => SimpleGeometry.ConstructCylinder(point, new Vector3f(1, 2, 3), 0.1, 8, false));

            var spline = new Spline { ControlPoints = { new Vector3f(0, 0, 0), new Vector3f(1, 0, 0), new Vector3f(1, 0, 0), new Vector3f(2, 0, 0) } };
            var model = SplineModel.CreateOrUpdateSplinesFacetModel(new HashSet<Spline> { spline });

            // The expected count, 64, is that of a single tube from the test above, even though
            // there are four control points.
            Assert.Equal(2 * 32, model.FacetCount);
        }

        [Fact]
        public void AffineMatrixFromColumnsRotatesAndTranslates()
        {
            // The columns rotate by a quarter turn about z and translate by (5,6,7), so (1,0,0)
            // maps to (0,1,0)+(5,6,7)=(5,7,7).
            var matrix = new MatrixAffine4x4f(new Vector3f(0, 1, 0), new Vector3f(-1, 0, 0), new Vector3f(0, 0, 1), new Vector3f(5, 6, 7));

            Assert.Equal(new Vector3f(5, 7, 7), matrix.TransformAffine(new Vector3f(1, 0, 0)));
            // TransformLinear applies only the rotation part, so the translation is not added.
            Assert.Equal(new Vector3f(-1, 0, 0), matrix.TransformLinear(new Vector3f(0, 1, 0)));
            Assert.Equal(new Vector3f(1, 0, 0), matrix.Invert().TransformAffine(new Vector3f(5, 7, 7)));
        }
    }
}
