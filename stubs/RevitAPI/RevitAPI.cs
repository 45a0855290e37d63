// Stand-in for Revit's API (stubs/): Revit is a host program that cannot run here and is not
// rebuilt. It holds in memory what a family document holds (types, family parameters with their
// values and formulas, elements with their built-in parameters, categories and subcategories,
// views) and Document.SaveAs writes it as a plain text listing, one line an item. It has only the
// members that the converter calls, by their real names and signatures; no geometry is computed
// beyond the faces of extrusions. Transactions start and commit; there is no rollback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes { public enum TransactionMode { Manual } }
namespace Autodesk.Revit.UI { public class UIApplication { } }
namespace Autodesk.Revit.UI.Selection { public enum ObjectType { Element } }
namespace Autodesk.Revit.DB.Structure { public enum StructuralType { NonStructural } }
namespace Autodesk.Revit.DB.Mechanical { public enum DuctSystemType { SupplyAir, ReturnAir, ExhaustAir, OtherAir } }
namespace Autodesk.Revit.DB.Plumbing { public enum PipeSystemType { SupplyHydronic, ReturnHydronic } }

namespace Autodesk.Revit.Exceptions
{
    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException() : base("Modifying the document is forbidden outside a transaction.") { }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        readonly Dictionary<string, DefinitionFile> m_sharedParameterFiles = new Dictionary<string, DefinitionFile>();
        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();
        public string SharedParametersFilename { get; set; }

        /// <summary>The family category is named after the template file.</summary>
        public Document NewFamilyDocument(string templateFileName)
        {
            // No template file is read or checked here; Revit opens the template and builds the
            // family from it.
            return new Document(this, Path.GetFileNameWithoutExtension(templateFileName));
        }

        /// <summary>
        /// Groups and definitions are kept in memory for each file path and are never read from or
        /// written to the file, whereas Revit reads the file and writes new definitions into it.
        /// </summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (!File.Exists(SharedParametersFilename)) return null;
            string key = Path.GetFullPath(SharedParametersFilename);
            if (!m_sharedParameterFiles.ContainsKey(key)) m_sharedParameterFiles[key] = new DefinitionFile();
            return m_sharedParameterFiles[key];
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public CurveLoopsProfile NewCurveLoopsProfile(CurveArrArray curveLoops) { return new CurveLoopsProfile { Loops = curveLoops }; }
    }

    public class FamilyItemFactory
    {
        readonly Document m_doc;
        internal FamilyItemFactory(Document doc) { m_doc = doc; }

        public ReferencePlane NewReferencePlane(XYZ bubbleEnd, XYZ freeEnd, XYZ cutVec, View pView)
        {
            // The view argument is ignored here; Revit makes the plane visible in that view.
            return m_doc.add(new ReferencePlane { BubbleEnd = bubbleEnd, Normal = (freeEnd - bubbleEnd).CrossProduct(cutVec).Normalize() });
        }

        public Dimension NewDimension(View view, Line line, ReferenceArray references)
        {
            // The line is ignored and the references are not checked, while Revit places the
            // dimension along the line and throws for references it cannot dimension.
            return m_doc.add(new Dimension { References = references, View = view });
        }

        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
        {
            // Any curve gives a ModelLine here and is not checked against the sketch plane; Revit
            // throws for a curve that is off the plane.
            return m_doc.add(new ModelLine { GeometryCurve = geometryCurve, text = "on " + sketchPlane.Name });
        }

        public Extrusion NewExtrusion(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double end)
        {
            Extrusion form = m_doc.add(new Extrusion { IsSolid = isSolid, Sketch = sketch(profile, sketchPlane) });
            form.get_Parameter(BuiltInParameter.EXTRUSION_END_PARAM).Set(end);
            return form;
        }

        public Revolution NewRevolution(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, Line axis, double startAngle, double endAngle)
        {
            return m_doc.add(new Revolution { IsSolid = isSolid, Sketch = sketch(profile, sketchPlane), text = "axis " + axis + " angles " + startAngle + " to " + endAngle });
        }

        public Sweep NewSweep(bool isSolid, CurveArray path, SketchPlane pathPlane, SweepProfile profile, int profileLocationCurveIndex, ProfilePlaneLocation profilePlaneLocation)
        {
            CurveArrArray pathLoops = new CurveArrArray();
            pathLoops.Append(path);
            CurveArrArray loops = ((CurveLoopsProfile)profile).Loops;
            return m_doc.add(new Sweep { IsSolid = isSolid, PathSketch = sketch(pathLoops, pathPlane), ProfileSketch = sketch(loops, null), text = "profile at curve " + profileLocationCurveIndex + " " + profilePlaneLocation });
        }

        Sketch sketch(CurveArrArray profile, SketchPlane plane)
        {
            return m_doc.add(new Sketch { Profile = profile, SketchPlane = plane });
        }
    }
}

