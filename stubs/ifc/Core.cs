// Stand-in for the IFC import core (Revit.IFC.Import.Core): the processor a reader derives from,
// which the import reports each entity to, and the element interface it fills. The importer that
// reads a file and calls these is in Importer.cs.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Revit.IFC.Import.Core
{
	public partial interface IElement
	{
		void SetType(IElement elementType);
		void SetGeometry(IElement geometryInstanceElement, Transform transform);
		void SetGeometry(IList<GeometryObject> geometry);
		void SetTransform(Transform transform);
		void AddParameter(int parameterSetId, string parameterName, ElementId parameterValue);
		void AddParameter(int parameterSetId, string parameterName, string parameterValue);
		void AddParameter(int parameterSetId, string parameterName, int parameterValue);
		void AddParameter(int parameterSetId, string parameterName, bool parameterValue);
		void AddParameter(int parameterSetId, string parameterName, double parameterValue, ForgeTypeId specTypeId, ForgeTypeId unitsTypeId);
	}

	public abstract partial class IFCNavisProcessor
	{
		public virtual void ReportLengthUnits(ForgeTypeId units) { }
		public virtual void CreateTypeElement(int ifcId, string ifcGuid, string ifcEntityType, long categoryId) { }
		public virtual void CreateElement(int ifcId, string ifcGuid, string ifcEntityType, long categoryId) { }
		public virtual IElement GetElementFromStepId(int ifcId) { return null; }
	}
}
