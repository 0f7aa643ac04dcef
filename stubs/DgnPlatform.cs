// Stand-in for the host: the Bentley.DgnPlatformNET view of the design file (models, attachments,
// element ids) and the element set tool with its locate, over the same stored elements.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Bentley.Interop.MicroStationDGN;
using Bentley.StandIn;

namespace Bentley.DgnPlatformNET
{
    public enum MSElementType { Line = 3, LineString = 4, ComplexString = 12, Arc = 16, BsplineCurve = 27 }

    public enum StatusInt { Success = 0, Error = 32768 }

    public enum ComponentMode { Normal, Innermost }

    public sealed class ElementId : IEquatable<ElementId>
    {
        internal readonly long Value;
        public ElementId(ref long id) { Value = id; }
        public static explicit operator long(ElementId id) => id.Value;
        public bool Equals(ElementId other) => other != null && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    public sealed class DgnFile
    {
        internal readonly DesignFileObject File;
        internal DgnFile(DesignFileObject file) { File = file; }
        public string GetFileName() => File.FullName;
    }

    public sealed class ModelInfo
    {
        public string Name { get; internal set; }
        public string DefaultRefLogical { get; internal set; }
    }

    public class DgnModelRef
    {
        internal readonly ModelObject Model;
        internal DgnModelRef(ModelObject model) { Model = model; }
        public DgnAttachment AsDgnAttachment() => this as DgnAttachment;
    }

    public sealed class DgnModel : DgnModelRef
    {
        internal DgnModel(ModelObject model) : base(model) { }

        public Elements.Element FindElementById(ElementId id) =>
            Model.Stored.ContainsKey(id.Value) ? new Elements.Element(Model, id.Value) : null;

        public DgnModelRefList GetDgnAttachments() => new DgnModelRefList(Model.Attachments.Select(a => (DgnModelRef)new DgnAttachment(a)));

        public IEnumerable<Elements.Element> GetGraphicElements() => Model.Stored.Keys.ToList().Select(id => new Elements.Element(Model, id));

        public ModelInfo GetModelInfo() => new ModelInfo { Name = Model.Name, DefaultRefLogical = Model.DefaultLogicalName };

        public DgnFile GetDgnFile() => new DgnFile(Model.File);
    }

    public sealed class DgnAttachment : DgnModelRef
    {
        readonly Attachment attachment;
        internal DgnAttachment(Attachment attachment) : base(attachment.Model) { this.attachment = attachment; }
        public bool IsMissingFile => attachment.Missing;
        public DgnModel GetDgnModel() => IsMissingFile ? null : new DgnModel(Model);
    }

    public sealed class DgnModelRefList : IEnumerable<DgnModelRef>
    {
        readonly List<DgnModelRef> items;
        internal DgnModelRefList(IEnumerable<DgnModelRef> items) { this.items = items.ToList(); }
        public IEnumerator<DgnModelRef> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class DgnButtonEvent
    {
        internal readonly Point3d Point;
        public DgnButtonEvent(Point3d point) { Point = point; }
    }

    public sealed class HitPath
    {
        readonly Elements.Element element;
        internal HitPath(Elements.Element element) { this.element = element; }
        /// <summary>
        /// This is always one here, while the host's hit path can hold several entries, from the
        /// outermost element down to the located component.
        /// </summary>
        public int Count => 1;
        /// <summary>
        /// Head and cursor element are the same element here; in the host they differ when the hit
        /// is on a component of a complex element, the head being the outermost one.
        /// </summary>
        public Elements.Element GetHeadElement() => element;
        public Elements.Element GetCursorElement() => element;
    }

    public static class AccuSnap
    {
        public static bool LocateEnabled { get; set; }
        public static bool SnapEnabled { get; set; }
        public static ComponentMode Mode { get; private set; }
        public static void SetComponentMode(ComponentMode mode) => Mode = mode;
    }

    public static class NotificationManager
    {
        public static void OutputPrompt(string prompt) => ApplicationClass.Current.Prompts.Add(prompt);
    }

    /// <summary>Base of element set tools: installed as the running command; the user's data and
    /// reset buttons reach OnDataButton and OnResetButton.</summary>
    public abstract class DgnElementSetTool
    {
        List<long> hits = new List<long>();
        int next;

        protected virtual string GetToolName() => GetType().Name;
        protected virtual bool IsModifyOriginal() => true;
        public virtual bool WantMakeCopy() => false;
        protected virtual bool WantDynamics() => false;
        protected virtual bool NeedAcceptPoint() => false;
        protected virtual bool NeedPointForSelection() => false;
        protected virtual bool WantAdditionalLocate(DgnButtonEvent ev) => false;
        protected virtual bool AcceptIdentifiesNext() => false;
        protected virtual bool WantAutoLocate() => false;
        protected virtual void OnPostInstall() { }
        protected virtual void OnRestartTool() { }
        protected virtual bool OnDataButton(DgnButtonEvent ev) => false;
        protected virtual bool OnResetButton(DgnButtonEvent ev) => false;
        public abstract StatusInt OnElementModify(Elements.Element element);

        protected virtual bool OnPostLocate(HitPath path, out string cantAcceptReason)
        {
            cantAcceptReason = string.Empty;
            return true;
        }

        public void InstallTool()
        {
            ApplicationClass.Current.InstallTool(this);
            OnPostInstall();
        }

        /// <summary>
        /// This does nothing in this stub, while the host's begins picking elements by locate.
        /// </summary>
        protected void BeginPickElements() { }

        /// <summary>The next element of the active model at the button's point that OnPostLocate
        /// takes, nearest first; a new search starts again at the nearest. Null when none is left.</summary>
        protected HitPath DoLocate(DgnButtonEvent ev, bool newSearch, int complexComponent)
        {
            // The complexComponent argument is ignored here, and so is the mode set through
            // AccuSnap.SetComponentMode, so a hit is always the whole stored element; in the host
            // these choose whether a component of a complex element is located.
            var app = ApplicationClass.Current;
            if (newSearch)
            {
                hits = app.Model.ElementsAt(ev.Point, app.LocateTolerance).ToList();
                next = 0;
            }
            while (next < hits.Count)
            {
                var path = new HitPath(new Elements.Element(app.Model, hits[next++]));
                if (OnPostLocate(path, out _)) return path;
            }
            return null;
        }

        internal bool DataButton(DgnButtonEvent ev) => OnDataButton(ev);
        internal bool ResetButton(DgnButtonEvent ev) => OnResetButton(ev);
    }
}

namespace Bentley.DgnPlatformNET.Elements
{
    /// <summary>The DgnPlatformNET view of a stored element.</summary>
    public class Element
    {
        internal readonly ModelObject Model;
        internal readonly long Id;
        internal Element(ModelObject model, long id) { Model = model; Id = id; }

        public ElementId ElementId { get { long id = Id; return new ElementId(ref id); } }
        public MSElementType ElementType => (MSElementType)(int)Model.Stored[Id].Type;
        /// <summary>
        /// This is always null here, while in the host a component of a complex element gives its
        /// parent.
        /// </summary>
        public Element ParentElement => null;
    }
}
