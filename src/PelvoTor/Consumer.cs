/*
 * Collects the elements produced while importing IFC data, indexing them by step id and by GUID,
 * and converts and formats values in the units reported for the scene. ReportLengthUnits must run
 * before the conversion and formatting methods: it sets the length units and derives the area and
 * volume units, the scene unit tag, the feet-to-scene scale and the Units object that FormatValue
 * reads, which starts as null. The constructor registers the instance as the static consumer
 * returned by GetConsumer and takes an item-count guess that OnProcessedItem uses to report
 * progress. CleanUp disposes the held elements and empties the indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Revit.IFC.Import.Core;
using Autodesk.Revit.DB.IFC;

namespace PelvoTor
{
    partial class Consumer : IFCNavisProcessor
    {
        /// <summary>
        /// Each new Consumer replaces the previously registered static instance. Until units are
        /// reported, the scale stays at 1, which treats the scene as feet.
        /// </summary>
        public Consumer()
        {
            // This is only an estimate, so the processed count can pass it; OnProcessedItem wraps
            // the ratio back into range when that happens.
            _totalItems = ConsumerProcessor.GetItemsGuess();
            _currentProgressItem = 0;

            _scaleFeetToLengthUnits = 1.0;
            SetConsumer(this);
        }

        private Autodesk.Revit.DB.ForgeTypeId _forgeLengthUnits = null;
        private Autodesk.Revit.DB.ForgeTypeId _forgeAreaUnits = null;
        private Autodesk.Revit.DB.ForgeTypeId _forgeVolumeUnits = null;
        private double _scaleFeetToLengthUnits;
        private Autodesk.Revit.DB.Units _rvtUnits = null;
        private LtNwcLinearUnits__tag _sceneUnits = default(LtNwcLinearUnits__tag);

        /// <summary>
        /// Disposes every non-null element in the step-id index and in _otherItems. The GUID index
        /// is cleared without disposing its entries.
        /// </summary>
        public void CleanUp()
        {
            foreach (var item in _itemsByIFCId.Values)
            {
                item?.Dispose();
            }
            foreach (var item in _otherItems)
            {
                item?.Dispose();
            }

            this._itemsByIFCId.Clear();
            this._itemsByGuid.Clear();
            this._otherItems.Clear();
        }

        public override void CreateTypeElement(int ifcId, string ifcGuid, string ifcEntityType, long categoryId)
        {
            // A repeated step id keeps the element that was created first; later calls for that id
            // add nothing.
            if (GetElementFromStepId(ifcId) == null)
            {
                var item = new TypeElement(ifcId, ifcGuid, ifcEntityType, categoryId);
                AddElement(item);
            }
        }

        /// <summary>
        /// Several elements can share one GUID. Of those, the one added last is returned, and null
        /// is returned when the GUID is unknown.
        /// </summary>
        public ConsumerElement GetElementByGUID(string guid)
        {
            if (_itemsByGuid.TryGetValue(guid, out var elements))
            {
                return elements.Last();
            }

            return null;
        }

        public override IElement GetElementFromStepId(int ifcId)
        {
            if (_itemsByIFCId.TryGetValue(ifcId, out var el))
            {
                return el;
            }

            return null;
        }

        /// <summary>
        /// Returns the length units passed to ReportLengthUnits, or null if that method has not
        /// been called yet.
        /// </summary>
        public Autodesk.Revit.DB.ForgeTypeId GetSceneUnits()
        {
            return _forgeLengthUnits;
        }

        /// <summary>
        /// Converts from the given units into the scene's length units. For example, 1000 with
        /// millimeters becomes 1 when the scene is in meters.
        /// </summary>
        public double ConvertLength(double value, Autodesk.Revit.DB.ForgeTypeId unitsTypeId)
        {
            return ConvertValue(value, unitsTypeId, _forgeLengthUnits);
        }

        public double ConvertArea(double value, Autodesk.Revit.DB.ForgeTypeId unitsTypeId)
        {
            return ConvertValue(value, unitsTypeId, _forgeAreaUnits);
        }

        public double ConvertVolume(double value, Autodesk.Revit.DB.ForgeTypeId unitsTypeId)
        {
            return ConvertValue(value, unitsTypeId, _forgeVolumeUnits);
        }

        /// <summary>
        /// For example, with a millimeter scene the scale is 304.8, so 2 feet gives 609.6.
        /// </summary>
        public double ScaleLengthFromFeet(double lengthInFeet)
        {
            return _scaleFeetToLengthUnits * lengthInFeet;
        }

        /// <summary>
        /// Returns the item's GUID only when it is not blank and the GUID index already has an
        /// entry for it; otherwise returns null.
        /// </summary>
        public string MakeId(ConsumerElement item)
        {
            var guid = item.GetIfcGUID();

            if (string.IsNullOrWhiteSpace(guid))
            {
                return null;
            }

            if (!_itemsByGuid.TryGetValue(guid, out var items))
            {
                return null;
            }

            return guid;
        }

        /// <summary>
        /// Starts from feet with a scale of 1, then overrides these for each recognised unit.
        /// Unrecognised units keep the feet tag and scale and use metric formatting, but leave the
        /// area and volume units as they were (null on a first call).
        /// </summary>
        public override void ReportLengthUnits(Autodesk.Revit.DB.ForgeTypeId units)
        {
            _forgeLengthUnits = units;
            _sceneUnits = LtNwcLinearUnits__tag.LcNwcLengthUnitType_Feet;
            _scaleFeetToLengthUnits = 1f;

            if (_forgeLengthUnits == UnitTypeId.Millimeters)
            {
                _sceneUnits = LtNwcLinearUnits__tag.LcNwcLengthUnitType_Millimeters;
                // 304.8 millimeters make one foot; 30.48 cm and 0.3048 m below follow the same
                // rule.
                _scaleFeetToLengthUnits = 304.8;
                _forgeAreaUnits = UnitTypeId.SquareMillimeters;
                _forgeVolumeUnits = UnitTypeId.CubicMillimeters;
                // FormatValue reads its format options from this object, in the scene's system.
                _rvtUnits = new Units(UnitSystem.Metric);
            }
            else if (_forgeLengthUnits == UnitTypeId.Centimeters)
            {
                _sceneUnits = LtNwcLinearUnits__tag.LcNwcLengthUnitType_Centimeters;
                _scaleFeetToLengthUnits = 30.48;
                _forgeAreaUnits = UnitTypeId.SquareCentimeters;
                _forgeVolumeUnits = UnitTypeId.CubicCentimeters;
                _rvtUnits = new Units(UnitSystem.Metric);
            }
            else if (_forgeLengthUnits == UnitTypeId.Meters)
            {
                _sceneUnits = LtNwcLinearUnits__tag.LcNwcLengthUnitType_Meters;
                _scaleFeetToLengthUnits = 0.3048;
                _forgeAreaUnits = UnitTypeId.SquareMeters;
                _forgeVolumeUnits = UnitTypeId.CubicMeters;
                _rvtUnits = new Units(UnitSystem.Metric);
            }
            else if (_forgeLengthUnits == UnitTypeId.Feet || _forgeLengthUnits == UnitTypeId.FeetFractionalInches)
            {
                _sceneUnits = LtNwcLinearUnits__tag.LcNwcLengthUnitType_Feet;
                _scaleFeetToLengthUnits = 1.0;
                _forgeAreaUnits = UnitTypeId.SquareFeet;
                _forgeVolumeUnits = UnitTypeId.CubicFeet;
                _rvtUnits = new Units(UnitSystem.Imperial);
            }
            else
            {
                _rvtUnits = new Units(UnitSystem.Metric);
            }
        }

        public double GetScale()
        {
            return _scaleFeetToLengthUnits;
        }

        /// <summary>
        /// Equal ids, including two nulls, return the value untouched without calling Revit.
        /// Otherwise UnitUtils converts, e.g. 2 from meters to centimeters gives 200.
        /// </summary>
        public static double ConvertValue(double value, Autodesk.Revit.DB.ForgeTypeId fromUnitsTypeId, Autodesk.Revit.DB.ForgeTypeId toUnitsTypeId)
        {
            if (fromUnitsTypeId == toUnitsTypeId)
            {
                return value;
            }

            return Autodesk.Revit.DB.UnitUtils.Convert(value, fromUnitsTypeId, toUnitsTypeId);
        }

        /// <summary>
        /// When the spec's format options allow a symbol, appends a space and the label of the
        /// first valid symbol for the units whose TypeId is not empty. Otherwise it returns the
        /// bare number from ToString.
        /// </summary>
        public string FormatValue(double value, Autodesk.Revit.DB.ForgeTypeId specTypeId, Autodesk.Revit.DB.ForgeTypeId unitsTypeId)
        {
            if (_rvtUnits.GetFormatOptions(specTypeId).CanHaveSymbol())
            {
                var symbols = Autodesk.Revit.DB.FormatOptions.GetValidSymbols(unitsTypeId);
                foreach (var symbolTypeId in symbols)
                {
                    if (!string.IsNullOrEmpty(symbolTypeId.TypeId))
                    {
                        string symbolLabel = Autodesk.Revit.DB.LabelUtils.GetLabelForSymbol(symbolTypeId);
                        string separator = " ";
                        string ret = $"{value}{separator}{symbolLabel}";
                        return ret;
                    }
                }
            }

            return value.ToString();
        }

        /// <summary>
        /// Step id to element; one element per id.
        /// </summary>
        private Dictionary<int, ConsumerElement> _itemsByIFCId = new Dictionary<int, ConsumerElement>();
        /// <summary>
        /// GUID to every element added with it, in insertion order, so that GetElementByGUID can
        /// take the last.
        /// </summary>
        private Dictionary<string, List<ConsumerElement>> _itemsByGuid = new Dictionary<string, List<ConsumerElement>>();
        private List<ConsumerElement> _otherItems = new List<ConsumerElement>();
        private int _totalItems;
        private int _currentProgressItem;

        public static Consumer GetConsumer()
        {
            return s_consumer;
        }

        public static void SetConsumer(Consumer c)
        {
            s_consumer = c;
        }

        /// <summary>
        /// Advances the processed count and reports count divided by the guessed total. Ratios
        /// above 1 are reduced by whole steps, so with a total of 100, item 150 reports 0.5, and
        /// item 200 reports exactly 1.0 because the loop only runs while the ratio exceeds 1.
        /// </summary>
        public void OnProcessedItem()
        {
            int processedCount = ++_currentProgressItem;
            double progress = (double)processedCount / _totalItems;

            if (progress > 1.0f)
            {
                while (progress > 1.0f)
                {
                    progress -= 1.0f;
                }
            }

            // Needs a progress reporter to have been stored in ExporterStates beforehand.
            ExporterStates.GetProgress().SetProgress(progress);
        }

        /// <summary>
        /// Set by every Consumer constructor, and also through SetConsumer.
        /// </summary>
        private static Consumer s_consumer = null;
    }
}
