// Stand-in for the host: item type libraries kept in the design file, item types with their
// properties, and the instances applied to elements, with EC name encoding.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bentley.ECObjects;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;
using Bentley.StandIn;

namespace Bentley.StandIn
{
    internal sealed class PropertyData
    {
        public string Name, DisplayLabel, DefaultValue = "";
        public Bentley.DgnPlatformNET.DgnEC.CustomProperty.TypeKind Type;
        public int Priority;
        public PropertyData Clone() => (PropertyData)MemberwiseClone();
    }

    internal sealed class ItemTypeData
    {
        public string Name;
        public List<PropertyData> Properties = new List<PropertyData>();
        public ItemTypeData Clone() => new ItemTypeData { Name = Name, Properties = Properties.Select(p => p.Clone()).ToList() };

        public PropertyData Find(string name)
        {
            var encoded = name;
            ECNameValidation.EncodeToValidName(ref encoded);
            return Properties.FirstOrDefault(p => p.Name == encoded);
        }
    }

    internal sealed class LibraryData
    {
        public string Name;
        public List<ItemTypeData> ItemTypes = new List<ItemTypeData>();
        public LibraryData Clone() => new LibraryData { Name = Name, ItemTypes = ItemTypes.Select(i => i.Clone()).ToList() };
    }
}

namespace Bentley.ECObjects
{
    public static class ECNameValidation
    {
        /// <summary>Replaces each character that an EC name may not hold (and a leading digit) by
        /// __x####__ with its hexadecimal code; true when the name changed.</summary>
        public static bool EncodeToValidName(ref string name)
        {
            var builder = new StringBuilder();
            for (int i = 0; i < name.Length; i++)
            {
                var c = name[i];
                bool valid = c == '_' || (c < 128 && char.IsLetter(c)) || (i > 0 && c < 128 && char.IsDigit(c));
                builder.Append(valid ? c.ToString() : string.Format("__x{0:X4}__", (int)c));
            }
            var changed = builder.ToString() != name;
            name = builder.ToString();
            return changed;
        }
    }
}

namespace Bentley.ECObjects.Schema
{
    public interface IECProperty { string Name { get; } }
}

namespace Bentley.ECObjects.Instance
{
    public interface IECPropertyValue
    {
        string StringValue { get; set; }
        IECProperty Property { get; }
    }
}

namespace Bentley.DgnPlatformNET.DgnEC
{
    public sealed class ItemTypeLibrary : IDisposable
    {
        internal readonly LibraryData Data;
        readonly DesignFileObject file;
        ItemTypeLibrary(LibraryData data, DesignFileObject file) { Data = data; this.file = file; }

        /// <summary>A new library of that name, kept in the file once written.</summary>
        public static ItemTypeLibrary Create(string name, DgnFile dgnFile) => new ItemTypeLibrary(new LibraryData { Name = name }, dgnFile.File);

        public static ItemTypeLibrary FindByName(string name, DgnFile dgnFile) =>
            dgnFile.File.Libraries.TryGetValue(name, out var data) ? new ItemTypeLibrary(data.Clone(), dgnFile.File) : null;

        public string Name => Data.Name;

        public ItemType AddItemType(string name)
        {
            if (Data.ItemTypes.Any(i => i.Name == name)) return null;
            var itemType = new ItemTypeData { Name = name };
            Data.ItemTypes.Add(itemType);
            return new ItemType(itemType, this);
        }

        public ItemType GetItemTypeByName(string name)
        {
            var itemType = Data.ItemTypes.FirstOrDefault(i => i.Name == name);
            return itemType == null ? null : new ItemType(itemType, this);
        }

        public bool Write()
        {
            file.Libraries[Data.Name] = Data.Clone();
            return true;
        }

        public void Dispose() { }
    }

