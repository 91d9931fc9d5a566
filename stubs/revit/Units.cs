// Stand-in for the CAD program's units API (Autodesk.Revit.DB): unit and spec ids, conversion
// between length, area and volume units, unit symbols and their labels.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
	public partial class ForgeTypeId : IEquatable<ForgeTypeId>
	{
		public ForgeTypeId() { TypeId = ""; }
		public ForgeTypeId(string typeId) { TypeId = typeId ?? ""; }
		public string TypeId { get; }
		public bool Empty() { return TypeId.Length == 0; }
		public bool Equals(ForgeTypeId other) { return !(other is null) && other.TypeId == TypeId; }
		public override bool Equals(object obj) { return Equals(obj as ForgeTypeId); }
		public override int GetHashCode() { return TypeId.GetHashCode(); }
		public override string ToString() { return TypeId; }
		public static bool operator ==(ForgeTypeId a, ForgeTypeId b) { return a is null ? b is null : a.Equals(b); }
		public static bool operator !=(ForgeTypeId a, ForgeTypeId b) { return !(a == b); }
	}

	public static partial class UnitTypeId
	{
		/// <summary>
		/// The TypeId texts in this stub are short forms; Revit's unit and spec ids are longer
		/// versioned schema strings, so comparing ids works alike but their text does not match
		/// Revit's.
		/// </summary>
		public static ForgeTypeId Millimeters { get; } = new ForgeTypeId("unit:millimeters");
		public static ForgeTypeId Centimeters { get; } = new ForgeTypeId("unit:centimeters");
		public static ForgeTypeId Meters { get; } = new ForgeTypeId("unit:meters");
		public static ForgeTypeId Feet { get; } = new ForgeTypeId("unit:feet");
		public static ForgeTypeId FeetFractionalInches { get; } = new ForgeTypeId("unit:feetFractionalInches");
		public static ForgeTypeId SquareMillimeters { get; } = new ForgeTypeId("unit:squareMillimeters");
		public static ForgeTypeId SquareCentimeters { get; } = new ForgeTypeId("unit:squareCentimeters");
		public static ForgeTypeId SquareMeters { get; } = new ForgeTypeId("unit:squareMeters");
		public static ForgeTypeId SquareFeet { get; } = new ForgeTypeId("unit:squareFeet");
		public static ForgeTypeId CubicMillimeters { get; } = new ForgeTypeId("unit:cubicMillimeters");
		public static ForgeTypeId CubicCentimeters { get; } = new ForgeTypeId("unit:cubicCentimeters");
		public static ForgeTypeId CubicMeters { get; } = new ForgeTypeId("unit:cubicMeters");
		public static ForgeTypeId CubicFeet { get; } = new ForgeTypeId("unit:cubicFeet");

		// Unit -> (power of length, feet per unit, symbol).
		internal static readonly Dictionary<ForgeTypeId, Tuple<int, double, string>> s_units = new Dictionary<ForgeTypeId, Tuple<int, double, string>>
		{
			{ Millimeters, Tuple.Create(1, 1 / 304.8, "mm") }, { Centimeters, Tuple.Create(1, 1 / 30.48, "cm") },
			{ Meters, Tuple.Create(1, 1 / 0.3048, "m") }, { Feet, Tuple.Create(1, 1.0, "ft") }, { FeetFractionalInches, Tuple.Create(1, 1.0, "") },
			{ SquareMillimeters, Tuple.Create(2, 1 / 304.8, "mm²") }, { SquareCentimeters, Tuple.Create(2, 1 / 30.48, "cm²") },
			{ SquareMeters, Tuple.Create(2, 1 / 0.3048, "m²") }, { SquareFeet, Tuple.Create(2, 1.0, "ft²") },
			{ CubicMillimeters, Tuple.Create(3, 1 / 304.8, "mm³") }, { CubicCentimeters, Tuple.Create(3, 1 / 30.48, "cm³") },
			{ CubicMeters, Tuple.Create(3, 1 / 0.3048, "m³") }, { CubicFeet, Tuple.Create(3, 1.0, "ft³") },
		};
	}

	public static partial class SpecTypeId
	{
		public static ForgeTypeId Length { get; } = new ForgeTypeId("spec:length");
		public static ForgeTypeId Area { get; } = new ForgeTypeId("spec:area");
		public static ForgeTypeId Volume { get; } = new ForgeTypeId("spec:volume");
		public static ForgeTypeId Number { get; } = new ForgeTypeId("spec:number");
	}

	public static partial class SymbolTypeId
	{
		internal static ForgeTypeId For(string symbol) { return new ForgeTypeId("symbol:" + symbol); }
	}

	public static partial class UnitUtils
	{
		public static double Convert(double value, ForgeTypeId from, ForgeTypeId to)
		{
			Tuple<int, double, string> f, t;
			if (from is null || to is null || !UnitTypeId.s_units.TryGetValue(from, out f) || !UnitTypeId.s_units.TryGetValue(to, out t) || f.Item1 != t.Item1)
				throw new Autodesk.Revit.Exceptions.ArgumentException("units " + from + " and " + to + " do not convert");
			return value * Math.Pow(f.Item2 / t.Item2, f.Item1);
		}
		public static double ConvertToInternalUnits(double value, ForgeTypeId from)
		{
			// A unit missing from the table makes the lookup throw KeyNotFoundException, and a
			// null unit throws ArgumentNullException, where Revit throws its own ArgumentException
			// for a unit it cannot convert.
			return Convert(value, from, UnitTypeId.s_units[from].Item1 == 1 ? UnitTypeId.Feet : UnitTypeId.s_units[from].Item1 == 2 ? UnitTypeId.SquareFeet : UnitTypeId.CubicFeet);
		}
	}

	public enum UnitSystem { Metric, Imperial }

	public partial class FormatOptions
	{
		readonly ForgeTypeId m_spec;
		internal FormatOptions(ForgeTypeId spec) { m_spec = spec; }
		public bool CanHaveSymbol() { return m_spec == SpecTypeId.Length || m_spec == SpecTypeId.Area || m_spec == SpecTypeId.Volume; }
		// The symbols a unit can show with: none (an empty id) first, then the unit's own.
		public static IList<ForgeTypeId> GetValidSymbols(ForgeTypeId unit)
		{
			// At most one symbol follows the empty id here, while Revit can list several symbols
			// for one unit.
			List<ForgeTypeId> symbols = new List<ForgeTypeId> { new ForgeTypeId() };
			Tuple<int, double, string> u;
			if (!(unit is null) && UnitTypeId.s_units.TryGetValue(unit, out u) && u.Item3.Length > 0)
				symbols.Add(SymbolTypeId.For(u.Item3));
			return symbols;
		}
	}

	public partial class Units
	{
		public Units(UnitSystem system) { UnitSystem = system; }
		public UnitSystem UnitSystem { get; }
		public FormatOptions GetFormatOptions(ForgeTypeId spec) { return new FormatOptions(spec); }
	}

	public static partial class LabelUtils
	{
		public static string GetLabelForSymbol(ForgeTypeId symbol)
		{
			if (symbol is null || !symbol.TypeId.StartsWith("symbol:"))
				throw new Autodesk.Revit.Exceptions.ArgumentException("not a symbol: " + symbol);
			return symbol.TypeId.Substring("symbol:".Length);
		}
	}
}