namespace Autodesk.Revit.DB
{
    public enum TransactionStatus { Started, Committed }
    public enum BuiltInCategory { INVALID = -1 }
    public enum BuiltInParameterGroup { PG_GEOMETRY, PG_VISIBILITY, PG_MECHANICAL }
    public enum ParameterType { Length, Number, YesNo }
    public enum BuiltInParameter { FAMILY_CONTENT_PART_TYPE, FAMILY_CONTENT_SHARING_TYPE_BY_DEFAULT, FAMILY_ELEM_VISIBILITY, IS_VISIBLE_PARAM, EXTRUSION_END_PARAM, CONNECTOR_DIAMETER, CONNECTOR_WIDTH, CONNECTOR_HEIGHT }
    public enum ConnectorProfileType { Round, Rectangular }
    public enum ProfilePlaneLocation { Start }

    public class XYZ
    {
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ BasisX { get; } = new XYZ(1, 0, 0);
        public static XYZ BasisZ { get; } = new XYZ(0, 0, 1);
        public static XYZ operator +(XYZ a, XYZ b) { return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static XYZ operator -(XYZ a, XYZ b) { return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static XYZ operator *(XYZ a, double d) { return new XYZ(a.X * d, a.Y * d, a.Z * d); }
        public double DotProduct(XYZ b) { return X * b.X + Y * b.Y + Z * b.Z; }
        public XYZ CrossProduct(XYZ b) { return new XYZ(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X); }
        public XYZ Normalize() { return this * (1 / Math.Sqrt(DotProduct(this))); }
        public override string ToString() { return FormattableString.Invariant($"({X:0.###}, {Y:0.###}, {Z:0.###})"); }
    }

    public class Plane
    {
        public XYZ Origin { get; private set; }
        public XYZ Normal { get; private set; }
        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) { return new Plane { Normal = normal, Origin = origin }; }
    }

    public abstract class Curve
    {
        internal XYZ[] m_ends;
        internal XYZ GetEndPoint(int index) { return m_ends[index]; }
        public override string ToString() { return m_ends[0] + "-" + m_ends[1]; }
    }

    public class Line : Curve
    {
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) { return new Line { m_ends = new[] { endpoint1, endpoint2 } }; }
    }

    public class CurveArray : List<Curve>
    {
        public void Append(Curve curve) { Add(curve); }
    }

    public class CurveArrArray : List<CurveArray>
    {
        public void Append(CurveArray curves) { Add(curves); }
    }

    public class Reference
    {
        internal string text;
        public override string ToString() { return text; }
    }

    public class ReferenceArray : List<Reference>
    {
        public void Append(Reference reference) { Add(reference); }
    }

    public class ElementId
    {
        public ElementId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public override string ToString() { return IntegerValue.ToString(); }
    }

    public class Parameter
    {
        internal Element owner;
        internal object value;
        internal FamilyParameter associated;
        public bool Set(int value) { return set(value); }
        public bool Set(double value) { return set(value); }
        /// <summary>
        /// Any int or double is stored with no check of storage type or read-only state, where
        /// Revit refuses such a value.
        /// </summary>
        bool set(object v) { owner.Document.modify(); value = v; return true; }
        internal string text(BuiltInParameter id) { return id + (associated != null ? "->" + associated.Definition.Name : "=" + Document.format(value)); }
    }