    public sealed class ItemType
    {
        internal readonly ItemTypeData Data;
        internal ItemType(ItemTypeData data, ItemTypeLibrary library) { Data = data; Library = library; }
        public string Name => Data.Name;
        public ItemTypeLibrary Library { get; }

        /// <summary>A string property stored under the EC-encoded form of the name.</summary>
        public CustomProperty AddProperty(string name)
        {
            var encoded = name;
            ECNameValidation.EncodeToValidName(ref encoded);
            var property = new PropertyData { Name = encoded, DisplayLabel = name };
            Data.Properties.Add(property);
            return new CustomProperty(property);
        }

        public CustomProperty GetPropertyByName(string name)
        {
            var property = Data.Find(name);
            return property == null ? null : new CustomProperty(property);
        }
    }

    public sealed class CustomProperty
    {
        public enum TypeKind { String, Integer, Double, Boolean }
        readonly PropertyData data;
        internal CustomProperty(PropertyData data) { this.data = data; }
        public string Name => data.Name;
        public TypeKind Type { get => data.Type; set => data.Type = value; }
        public string DefaultValue { get => data.DefaultValue; set => data.DefaultValue = value; }
        public int Priority { get => data.Priority; set => data.Priority = value; }
    }

    public interface IDgnECInstance
    {
        IECPropertyValue GetPropertyValue(string propertyName);
        void WriteChanges();
    }

    /// <summary>The item types applied to one element.</summary>
    public sealed class CustomItemHost
    {
        readonly Elements.Element element;
        public CustomItemHost(Elements.Element element, bool autoWrite) { this.element = element; }

        static string Key(string library, string itemType) => library + "/" + itemType;

        public IDgnECInstance GetCustomItem(string libraryName, string itemTypeName)
        {
            if (!element.Model.Items.TryGetValue(element.Id, out var items) || !items.ContainsKey(Key(libraryName, itemTypeName)))
                return null;
            return new Instance(element, libraryName, itemTypeName);
        }

        public IDgnECInstance ApplyCustomItem(ItemType itemType)
        {
            if (!element.Model.Items.TryGetValue(element.Id, out var items))
                element.Model.Items[element.Id] = items = new Dictionary<string, Dictionary<string, string>>();
            items[Key(itemType.Library.Name, itemType.Name)] = itemType.Data.Properties.ToDictionary(p => p.Name, p => p.DefaultValue);
            return new Instance(element, itemType.Library.Name, itemType.Name);
        }

        /// <summary>Values are read from the element and written back by WriteChanges; the
        /// properties are those of the item type as written in the design file.</summary>
        sealed class Instance : IDgnECInstance
        {
            readonly Elements.Element element;
            readonly string library, itemType;
            readonly Dictionary<string, string> values;

            public Instance(Elements.Element element, string library, string itemType)
            {
                this.element = element; this.library = library; this.itemType = itemType;
                values = new Dictionary<string, string>(element.Model.Items[element.Id][Key(library, itemType)]);
            }

            public IECPropertyValue GetPropertyValue(string propertyName)
            {
                var libraries = element.Model.File.Libraries;
                var definition = libraries.ContainsKey(library) ? libraries[library].ItemTypes.FirstOrDefault(i => i.Name == itemType) : null;
                var property = definition?.Properties.FirstOrDefault(p => p.Name == propertyName);
                return property == null ? null : new Value(this, property);
            }

            public void WriteChanges() => element.Model.Items[element.Id][Key(library, itemType)] = new Dictionary<string, string>(values);

            sealed class Value : IECPropertyValue, IECProperty
            {
                readonly Instance instance;
                readonly PropertyData property;
                public Value(Instance instance, PropertyData property) { this.instance = instance; this.property = property; }
                public string Name => property.Name;
                public IECProperty Property => this;
                public string StringValue
                {
                    get => instance.values.TryGetValue(property.Name, out var v) ? v : property.DefaultValue;
                    set => instance.values[property.Name] = value;
                }
            }
        }
    }
}
