// A plain stand-in for the Crystal Reports runtime, not the engine itself: the report's data
// definition (tables, connections, parameter and formula fields), written from GaltaVex's own calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace CrystalDecisions.ReportAppServer.DataDefModel
{
    public enum CeLocale { ceLocaleUserDefault = 1024 }

    public enum CrFieldDisplayNameTypeEnum { crFieldDisplayNameName, crFieldDisplayNameFormula }

    public enum CrConnectionInfoKindEnum { crConnectionInfoKindCRQE }

    public enum CrFieldValueTypeEnum
    {
        crFieldValueTypeInt8sField, crFieldValueTypeInt8uField, crFieldValueTypeInt16sField,
        crFieldValueTypeInt16uField, crFieldValueTypeInt32sField, crFieldValueTypeInt32uField,
        crFieldValueTypeNumberField, crFieldValueTypeCurrencyField, crFieldValueTypeBooleanField,
        crFieldValueTypeDateField, crFieldValueTypeTimeField, crFieldValueTypeStringField,
        crFieldValueTypePersistentMemoField, crFieldValueTypeBlobField,
        crFieldValueTypeDateTimeField, crFieldValueTypeBitmapField, crFieldValueTypeOleField,
        crFieldValueTypeSingleField, crFieldValueTypeDoubleField, crFieldValueTypeInt64sField,
        crFieldValueTypeUstringField, crFieldValueTypeClobField, crFieldValueTypeNclobField,
        crFieldValueTypeBinaryField, crFieldValueTypeGUIDField, crFieldValueTypeNotSupportedField,
        crFieldValueTypeSpecialField, crFieldValueTypeUnknownField
    }

    public class ConnectionInfo
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public CrConnectionInfoKindEnum Kind { get; set; }
        public PropertyBag Attributes { get; set; } = new PropertyBag();
    }

    public class PropertyBag : Dictionary<string, object>
    {
        public void set_StringValue(string name, string value)
        {
            this[name] = value;
        }
    }

    public interface ISCRTable
    {
        string Name { get; }
        string Alias { get; }
        string QualifiedName { get; set; }
        ConnectionInfo ConnectionInfo { get; set; }
        ISCRTable Clone(bool deep);
    }

    public class Table : ISCRTable
    {
        public string Name { get; set; }
        public string Alias { get; set; }
        public string QualifiedName { get; set; }
        public ConnectionInfo ConnectionInfo { get; set; } = new ConnectionInfo();

        // The copy shares the connection until it is given one of its own.
        public ISCRTable Clone(bool deep)
        {
            // The deep flag is ignored: even with true this stays a shallow copy, while the real
            // Clone(true) also copies the table's child objects.
            return (ISCRTable)MemberwiseClone();
        }
    }

    public class Tables : List<ISCRTable> { }

    public class Database
    {
        public Tables Tables { get; } = new Tables();

        // The report's table of the same alias takes the new connection and qualified name in place,
        // so a caller may relocate while it enumerates the tables.
        internal void SetTableLocation(ISCRTable table, ISCRTable newTable)
        {
            ISCRTable own = Tables.Find(t => t.Alias == table.Alias);
            if (own == null)
                throw new ArgumentException("The report has no table " + table.Alias);
            own.ConnectionInfo = newTable.ConnectionInfo;
            own.QualifiedName = newTable.QualifiedName;
        }
    }

    public class Field
    {
        public string Name { get; set; }

        internal virtual string FormulaName
        {
            get { return "{@" + Name + "}"; }
        }
    }

    public class Fields : List<Field>
    {
        // Gives null when no field has that name.
        public Field FindField(string name, CrFieldDisplayNameTypeEnum displayNameType, CeLocale locale)
        {
            return Find(f => name == (displayNameType == CrFieldDisplayNameTypeEnum.crFieldDisplayNameFormula ? f.FormulaName : f.Name));
        }
    }

    public class ParameterField : Field
    {
        public string Description { get; set; }
        public bool AllowMultiValue { get; set; }
        public CrFieldValueTypeEnum Type { get; set; }
        public Values CurrentValues { get; set; } = new Values();

        internal override string FormulaName
        {
            get { return "{?" + Name + "}"; }
        }
    }

    public class ParameterFieldDiscreteValue
    {
        public object Value { get; set; }
    }

    public class Values : List<ParameterFieldDiscreteValue>
    {
        public void RemoveAll()
        {
            Clear();
        }

        public Values Clone(bool deep)
        {
            Values copy = new Values();
            foreach (ParameterFieldDiscreteValue value in this)
                copy.Add(deep ? new ParameterFieldDiscreteValue { Value = value.Value } : value);
            return copy;
        }
    }

    public class DataDefinition
    {
        public Fields ParameterFields { get; } = new Fields();
        public Fields FormulaFields { get; } = new Fields();
    }
}