    public class Element
    {
        readonly Dictionary<BuiltInParameter, Parameter> m_parameters = new Dictionary<BuiltInParameter, Parameter>();
        internal string text = "";
        public ElementId Id { get; internal set; }
        internal Document Document;
        public virtual string Name { get; set; }

        /// <summary>Every element has every built-in parameter, unset until it is set.</summary>
        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            // Revit gives null for a built-in parameter the element does not have; here a new
            // unset parameter is made on first request.
            if (!m_parameters.ContainsKey(parameterId)) m_parameters[parameterId] = new Parameter { owner = this };
            return m_parameters[parameterId];
        }

        public GeometryElement get_Geometry(Options options)
        {
            // Options are ignored and every element yields one solid, faceless except for
            // extrusions; Revit returns the element's real geometry.
            Solid solid = new Solid();
            solid.Faces.AddRange(faces());
            return new GeometryElement { solid };
        }

        internal virtual IEnumerable<PlanarFace> faces() { return new PlanarFace[0]; }
        internal virtual string details() { return text; }

        public override string ToString()
        {
            IEnumerable<string> parameters = m_parameters.Where(p => p.Value.value != null || p.Value.associated != null).Select(p => p.Value.text(p.Key));
            return string.Join(" ", new[] { GetType().Name, Id.ToString(), Name, details() }.Concat(parameters).Where(s => !string.IsNullOrEmpty(s)));
        }
    }

    public class View : Element
    {
        public XYZ ViewDirection { get; internal set; }
    }

    public class Family : Element
    {
        public Category FamilyCategory { get; internal set; }
    }

    public class ReferencePlane : Element
    {
        public XYZ BubbleEnd { get; internal set; }
        public XYZ Normal { get; internal set; }
        internal Plane GetPlane() { return Plane.CreateByNormalAndOrigin(Normal, BubbleEnd); }
        public Reference GetReference() { return new Reference { text = Name }; }
        internal override string details() { return "at " + BubbleEnd + " normal " + Normal; }
    }

    public class SketchPlane : Element
    {
        Plane m_plane;
        public Plane GetPlane() { return m_plane; }

        public static SketchPlane Create(Document document, ElementId planeId)
        {
            // Only reference plane ids work here, and any other element id throws an
            // InvalidCastException; Revit also accepts levels and grids.
            ReferencePlane plane = (ReferencePlane)document.GetElement(planeId);
            return document.add(new SketchPlane { m_plane = plane.GetPlane(), Name = plane.Name });
        }
    }

    public class Sketch : Element
    {
        public CurveArrArray Profile { get; internal set; }
        public SketchPlane SketchPlane { get; internal set; }
        internal override string details() { return (SketchPlane != null ? "on " + SketchPlane.Name + " " : "") + string.Join("; ", Profile.Select(loop => string.Join(" ", loop))); }
    }

    public class ModelCurve : Element
    {
        internal Curve GeometryCurve;
        internal override string details() { return GeometryCurve + " " + text; }
    }

    public class ModelLine : ModelCurve { }

    public class Dimension : Element
    {
        internal ReferenceArray References;
        internal View View;
        public FamilyParameter FamilyLabel { get; set; }
        public bool AreSegmentsEqual { get; set; }
        internal override string details() { return "in " + View.Name + " between " + string.Join(", ", References) + (FamilyLabel != null ? " label " + FamilyLabel.Definition.Name : "") + (AreSegmentsEqual ? " EQ" : ""); }
    }

    public class GenericForm : Element
    {
        internal bool IsSolid;
        public Category Subcategory { get; set; }
        internal override string details() { return ((IsSolid ? "solid" : "void") + (Subcategory != null ? " subcategory " + Subcategory.Name : "") + " " + text).Trim(); }
    }

    public class Extrusion : GenericForm
    {
        public Sketch Sketch { get; internal set; }

        /// <summary>The two end faces, then one side face for each line of the profile.</summary>
        internal override IEnumerable<PlanarFace> faces()
        {
            Plane plane = Sketch.SketchPlane.GetPlane();
            XYZ extent = plane.Normal * (double)get_Parameter(BuiltInParameter.EXTRUSION_END_PARAM).value;
            yield return face(plane.Normal * -1, plane.Origin, "start");
            yield return face(plane.Normal, plane.Origin + extent, "end");
            int side = 0;
            foreach (Line line in Sketch.Profile.SelectMany(loop => loop).OfType<Line>())
            {
                // Side normals point outward only for a loop running counterclockwise about the
                // sketch normal: with normal Z, a line from (0,0,0) to (1,0,0) gives X × Z =
                // (0,-1,0). A clockwise loop gives inward normals, while Revit's face normals
                // always point out of the solid.
                yield return face((line.GetEndPoint(1) - line.GetEndPoint(0)).CrossProduct(plane.Normal).Normalize(), line.GetEndPoint(0), "side " + ++side);
            }
        }

        PlanarFace face(XYZ normal, XYZ origin, string name)
        {
            return new PlanarFace { FaceNormal = normal, Origin = origin, Reference = new Reference { text = "Extrusion " + Id + " " + name + " face" } };
        }
    }

    public class Revolution : GenericForm
    {
        public Sketch Sketch { get; internal set; }
    }

    public class Sweep : GenericForm
    {
        public Sketch PathSketch { get; internal set; }
        public Sketch ProfileSketch { get; internal set; }
    }

    public class SweepProfile { }

    public class CurveLoopsProfile : SweepProfile
    {
        internal CurveArrArray Loops;
    }

    public class ConnectorElement : Element
    {
        public static ConnectorElement CreateDuctConnector(Document document, Mechanical.DuctSystemType ductSystemType, ConnectorProfileType profileShape, Reference planarFace)
        {
            return document.add(new ConnectorElement { text = "duct " + ductSystemType + " " + profileShape + " on " + planarFace });
        }

        public static ConnectorElement CreatePipeConnector(Document document, Plumbing.PipeSystemType pipeSystemType, Reference planarFace)
        {
            return document.add(new ConnectorElement { text = "pipe " + pipeSystemType + " on " + planarFace });
        }
    }

    public class Options { }
    public class GeometryObject { }
    public class GeometryElement : List<GeometryObject> { }

    public class Solid : GeometryObject
    {
        public FaceArray Faces { get; } = new FaceArray();
    }

    public class FaceArray : List<Face> { }

    public class Face
    {
        public Reference Reference { get; internal set; }
    }

    public class PlanarFace : Face
    {
        public XYZ FaceNormal { get; internal set; }
        public XYZ Origin { get; internal set; }
    }

    public static class JoinGeometryUtils
    {
        public static void JoinGeometry(Document document, Element firstElement, Element secondElement)
        {
            // The pair is recorded without checking overlap or an existing join; Revit throws for
            // elements already joined.
            document.modify();
            document.m_joinsAndCuts.Add("Join " + firstElement.Id + " " + secondElement.Id);
        }
    }

    public static class SolidSolidCutUtils
    {
        public static void AddCutBetweenSolids(Document document, Element solidToBeCut, Element cuttingSolid)
        {
            // Recorded without checking whether the cut is allowed, where Revit throws.
            document.modify();
            document.m_joinsAndCuts.Add("Cut " + solidToBeCut.Id + " by " + cuttingSolid.Id);
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        IEnumerable<Element> m_elements;
        public FilteredElementCollector(Document document) { m_elements = document.m_elements; }
        public FilteredElementCollector OfClass(Type type) { m_elements = m_elements.Where(type.IsInstanceOfType); return this; }
        /// <summary>
        /// Revit throws when a collector with no filter applied is iterated; this stub iterates
        /// every element.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() { return m_elements.ToList().GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Category
    {
        public string Name { get; internal set; }
        public CategoryNameMap SubCategories { get; } = new CategoryNameMap();
    }

    public class CategoryNameMap : List<Category> { }

    public class Settings
    {
        public Categories Categories { get; } = new Categories();
    }

    public class Categories
    {
        internal Document m_doc;
        public Category NewSubcategory(Category parentCategory, string name)
        {
            // A repeated name adds a second subcategory here; Revit throws for a name already in
            // use.
            m_doc.modify();
            Category category = new Category { Name = name };
            parentCategory.SubCategories.Add(category);
            return category;
        }
    }

    public class Definition
    {
        public string Name { get; internal set; }
        public ParameterType ParameterType { get; internal set; }
    }

    public class ExternalDefinition : Definition
    {
        internal Guid GUID;
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type) { Name = name; Type = type; }
        internal string Name;
        internal ParameterType Type;
        public Guid GUID { get; set; }
    }

    public class DefinitionFile
    {
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
    }

    public class DefinitionGroups : List<DefinitionGroup>
    {
        public DefinitionGroup get_Item(string name) { return this.FirstOrDefault(g => g.Name == name); }
        public DefinitionGroup Create(string name) { DefinitionGroup group = new DefinitionGroup { Name = name }; Add(group); return group; }
    }

    public class DefinitionGroup
    {
        internal string Name;
        public Definitions Definitions { get; } = new Definitions();
    }

    public class Definitions : List<Definition>
    {
        public Definition get_Item(string name) { return this.FirstOrDefault(d => d.Name == name); }

        public Definition Create(ExternalDefinitionCreationOptions option)
        {
            ExternalDefinition definition = new ExternalDefinition { Name = option.Name, ParameterType = option.Type, GUID = option.GUID == Guid.Empty ? Guid.NewGuid() : option.GUID };
            Add(definition);
            return definition;
        }
    }

    public class FamilyParameter
    {
        internal BuiltInParameterGroup group;
        public Definition Definition { get; internal set; }
        internal bool IsInstance;
        internal string Formula;
        internal Guid GUID;
    }

    public class FamilyType
    {
        internal readonly Dictionary<FamilyParameter, object> values = new Dictionary<FamilyParameter, object>();
        internal string Name;
    }

    public class FamilyManager
    {
        readonly Document m_doc;
        internal readonly List<FamilyParameter> m_parameters = new List<FamilyParameter>();
        internal readonly List<FamilyType> m_types = new List<FamilyType>();
        internal FamilyManager(Document doc) { m_doc = doc; }
        internal FamilyType CurrentType;

        public FamilyParameter get_Parameter(string name) { return m_parameters.FirstOrDefault(p => p.Definition.Name == name); }
        public FamilyParameter get_Parameter(Guid guid) { return m_parameters.FirstOrDefault(p => p.GUID == guid && guid != Guid.Empty); }

        public FamilyParameter AddParameter(string parameterName, BuiltInParameterGroup parameterGroup, ParameterType parameterType, bool isInstance)
        {
            return add(new FamilyParameter { Definition = new Definition { Name = parameterName, ParameterType = parameterType }, group = parameterGroup, IsInstance = isInstance });
        }

        public FamilyParameter AddParameter(ExternalDefinition familyDefinition, BuiltInParameterGroup parameterGroup, bool isInstance)
        {
            return add(new FamilyParameter { Definition = familyDefinition, group = parameterGroup, IsInstance = isInstance, GUID = familyDefinition.GUID });
        }

        FamilyParameter add(FamilyParameter parameter)
        {
            m_doc.modify();
            if (get_Parameter(parameter.Definition.Name) != null) throw new ArgumentException("A parameter named " + parameter.Definition.Name + " exists already.");
            m_parameters.Add(parameter);
            return parameter;
        }

        public void Set(FamilyParameter familyParameter, int value) { set(familyParameter, value); }
        public void Set(FamilyParameter familyParameter, double value) { set(familyParameter, value); }

        void set(FamilyParameter familyParameter, object value)
        {
            m_doc.modify();
            if (CurrentType == null) throw new InvalidOperationException("The family has no current type.");
            CurrentType.values[familyParameter ?? throw new ArgumentNullException(nameof(familyParameter))] = value;
        }

        public void SetFormula(FamilyParameter familyParameter, string formula)
        {
            m_doc.modify();
            // Any text is stored; Revit parses the formula and throws on one it cannot use.
            familyParameter.Formula = formula;
        }

        public FamilyType NewType(string typeName)
        {
            // Duplicate type names are accepted here, unlike Revit.
            m_doc.modify();
            FamilyType type = new FamilyType { Name = typeName };
            m_types.Add(type);
            CurrentType = type;
            return type;
        }

        public void AssociateElementParameterToFamilyParameter(Parameter elementParameter, FamilyParameter familyParameter)
        {
            m_doc.modify();
            elementParameter.associated = familyParameter;
        }
    }

    public class Transaction : IDisposable
    {
        readonly Document m_doc;
        bool m_started;
        public Transaction(Document document, string name) { m_doc = document; }

        public TransactionStatus Start()
        {
            if (m_doc.IsModifiable) throw new InvalidOperationException("A transaction is open already.");
            m_doc.IsModifiable = m_started = true;
            return TransactionStatus.Started;
        }

        public TransactionStatus Commit()
        {
            // Committing a transaction that was not started succeeds here; Revit throws.
            m_doc.IsModifiable = m_started = false;
            return TransactionStatus.Committed;
        }

        public void Dispose()
        {
            // An unfinished transaction is committed on disposal, whereas Revit rolls it back.
            if (m_started) Commit();
        }
    }

    public class Document
    {
        internal readonly List<Element> m_elements = new List<Element>();
        internal readonly List<string> m_joinsAndCuts = new List<string>();

        internal Document(ApplicationServices.Application application, string categoryName)
        {
            Application = application;
            FamilyManager = new FamilyManager(this);
            FamilyCreate = new Creation.FamilyItemFactory(this);
            Settings.Categories.m_doc = this;
            IsModifiable = true;
            OwnerFamily = add(new Family { FamilyCategory = new Category { Name = categoryName } });
            add(new View { Name = "Ref. Level", ViewDirection = XYZ.BasisZ });
            add(new View { Name = "Front", ViewDirection = new XYZ(0, -1, 0) });
            IsModifiable = false;
        }

        public ApplicationServices.Application Application { get; }
        public FamilyManager FamilyManager { get; }
        public Creation.FamilyItemFactory FamilyCreate { get; }
        public Family OwnerFamily { get; }
        public Settings Settings { get; } = new Settings();
        public bool IsModifiable { get; internal set; }

        /// <summary>
        /// An unknown id throws InvalidOperationException from First; Revit gives null.
        /// </summary>
        public Element GetElement(ElementId id) { return m_elements.First(e => e.Id.IntegerValue == id.IntegerValue); }

        internal void modify()
        {
            if (!IsModifiable) throw new Exceptions.ModificationOutsideTransactionException();
        }

        internal T add<T>(T element) where T : Element
        {
            modify();
            element.Id = new ElementId(m_elements.Count + 1);
            element.Document = this;
            m_elements.Add(element);
            return element;
        }

        internal static string format(object value)
        {
            return value is double ? ((double)value).ToString("0.####", System.Globalization.CultureInfo.InvariantCulture) : Convert.ToString(value);
        }

        /// <summary>Writes the family as a plain text listing.</summary>
        public void SaveAs(string filepath)
        {
            List<string> lines = new List<string> { "Family " + Path.GetFileNameWithoutExtension(filepath) + " category " + OwnerFamily.FamilyCategory.Name };
            lines.AddRange(OwnerFamily.FamilyCategory.SubCategories.Select(c => "Subcategory " + c.Name));
            lines.AddRange(FamilyManager.m_types.Select(t => "Type " + t.Name));
            foreach (FamilyParameter p in FamilyManager.m_parameters)
            {
                IEnumerable<string> values = FamilyManager.m_types.Where(t => t.values.ContainsKey(p)).Select(t => t.Name + "=" + format(t.values[p]));
                lines.Add(string.Join(" ", new[] { "Parameter", p.Definition.Name, p.Definition.ParameterType.ToString(), p.group.ToString(), p.IsInstance ? "instance" : "type" }
                    .Concat(values).Concat(p.Formula != null ? new[] { "formula " + p.Formula } : new string[0])));
            }
            lines.AddRange(m_elements.Select(e => e.ToString()));
            lines.AddRange(m_joinsAndCuts);
            File.WriteAllLines(filepath, lines);
        }

        /// <summary>
        /// Nothing is closed or saved and saveModified is ignored; Revit closes the document,
        /// saving it first when asked.
        /// </summary>
        public bool Close(bool saveModified) { return true; }
    }
}
