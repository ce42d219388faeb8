using System.Collections.Generic;
using System.Linq;
using FenlaVio.Droid.Extensions;
using LanlaZa.Mobile.DataStructures.ThreeD;
using LanlaZa.Mobile.Managers.Models;
using LanlaZa.Mobile.Managers.Models.Case;
using LanlaZa.Mobile.ThreeD.Handlers;
using Xunit;

namespace FenlaVio.Droid.Tests
{
    /// <summary>
    /// The toolbar rule as ModelToolbar applies it: per-jaw models register under their jaw and under
    /// UpperLowerJaw; a button fades the other shown types to 0 and raises its own to 1.
    /// </summary>
    public class ToolbarTests
    {
        static DentalModel Model(string id, ModelType type, ModelAffiliation jaw) =>
            new DentalModel(id, new FacetModel(0, 0), jaw, new RenderInfo(MaterialShaderType.Gypsum, 1f), type);

        static ToolbarModelHandler Toolbar(ModelHandler handler)
        {
            var toolbar = new ToolbarModelHandler();
            foreach (var (jaw, button) in new[] { (ModelAffiliation.Lower, ToolbarType.LowerJaw), (ModelAffiliation.Upper, ToolbarType.UpperJaw) })
            {
                var ids = handler.ModelIDsForType(ModelType.Constructed, jaw);
                foreach (var type in new[] { ModelType.Scan, ModelType.Nirq, ModelType.ToothStructure })
                {
                    ids.UnionWith(handler.ModelIDsForType(type, jaw));
                }
                foreach (var id in ids)
                {
                    toolbar.AddModelId(id, new List<ToolbarType> { ToolbarType.UpperLowerJaw, button });
                }
            }
            return toolbar;
        }

        static void Choose(ToolbarModelHandler toolbar, ModelHandler handler, ToolbarType button)
        {
            var others = new HashSet<ToolbarType>(new[] { ToolbarType.UpperLowerJaw, ToolbarType.LowerJaw, ToolbarType.UpperJaw }.Where(toolbar.HasToolbarType));
            others.Remove(button);
            handler.SetOpacities(toolbar.ModelIdsForTypes(others), 0);
            handler.SetOpacities(toolbar.ModelIdsForType(button), 1);
        }

        static ModelHandler Loaded()
        {
            var handler = new ModelHandler();
            handler.AddModels(new[]
            {
                Model("lowerScan", ModelType.Scan, ModelAffiliation.Lower),
                Model("lowerTooth", ModelType.ToothStructure, ModelAffiliation.Lower),
                Model("upperCrown", ModelType.Constructed, ModelAffiliation.Upper),
                Model("upperNirq", ModelType.Nirq, ModelAffiliation.Upper),
                Model("arch", ModelType.FullArch, ModelAffiliation.FullArch),
                Model("jaw", ModelType.Jaw, ModelAffiliation.Lower),
            });
            return handler;
        }

        [Theory]
        [InlineData(ToolbarType.UpperLowerJaw, "arch jaw lowerScan lowerTooth upperCrown upperNirq")]
        [InlineData(ToolbarType.LowerJaw, "arch jaw lowerScan lowerTooth")]
        [InlineData(ToolbarType.UpperJaw, "arch jaw upperCrown upperNirq")]
        public void EachButtonShowsItsJawAndFadesTheOther(ToolbarType button, string visible)
        {
            var handler = Loaded();
            var toolbar = Toolbar(handler);
            Assert.True(toolbar.HasToolbarType(ToolbarType.UpperLowerJaw) && toolbar.HasToolbarType(ToolbarType.LowerJaw) && toolbar.HasToolbarType(ToolbarType.UpperJaw));

            Choose(toolbar, handler, ToolbarType.LowerJaw);
            Choose(toolbar, handler, button);

            Assert.Equal(visible, string.Join(" ", handler.Opacities.Where(o => o.Value == 1).Select(o => o.Key).OrderBy(k => k)));
            Assert.Equal(6 - visible.Split(' ').Length, handler.Opacities.Count(o => o.Value == 0));
        }

        [Fact]
        public void OneJawShowsItsButtonAndTheCombinedOne()
        {
            var handler = new ModelHandler();
            handler.AddModels(new[] { Model("lowerScan", ModelType.Scan, ModelAffiliation.Lower) });
            var toolbar = Toolbar(handler);

            Assert.True(toolbar.HasToolbarType(ToolbarType.UpperLowerJaw));
            Assert.True(toolbar.HasToolbarType(ToolbarType.LowerJaw));
            Assert.False(toolbar.HasToolbarType(ToolbarType.UpperJaw));
            Assert.Empty(toolbar.ModelIdsForType(ToolbarType.UpperJaw));

            handler.Clear();
            Assert.Empty(handler.ModelIDsForType(ModelType.Scan, ModelAffiliation.Lower));
        }
    }
}
