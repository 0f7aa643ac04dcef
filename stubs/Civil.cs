// Stand-in for the host's civil extension: named alignments made from elements of a model, found
// through consensus connections on the active model or on an attachment.
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.CifNET.GeometryModel.SDK;
using Bentley.DgnPlatformNET;
using Bentley.StandIn;

namespace Bentley.CifNET.SDK
{
    public class ConsensusConnection : IDisposable
    {
        internal readonly ModelObject Model;
        internal ConsensusConnection(ModelObject model) { Model = model; }
        public ConsensusConnection(DgnAttachment attachment) : this(attachment.GetDgnModel().Model) { }

        public IEnumerable<GeometricModel> GetAllGeometricModels() => new[] { new GeometricModel(Model) };

        public void Dispose() { }
    }
}

namespace Bentley.CifNET.SDK.Edit
{
    public class ConsensusConnectionEdit : ConsensusConnection
    {
        ConsensusConnectionEdit(ModelObject model) : base(model) { }

        public static ConsensusConnectionEdit GetActive() => new ConsensusConnectionEdit(Bentley.Interop.MicroStationDGN.ApplicationClass.Current.Model);

        public GeometricModel GetActiveGeometricModel() => new GeometricModel(Model);
    }
}

namespace Bentley.CifNET.GeometryModel.SDK
{
    public sealed class GeometricModel
    {
        readonly ModelObject model;
        internal GeometricModel(ModelObject model) { this.model = model; }
        public IEnumerable<Alignment> Alignments => model.Alignments.Select(a => new Alignment(a.Key, model));
    }

    public sealed class Alignment
    {
        readonly ModelObject model;
        internal Alignment(string name, ModelObject model) { Name = name; this.model = model; }

        public string Name { get; }
        public DgnModel DgnModel => new DgnModel(model);

        /// <summary>For the example and tests: makes the element, already in a model, an alignment of that name.</summary>
        public static Alignment Create(string name, Bentley.Interop.MicroStationDGN.Element element)
        {
            var model = ((ElementObject)element).Model ?? throw new ArgumentException("The element is not in a model.");
            model.Alignments.Add(new KeyValuePair<string, long>(name, element.ID64));
            return new Alignment(name, model);
        }

        /// <summary>The alignment made from the element, or null when it is none.</summary>
        public static Alignment CreateFromElement(Bentley.CifNET.SDK.ConsensusConnection connection, Bentley.DgnPlatformNET.Elements.Element element)
        {
            var found = element.Model.Alignments.Where(a => a.Value == element.Id).ToList();
            return found.Count == 0 ? null : new Alignment(found[0].Key, element.Model);
        }
    }
}
