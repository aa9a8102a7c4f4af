using MyNX.Numerics;
using NXOpen;
using NXOpen.Assemblies;
using NXOpen.BlockStyler;
using NXOpen.UF;
using NXOpen.UserDefinedObjects;
using OBRELIN.BOM.BOM;
using System;
using System.Linq;

namespace OBRELIN.BOM.ScrewEjectorPin
{
  /// <summary>
  /// Books the selected pin bodies as the chosen config item: each through AddPart against the
  /// item's library part, kept as an EjectorPin of the item's type and specified as measured.
  /// </summary>
  class GarviVioTagEjector : BaseUserBlockForm
  {
    private static UFSession theUfSession;
    private static Session theSession;

    [BlockAttribute("selection0")]
    protected SelectionEx selection0;

    [BlockAttribute("enum0")]
    protected EnumerationEx enum0;

    [BlockAttribute("enum01")]
    protected EnumerationEx enum01;

    GarviVioTagEjectorConfig _tagEjectorConfig;

    DisplayableObject[] _partInfoObjects = new DisplayableObject[0];

    readonly bool _onePin;

    internal GarviVioTagEjector() : this("GarviVioTagEjector.dlx", false)
    {
    }

    /// <summary>
    /// With onePin, one pin is picked, and it may also be a component.
    /// </summary>
    protected GarviVioTagEjector(string dlxFileName, bool onePin) : base(dlxFileName)
    {
      _onePin = onePin;
    }

    internal static void Show_MY_TagEjector()
    {
      UIEx.ShowForm<GarviVioTagEjector>();
    }

    protected override void OnInitialize()
    {
      // What existing part infos are made of is gathered once, as TagScrew does.
      _partInfoObjects = theSession.Parts.Work.GetModlPartInfos().SelectMany(obj => obj.GetSelectObject()).ToArray();
      selection0.SelectMode = _onePin ? SelectObject.SelectModeType.Single : SelectObject.SelectModeType.Multiple;
      var masks = new Selection.MaskTriple[] { new Selection.MaskTriple(UFConstants.UF_solid_type, UFConstants.UF_solid_body_subtype, UFConstants.UF_UI_SEL_FEATURE_SOLID_BODY), new Selection.MaskTriple(UFConstants.UF_component_type, 0, 0) };
      selection0.SetSelectionFilter(Selection.SelectionAction.ClearAndEnableSpecific, _onePin ? masks : masks.Take(1).ToArray());

      _tagEjectorConfig = GarviVioTagEjectorConfig.FromFile(SessionEx.AskUserPath("Config", "GarviVioTagEjector.xml"));
      enum0.SetEnumMembers(_tagEjectorConfig.Associates.Select(obj => obj.Category).ToArray());
      enum0.Value = 0;
      enum0.Show = _tagEjectorConfig.Associates.Length > 1;
      OnUpdate(enum0);
    }

    protected override void OnUpdate(UIBlock block)
    {
      if (block == enum0)
      {
        enum01.SetEnumMembers(_tagEjectorConfig.Associates[enum0.Value].Items.Select(obj => obj.Name).ToArray());
        enum01.Value = 0;
      }
    }

    /// <summary>
    /// Refuses what a part info is already made of, and whatever does not measure as a pin.
    /// </summary>
    protected override bool OnFilter(UIBlock block, TaggedObject selectedObject)
    {
      if (block == selection0)
        return !_partInfoObjects.Contains(selectedObject) && AskPin((DisplayableObject)selectedObject) != null;
      return base.OnFilter(block, selectedObject);
    }

    protected override int OnApply()
    {
      var item = _tagEjectorConfig.Associates[enum0.Value].Items[enum01.Value];
      var addPart = new AddPart();
      foreach (var obj in selection0.SelectedObjects.OfType<DisplayableObject>())
        Book(addPart, obj, item);
      return 0;
    }

    /// <summary>
    /// Books one pin against the item's library part. AddPart makes a plain PartInfo; it is copied
    /// to an EjectorPin of the item's type (a type name that is no member gives 0) with the
    /// measured specification, which takes its blank box, and the PartInfo is deleted.
    /// </summary>
    void Book(AddPart addPart, DisplayableObject obj, GarviVioTagEjectorConfig.Item item)
    {
      var pin = AskPin(obj);
      var partInfo = addPart.AddObj(new DisplayableObject[] { obj }, pin.CSys, item.AssociateID);
      if (partInfo == null)
        return;
      var ejectorPin = partInfo.CopyPartInfo<EjectorPin>();
      EjectorPin.Types type;
      Enum.TryParse(item.Type, out type);
      ejectorPin.Type = type;
      ejectorPin.Specification = pin.AskSpecification(partInfo.PartCode, item.Shoulder);
      UserObjectManager.AskAllUserObjects<PartBlankBox>(theSession.Parts.Work).First(b => b.SelectBody.Contains(partInfo)).SelectBody = new DisplayableObject[] { ejectorPin };
      theUfSession.Obj.DeleteObject(partInfo.Tag);
      addPart.ExistPartInfos.Add(new GarviVioAddPiecePart.ExistPartInfo(ejectorPin));
    }

    internal class Pin
    {
      internal CylinderFace[] Cylinders;
      internal CSys CSys;
      internal double Length;

      /// <summary>
      /// code, diameter, '*', length: the diameter of the longest cylinder, or with a shoulder of
      /// the thinnest one (the pin past its shoulder); e.g. EP5*105.
      /// </summary>
      internal string AskSpecification(string code, bool shoulder)
      {
        var d = shoulder ? Cylinders.Min(obj => obj.Diameter) : Cylinders.OrderByDescending(obj => obj.Height).First().Diameter;
        return $"{code}{d}*{Math.Round(Length, 3)}";
      }
    }

    /// <summary>
    /// A pin is a body (or a component's body) of coaxial outer cylinders whose planes are square to
    /// their axis; anything else gives null. Its frame sits on the axis at the head (the thickest
    /// cylinder) with Z towards the longest one; its length is its extent along Z.
    /// </summary>
    static Pin AskPin(DisplayableObject obj)
    {
      var bodies = obj is Component ? ((Component)obj).GetBodyOccurrences("", "FALSE") : new[] { obj as Body };
      if (bodies.Length != 1 || bodies[0] == null)
        return null;
      var faces = bodies[0].GetFaces();
      var cylinders = faces.Where(obj1 => obj1.SolidFaceType == Face.FaceType.Cylindrical).Select(obj1 => new CylinderFace(obj1)).ToArray();
      if (!cylinders.Any())
        return null;
      var head = cylinders.OrderByDescending(obj1 => obj1.Diameter).First();
      var axis = new Axis3(head.Position, head.MajorAxis);
      if (cylinders.Any(obj1 => !obj1.IsOuter || new Axis3(obj1.Position, obj1.MajorAxis) != axis)
        || faces.Any(obj1 => obj1.SolidFaceType != Face.FaceType.Cylindrical && (obj1.SolidFaceType != Face.FaceType.Planar || !obj1.AskFaceProps2().UnitFaceNormal.IsParallel(head.MajorAxis))))
        return null;
      var shank = cylinders.OrderByDescending(obj1 => obj1.Height).First();
      var z = head.MajorAxis;
      if ((shank.Face.AskFaceProps2().Point - head.Face.AskFaceProps2().Point).Dot(z) < 0)
        z = -z;
      var csys = new CSys(head.Position, Matrix3.UF_MTX3_initialize_z(z));
      return new Pin { Cylinders = cylinders, CSys = csys, Length = new BoundingBox(bodies, csys).Height };
    }
  }
}
