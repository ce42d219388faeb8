/*
 * Builds a toolbar of jaw-selection buttons for a 3D model view and, on click, shows the chosen
 * jaw's models while hiding the others. Setup must be called with a ModelHandler before the
 * buttons do anything: it queries model ids by type and affiliation, registers each id in a
 * ToolbarModelHandler under the toolbar types it belongs to, and records which buttons have models
 * in _toolbarElements. SetActiveButton then reads both structures to set model opacities and
 * button selection. The toolbar stays hidden until Setup finds at least one model.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using FenlaVio.Droid.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using LanlaZa.Mobile.ThreeD.Handlers;

namespace FenlaVio.Droid.UI.Custom
{
    public class ModelToolbar : LinearLayout
    {
        /// <summary>
        /// Assigned only in Setup; the click handlers dereference it only after SetActiveButton
        /// confirms the type has models, which cannot happen before Setup registers any.
        /// </summary>
        private ModelHandler _modelHandler;
        /// <summary>
        /// Maps toolbar types to the model ids they control; a lower or upper jaw model is
        /// registered under two types, its own jaw and UpperLowerJaw.
        /// </summary>
        private ToolbarModelHandler _toolbarModelHandler = new ToolbarModelHandler();
        private readonly ImageButton _lowerJawButton;
        private readonly ImageButton _upperJawButton;
        private readonly ImageButton _upperLowerJawButton;
        private readonly ImageButton _bleachButton;
        private readonly ImageView _delimiterToggleGroupTop;
        private readonly ImageView _delimiterToggleGroupBottom;
        private readonly ImageView _delimiterBleach;
        /// <summary>
        /// Holds only buttons whose type got at least one model during Setup; SetActiveButton
        /// treats its keys as the full set of types to hide or deselect.
        /// </summary>
        private Dictionary<ToolbarType, ImageButton> _toolbarElements = new Dictionary<ToolbarType, ImageButton>();

        public ModelToolbar(Context context, IAttributeSet attr) : base(context, attr)
        {
            // Kept hidden until SetupToolbar knows whether any model exists to toggle.
            Visibility = Android.Views.ViewStates.Gone;
            
            // Inflating with this as root attaches the layout to the toolbar, so the returned view
            // is the toolbar itself and the lookups below search its children.
            var view = ((LayoutInflater)context.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.ModelToolbar, this);
            _lowerJawButton = view.FindViewById<ImageButton>(Resource.Id.toolbarButtonLowerJaw);
            _upperJawButton = view.FindViewById<ImageButton>(Resource.Id.toolbarButtonUpperJaw);
            _upperLowerJawButton = view.FindViewById<ImageButton>(Resource.Id.toolbarButtonUpperLowerJaw);
            _bleachButton = view.FindViewById<ImageButton>(Resource.Id.toolbarButtonTexture);
            
            _delimiterToggleGroupTop = view.FindViewById<ImageView>(Resource.Id.toolbarDelimiterLeft);
            _delimiterToggleGroupBottom = view.FindViewById<ImageView>(Resource.Id.toolbarDelimiterLeftBottom);
            _delimiterBleach = view.FindViewById<ImageView>(Resource.Id.toolbarDelimiterRight);

            // The texture button is found but gets no click handler, so only the three jaw buttons
            // change the active selection.
            _upperLowerJawButton.Click += (o, e) => SetActiveButton(ToolbarType.UpperLowerJaw);
            _lowerJawButton.Click += (o, e) => SetActiveButton(ToolbarType.LowerJaw);
            _upperJawButton.Click += (o, e) => SetActiveButton(ToolbarType.UpperJaw);
        }

        public void Setup(ModelHandler modelHandler)
        {
            // Both collections are cleared so a repeated Setup for another handler starts from
            // empty state, and HideAllButtons undoes visibility left by the previous run.
            _modelHandler = modelHandler ?? throw new Exception("Do not give me nil!");
            _toolbarModelHandler.Clear();
            _toolbarElements.Clear();
            
            HideAllButtons();
            SetupToolbar();
        }

        private void SetupToolbar()
        {
            // Order matters: models are registered first, the combined button is added next, and
            // only then is a default chosen, so SetActiveButton sees every registered button when
            // it sets selection.
            SetupJaw();
            SetupFullArch();
            SetupModelElements();

            UpdateToolbarElementsRelatedToSmile();

            SetActiveDefault();

            // No registered button means no models of the queried kinds, so the whole toolbar
            // collapses rather than showing empty.
            if (_toolbarElements.Any())
            {
                Visibility = Android.Views.ViewStates.Visible;
                ShowButtonGroupDelimiters();
            }
            else
            {
                Visibility = Android.Views.ViewStates.Gone;
            }
        }

        private void SetActiveButton(ToolbarType type)
        {

            // Ignores clicks for types with no registered models, which also keeps a click before
            // Setup from touching the null _modelHandler.
            if (!_toolbarModelHandler.HasToolbarType(type))
            {
                return;
            }

            // Every registered type except the chosen one; for LowerJaw this is UpperLowerJaw and
            // UpperJaw when both jaws have models.
            var affectedTypes = new HashSet<ToolbarType>(_toolbarElements.Keys);
            affectedTypes.Remove(type);
            var modelIds = _toolbarModelHandler.ModelIdsForTypes(affectedTypes);
            // Hiding comes before showing because ids overlap: a lower model sits under both
            // LowerJaw and UpperLowerJaw, so choosing UpperJaw hides it through LowerJaw, while
            // choosing LowerJaw may hide it through UpperLowerJaw and the opacity 1 call below
            // restores it.
            _modelHandler.SetOpacities(modelIds, 0);
            
            var modelIdsForType = _toolbarModelHandler.ModelIdsForType(type);
            _modelHandler.SetOpacities(modelIdsForType, 1);
            
            foreach (var (toolbarType , imageButton ) in _toolbarElements)
            {
                if (toolbarType == type)
                {
                    imageButton.Selected = true;
                }
                else
                {
                    imageButton.Selected = false;
                }
            }
            // Raises the renderer's flag after the opacity changes so they are picked up.
            _modelHandler.Renderer.UpdateRendering = true;
        }

        /// <summary>
        /// Priority is combined view, then lower, then upper; if none has models, nothing is
        /// selected and opacities stay as they were.
        /// </summary>
        private void SetActiveDefault()
        {
            if (_toolbarModelHandler.HasToolbarType(ToolbarType.UpperLowerJaw))
            {
                SetActiveButton(ToolbarType.UpperLowerJaw);
            }
            else if(_toolbarModelHandler.HasToolbarType(ToolbarType.LowerJaw))
            {
                SetActiveButton(ToolbarType.LowerJaw);
            }
            else if(_toolbarModelHandler.HasToolbarType(ToolbarType.UpperJaw))
            {
                SetActiveButton(ToolbarType.UpperJaw);
            }
        }

        /// <summary>
        /// Constructed, Scan and Nirq models are merged per jaw, so one jaw button covers all three
        /// kinds; the union keeps an id that appears in more than one query from being processed
        /// twice.
        /// </summary>
        private void SetupJaw()
        {
            var lowerJawModels = _modelHandler.ModelIDsForType(LanlaZa.Mobile.Managers.Models.ModelType.Constructed, LanlaZa.Mobile.Managers.Models.ModelAffiliation.Lower);
            lowerJawModels.UnionWith(_modelHandler.ModelIDsForType(LanlaZa.Mobile.Managers.Models.ModelType.Scan, LanlaZa.Mobile.Managers.Models.ModelAffiliation.Lower));
            lowerJawModels.UnionWith(_modelHandler.ModelIDsForType(LanlaZa.Mobile.Managers.Models.ModelType.Nirq, LanlaZa.Mobile.Managers.Models.ModelAffiliation.Lower));

            var upperJawModels = _modelHandler.ModelIDsForType(LanlaZa.Mobile.Managers.Models.ModelType.Constructed, LanlaZa.Mobile.Managers.Models.ModelAffiliation.Upper);
            upperJawModels.UnionWith(_modelHandler.ModelIDsForType(LanlaZa.Mobile.Managers.Models.ModelType.Scan, LanlaZa.Mobile.Managers.Models.ModelAffiliation.Upper));
            upperJawModels.UnionWith(_modelHandler.ModelIDsForType(LanlaZa.Mobile.Managers.Models.ModelType.Nirq, LanlaZa.Mobile.Managers.Models.ModelAffiliation.Upper));
            
            foreach (var modelId in lowerJawModels)
            {
                SetupToolbar(modelId, LanlaZa.Mobile.Managers.Models.ModelAffiliation.Lower);
            }

            foreach (var modelId in upperJawModels)
            {
                SetupToolbar(modelId, LanlaZa.Mobile.Managers.Models.ModelAffiliation.Upper);
            }
        }
        
        private void SetupFullArch()
        {
            var fullArch = _modelHandler.ModelIDsForType(LanlaZa.Mobile.Managers.Models.ModelType.FullArch, LanlaZa.Mobile.Managers.Models.ModelAffiliation.FullArch);
            foreach (var modelId in fullArch)
            {
                SetupToolbar(modelId, LanlaZa.Mobile.Managers.Models.ModelAffiliation.FullArch);
            }
        }

        /// <summary>
        /// Tooth structure models go to the same jaw buttons as the jaw models, so they are shown
        /// and hidden together with their jaw.
        /// </summary>
        private void SetupModelElements()
        {
            var upperToothStructureModels = _modelHandler.ModelIDsForType(LanlaZa.Mobile.Managers.Models.ModelType.ToothStructure, LanlaZa.Mobile.Managers.Models.ModelAffiliation.Upper);
            var lowerToothStructureModels = _modelHandler.ModelIDsForType(LanlaZa.Mobile.Managers.Models.ModelType.ToothStructure, LanlaZa.Mobile.Managers.Models.ModelAffiliation.Lower);

            foreach (var modelId in upperToothStructureModels)
            {
                SetupToolbar(modelId, LanlaZa.Mobile.Managers.Models.ModelAffiliation.Upper);
            }

            foreach (var modelId in lowerToothStructureModels)
            {
                SetupToolbar(modelId, LanlaZa.Mobile.Managers.Models.ModelAffiliation.Lower);
            }
        }
        
        /// <summary>
        /// Runs once per model id, so a jaw with several models reaches the same case many times.
        /// </summary>
        private void SetupToolbar(string modelId, LanlaZa.Mobile.Managers.Models.ModelAffiliation affilliation)
        {
            switch (affilliation)
            {
                case LanlaZa.Mobile.Managers.Models.ModelAffiliation.Lower:
                {
                    var types = new List<ToolbarType>
                    {
                        ToolbarType.UpperLowerJaw,
                        ToolbarType.LowerJaw
                    };
                    
                    _toolbarModelHandler.AddModelId(modelId, types);
                    _lowerJawButton.Visibility = ViewStates.Visible;
                    // The guard prevents Dictionary.Add from throwing on the second model of the
                    // same jaw.
                    if (!_toolbarElements.ContainsKey(ToolbarType.LowerJaw))
                    {
                        _toolbarElements.Add(ToolbarType.LowerJaw, _lowerJawButton);    
                    }
                }
                    break;
                case LanlaZa.Mobile.Managers.Models.ModelAffiliation.Upper:
                {
                    var types = new List<ToolbarType>
                    {
                        ToolbarType.UpperLowerJaw,
                        ToolbarType.UpperJaw
                    };
                    
                    _toolbarModelHandler.AddModelId(modelId, types);
                    _upperJawButton.Visibility = ViewStates.Visible;
                    if (!_toolbarElements.ContainsKey(ToolbarType.UpperJaw))
                    {
                        _toolbarElements.Add(ToolbarType.UpperJaw, _upperJawButton);    
                    }
                }
                    break;
                case LanlaZa.Mobile.Managers.Models.ModelAffiliation.UpperLower:
                {
                    var types = new List<ToolbarType>
                    {
                        ToolbarType.UpperLowerJaw
                    };
                    
                    _toolbarModelHandler.AddModelId(modelId, types);
                    _upperLowerJawButton.Visibility = ViewStates.Visible;
                    if (!_toolbarElements.ContainsKey(ToolbarType.UpperLowerJaw))
                    {
                        _toolbarElements.Add(ToolbarType.UpperLowerJaw, _upperLowerJawButton);    
                    }
                }
                    break;
            }
        }
        
        /// <summary>
        /// Every branch of SetupToolbar(string, ...) registers ids under UpperLowerJaw, so the
        /// combined button appears whenever any jaw model exists; the indexer assignment overwrites
        /// rather than throwing if the UpperLower case already added it.
        /// </summary>
        private void UpdateToolbarElementsRelatedToSmile()
        {
            if (_toolbarModelHandler.HasToolbarType(ToolbarType.UpperLowerJaw))
            {
                _upperLowerJawButton.Visibility = ViewStates.Visible;
                _toolbarElements[ToolbarType.UpperLowerJaw] = _upperLowerJawButton;
            }
        }

        /// <summary>
        /// Only the jaw-group delimiters are shown; the texture delimiter stays hidden from
        /// HideAllButtons.
        /// </summary>
        private void ShowButtonGroupDelimiters()
        {
            _delimiterToggleGroupTop.Visibility = ViewStates.Visible; 
            _delimiterToggleGroupBottom.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Resets the texture button and every delimiter as well, so each Setup starts with nothing
        /// visible and shows only what it registers.
        /// </summary>
        private void HideAllButtons()
        {
            _upperLowerJawButton.Visibility = ViewStates.Gone;
            _lowerJawButton.Visibility = ViewStates.Gone;
            _upperJawButton.Visibility = ViewStates.Gone;
            _bleachButton.Visibility = ViewStates.Gone; 
            
            _delimiterToggleGroupTop.Visibility = ViewStates.Gone;
            _delimiterToggleGroupBottom.Visibility = ViewStates.Gone; 
            _delimiterBleach.Visibility = ViewStates.Gone;
        }
    }
}
