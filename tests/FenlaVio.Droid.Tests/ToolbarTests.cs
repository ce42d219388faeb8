/*
 * Builds a ModelHandler with dental models, binds a ModelToolbar to it on the UI thread, and
 * checks which jaw buttons show and which models stay fully opaque after each tap. Helpers turn
 * both into space-joined strings: buttons by id name in a fixed order, models by sorted id. One
 * string compare then checks the whole state. The second test shows that a FullArch model stays
 * visible when a single jaw is chosen, and that a toolbar bound to an empty handler is Gone.
 */
using System.Linq;
using Android.Testing;
using Android.Views;
using FenlaVio.Droid.UI.Custom;
using LanlaZa.Mobile.DataStructures.ThreeD;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.ThreeD.Handlers;
using Xunit;

namespace FenlaVio.Droid.Tests
{
    /// <summary>The model toolbar on the started app: which buttons show and which models each button fades.</summary>
    [Collection("app")]
    public class ToolbarTests
    {
        /// <summary>
        /// Every model gets an empty facet model and a gypsum render setup; only id, jaw and type
        /// vary between tests.
        /// </summary>
        static DentalModel Model(string id, ModelType type, ModelAffiliation jaw) =>
            new DentalModel(id, new FacetModel(0, 0), jaw, new RenderInfo(MaterialShaderType.Gypsum, 1f), type);

        /// <summary>
        /// The toolbar is a view, so it is created and bound on the UI thread through Device.Run.
        /// </summary>
        static ModelToolbar Toolbar(ModelHandler handler) => Device.Run(() =>
        {
            var toolbar = new ModelToolbar(Device.CurrentActivity, null);
            toolbar.Setup(handler);
            return toolbar;
        });

        /// <summary>
        /// Lists visible jaw buttons in this fixed order, by id name, so the result can be compared
        /// as one string.
        /// </summary>
        static string Shown(ModelToolbar toolbar) => Device.Run(() => string.Join(" ",
            new[] { Resource.Id.toolbarButtonUpperLowerJaw, Resource.Id.toolbarButtonLowerJaw, Resource.Id.toolbarButtonUpperJaw }
                .Where(id => toolbar.FindViewById(id).Visibility == ViewStates.Visible).Select(Device.IdName)));

        /// <summary>
        /// Only opacity exactly 1 counts as shown, so faded models drop out; ids are sorted, so the
        /// order of adding does not matter.
        /// </summary>
        static string Visible(ModelHandler handler) => string.Join(" ", handler.Opacities.Where(o => o.Value == 1).Select(o => o.Key).OrderBy(k => k));

        /// <summary>
        /// PerformClick runs the button's click handler on the UI thread, as a tap would.
        /// </summary>
        static void Tap(ModelToolbar toolbar, int button) => Device.Run(() => toolbar.FindViewById(button).PerformClick());

        [Fact]
        public void EachJawButtonShowsItsModelsAndFadesTheOtherJaw()
        {
            var handler = new ModelHandler();
            handler.AddModels(new[]
            {
                Model("lowerScan", ModelType.Scan, ModelAffiliation.Lower),
                Model("lowerTooth", ModelType.ToothStructure, ModelAffiliation.Lower),
                Model("upperCrown", ModelType.Constructed, ModelAffiliation.Upper),
                Model("upperNirq", ModelType.Nirq, ModelAffiliation.Upper),
            });

            var toolbar = Toolbar(handler);
            // With models in both jaws all three buttons show, and at first every model is fully
            // opaque.
            Assert.Equal("toolbarButtonUpperLowerJaw toolbarButtonLowerJaw toolbarButtonUpperJaw", Shown(toolbar));
            Assert.Equal("lowerScan lowerTooth upperCrown upperNirq", Visible(handler));

            Tap(toolbar, Resource.Id.toolbarButtonLowerJaw);
            Assert.Equal("lowerScan lowerTooth", Visible(handler));
            Tap(toolbar, Resource.Id.toolbarButtonUpperJaw);
            Assert.Equal("upperCrown upperNirq", Visible(handler));
            // Switching jaws must also flag the renderer to redraw.
            Assert.True(handler.Renderer.UpdateRendering);
            Tap(toolbar, Resource.Id.toolbarButtonUpperLowerJaw);
            Assert.Equal("lowerScan lowerTooth upperCrown upperNirq", Visible(handler));
        }

        [Fact]
        public void OneJawShowsItsButtonAndTheCombinedOneAndNoModelsShowNoToolbar()
        {
            var handler = new ModelHandler();
            // The FullArch model belongs to neither jaw, so only the lower button joins the
            // combined one.
            handler.AddModels(new[] { Model("lowerScan", ModelType.Scan, ModelAffiliation.Lower), Model("arch", ModelType.FullArch, ModelAffiliation.FullArch) });

            var toolbar = Toolbar(handler);
            Assert.Equal("toolbarButtonUpperLowerJaw toolbarButtonLowerJaw", Shown(toolbar));
            Tap(toolbar, Resource.Id.toolbarButtonLowerJaw);
            // The arch stays visible alongside the lower jaw's scan.
            Assert.Equal("arch lowerScan", Visible(handler));

            handler.Clear();
            // A fresh toolbar is bound to the now empty handler; with no models it must be Gone.
            toolbar = Toolbar(handler);
            Assert.Equal(ViewStates.Gone, Device.Run(() => toolbar.Visibility));
        }
    }
}
