/*
 * Dialog that recognises screws among selected solid bodies by an inside hexagon and their planar
 * and cylindrical faces, then records each one as a ScrewInfo user object with BOM fields. OnApply
 * classifies bodies through OnApplyBody and creates the screw objects. For config items of the
 * category chosen in enum0 that have an ID, it overwrites matching screws' fields from a library
 * part through AddPart. The tree lists those config items, and editing the ID column saves the
 * config at once. FindHexagon caches results in _theFilter, shared by selection filtering and
 * apply; OnShown creates that cache, so filtering relies on it having run.
 */
using MyNX;
using MyNX.Numerics;
using NXOpen;
using NXOpen.BlockStyler;
using NXOpen.UF;
using NXOpen.UserDefinedObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace OBRELIN.BOM.ScrewEjectorPin
{
  class GarviVioTagScrew : BaseUserBlockForm
  {
    private static UFSession theUfSession;
    private static Session theSession;
    private static UI theUI;

    [BlockAttribute("group0")]
    protected GroupEx group0;

    [BlockAttribute("selection0")]
    protected SelectionEx selection0;

    [BlockAttribute("toggle01")]
    protected ToggleEx toggle01;

    [BlockAttribute("group")]
    protected GroupEx group;

    [BlockAttribute("string2")]
    protected StringEx string2;

    [BlockAttribute("toggle0")]
    protected ToggleEx toggle0;

    [BlockAttribute("enum0")]
    protected EnumerationEx enum0;

    [BlockAttribute("tree_control0")]
    protected TreeControlEx tree_control0;

    [BlockAttribute("integer0")]
    protected IntegerEx integer0;

    /// <summary>
    /// Hexagon lookups keyed by body, filled on first request using integer0's value at that
    /// moment; a later change to integer0 does not re-evaluate bodies already cached.
    /// </summary>
    Dictionary<Body, InsideHexagonFeature> _theFilter;

    GarviVioTagScrewConfig _tagScrewConfigg;

    /// <summary>
    /// Starts empty so OnFilter's Contains check works before OnInitialize fills it.
    /// </summary>
    Body[] _partInfoBodies = new Body[0];

    internal GarviVioTagScrew() : base("GarviVioTagScrew.dlx")
    {
    }

    protected override void OnInitialize()
    {
      tree_control0.SetOnEditOptionSelectedHandler(new Tree.OnEditOptionSelectedCallback(OnEditOptionSelectedCallback));
      tree_control0.SetAskEditControlHandler(new Tree.AskEditControlCallback(AskEditControlCallback));

      // Bodies already owned by part-info objects in the work part; OnFilter refuses them so a
      // body is not recorded twice.
      _partInfoBodies = theSession.Parts.Work.GetModlPartInfos().SelectMany(obj => obj.GetAllBodies()).ToArray();
      selection0.SetSelectionFilter(Selection.SelectionAction.ClearAndEnableSpecific, new Selection.MaskTriple[] { new Selection.MaskTriple(UFConstants.UF_solid_type, UFConstants.UF_solid_body_subtype, UFConstants.UF_UI_SEL_FEATURE_SOLID_BODY) });

      string2.ListItems = BOM.MoldPartLibrary.GetCurrentLibrary(false).Materials.GetLocalNameList();

      // Loaded once per dialog; the tree, the category list and OnApply all read this same
      // instance, and edits are saved back to it.
      _tagScrewConfigg = GarviVioTagScrewConfig.FromFile(SessionEx.AskUserPath("Config", "GarviVioTagScrew.xml"));
      enum0.SetEnumMembers(_tagScrewConfigg.Associates.Select((obj) => { return obj.Category; }).ToArray());
      enum0.Value = 0;
      // The category list is hidden when only one category exists, since index 0 is then the only
      // choice.
      enum0.Show = _tagScrewConfigg.Associates.Length > 1;
    }

    internal Tree.EditControlOption OnEditOptionSelectedCallback(Tree tree, Node node, int columnID, int selectedOptionID, string selectedOptionText, Tree.ControlType type)
    {
      if (columnID == 2)
      {
        var name = node.GetColumnDisplayText(0);
        // Finds the item by the node's Name column in the current category and stores the chosen
        // text as its ID, then writes the config file immediately.
        _tagScrewConfigg.Associates[enum0.Value].Items.First((obj) => { return obj.Name == name; }).AssociateID = selectedOptionText;
        _tagScrewConfigg.Save();
        return Tree.EditControlOption.Accept;
      }

      return Tree.EditControlOption.Reject;
    }

    internal Tree.ControlType AskEditControlCallback(Tree tree, Node node, int columnID)
    {
      if (columnID == 2)
      {
        var text = node.GetColumnDisplayText(columnID);
        // The combo box is offered only the cell's current text as its option.
        tree.SetEditOptions(new string[] { text }, 0);
        return Tree.ControlType.ComboBox;
      }

      return Tree.ControlType.None;
    }

    protected override void OnShown()
    {
      _theFilter = new Dictionary<Body, InsideHexagonFeature>();
      tree_control0.Columns.InsertColumn(UFTextEx.TranslateString2("Name"), 100);
      tree_control0.Columns.InsertColumn(UFTextEx.TranslateString2("Type"), 100);
      tree_control0.Columns.InsertColumn(UFTextEx.TranslateString2("ID"), 100);
      // Fills the tree for the initial category, the same way a category change does.
      OnUpdate(enum0);
    }

    /// <summary>
    /// Geometry measured from one body by OnApplyBody; Type stays None when the body is not
    /// recognised as a screw.
    /// </summary>
    internal struct ScrewBody
    {
      internal ScrewInfo.Types Type;
      internal Body Body;
      internal double Length;
      internal double ScrewLength;
      internal double HeadDimeter;
      internal double Diameter;
      internal Point3 Position;
      internal Vector3 Axis;

      internal string AskPartName()
      {
        if (Type == ScrewInfo.Types.CupHead)
          return "杯头螺丝";
        if (Type == ScrewInfo.Types.PlaneHead)
          return "平头螺丝";
        if (Type == ScrewInfo.Types.NoHead)
          return "无头螺丝";
        return "";
      }
      internal string AskPartCode()
      {
        if (Type == ScrewInfo.Types.CupHead)
          return "SC";
        if (Type == ScrewInfo.Types.PlaneHead)
          return "PSC";
        if (Type == ScrewInfo.Types.NoHead)
          return "JSC";
        return "";
      }
      internal string AskEnglishName()
      {
        if (Type == ScrewInfo.Types.CupHead)
          return "SCREW";
        if (Type == ScrewInfo.Types.PlaneHead)
          return "GRUB SCREW";
        if (Type == ScrewInfo.Types.NoHead)
          return "SET SCREW";
        return "";
      }
      internal string AskMaterialCode()
      {
        if (Type == ScrewInfo.Types.CupHead)
          return "SCR";
        if (Type == ScrewInfo.Types.PlaneHead)
          return "PSC";
        if (Type == ScrewInfo.Types.NoHead)
          return "JSC";
        return "";
      }

      internal CSys AskOrientation()
      {
        // Builds a frame whose third axis is the screw Axis, with the first axis taken
        // perpendicular to it.
        var xAxis = Axis.AskPerpendicular();
        var yAxis = Axis * xAxis;
        return new CSys(Position, xAxis, yAxis, Axis);
      }

      public override string ToString()
      {
        var d = Math.Round(Diameter, 3);
        var sLen = Math.Round(ScrewLength, 3);
        // For example a cup head with Diameter 8 and ScrewLength 30 gives "SC_M8*30"; values are
        // rounded to three decimals.
        return $"{this.AskPartCode()}_M{d}*{sLen}";
      }
    }

    protected override int OnApply()
    {
      var workPart = theSession.Parts.Work;
      List<DisplayableObject> DisplayableObjects = new List<DisplayableObject>();
      List<ScrewInfo> screwInfos = new List<ScrewInfo>();
      foreach (var obj in selection0.SelectedObjects.OfType<Body>())
      {
        ScrewBody screwBody = this.OnApplyBody(obj);
        // Bodies not recognised as screws get no ScrewInfo and are not blanked.
        if (screwBody.Type != ScrewInfo.Types.None)
        {
          ScrewInfo bodyScrewInfo = UserObjectManager.CreateUserObject<ScrewInfo>(workPart);
          bodyScrewInfo.Type = screwBody.Type;
          bodyScrewInfo.AddSelectObject(screwBody.Body);
          bodyScrewInfo.Category = PartInfoBase.Categorys.M_修边类;
          bodyScrewInfo.SetOrientation(screwBody.AskOrientation());
          bodyScrewInfo.PartName = screwBody.AskPartName();
          bodyScrewInfo.PartCode = screwBody.AskPartCode();
          bodyScrewInfo.MaterialCode = screwBody.AskMaterialCode();
          bodyScrewInfo.EnglishName = screwBody.AskEnglishName();
          bodyScrewInfo.Specification = screwBody.ToString();
          bodyScrewInfo.Material = string2.Value;
          bodyScrewInfo.PartInfoType = "Screw";
          bodyScrewInfo.Count = 1;
          DisplayableObjects.Add(screwBody.Body);
          screwInfos.Add(bodyScrewInfo);
        }
      }

      var addPart = new AddPart();

      // A screw linked to a library part takes every BOM field from that part. Any blank box that
      // pointed at the part is moved to the screw, and the part object is then deleted.
      Action<ScrewInfo, string> addScrew = (screwInfo, id) =>
      {
        if (screwInfo != null)
        {
          var piecePart = addPart.AddObj(screwInfo.GetSelectObject(), screwInfo.ToCSys(), id);
          if (piecePart != null)
          {
            screwInfo.SetName(piecePart.Name);
            screwInfo.ID = piecePart.ID;
            screwInfo.CategoryAsString = piecePart.CategoryAsString;
            screwInfo.PartCode = piecePart.PartCode;
            screwInfo.PartName = piecePart.PartName;
            screwInfo.MaterialCode = piecePart.MaterialCode;
            screwInfo.EnglishName = piecePart.EnglishName;
            screwInfo.Material = piecePart.Material;
            screwInfo.Count = piecePart.Count;
            screwInfo.Process = piecePart.Process;
            screwInfo.Specification = piecePart.Specification;
            screwInfo.Comment = piecePart.Comment;
            screwInfo.Supplier = piecePart.Supplier;
            screwInfo.Purchase = piecePart.Purchase;
            var perBlankBox = UserObjectManager.AskAllUserObjects<BOM.PartBlankBox>(workPart).FirstOrDefault((obj) => { return obj.SelectBody.Contains(piecePart); });
            if (perBlankBox != null)
            {
              perBlankBox.SelectBody = new DisplayableObject[] { screwInfo };
              screwInfo.BlankSize = perBlankBox.BlankSize;
            }
            theUfSession.Obj.DeleteObject(piecePart.Tag);
            addPart.ExistPartInfos.Add(new BOM.GarviVioAddPiecePart.ExistPartInfo(piecePart));
          }
        }
      };

      // Screws are split by type so each config item only links screws of its own type.
      ScrewInfo[] scrs = screwInfos.Where((obj) => { return obj.Type == ScrewInfo.Types.CupHead; }).ToArray();
      ScrewInfo[] spcrs = screwInfos.Where((obj) => { return obj.Type == ScrewInfo.Types.PlaneHead; }).ToArray();
      ScrewInfo[] jscrs = screwInfos.Where((obj) => { return obj.Type == ScrewInfo.Types.NoHead; }).ToArray();
      foreach (var item in _tagScrewConfigg.Associates[enum0.Value].Items)
      {
        ScrewInfo.Types type;
        // Items without an ID, or whose Type text is not an enum name of ScrewInfo.Types, are
        // skipped; if several items share a type, each screw of that type is linked once per item.
        if (!string.IsNullOrEmpty(item.AssociateID) && Enum.TryParse(item.Type, out type))
        {
          if (type == ScrewInfo.Types.CupHead)
            foreach (var scr in scrs)
              addScrew(scr, item.AssociateID);
          else if (type == ScrewInfo.Types.PlaneHead)
            foreach (var spcr in spcrs)
              addScrew(spcr, item.AssociateID);
          else if (type == ScrewInfo.Types.NoHead)
            foreach (var jscr in jscrs)
              addScrew(jscr, item.AssociateID);
        }
      }

      // Source bodies are hidden only when toggle0 is on and at least one screw was created.
      if (DisplayableObjects.Count > 0 && toggle0.Value)
      {
        theSession.DisplayManager.BlankObjects(DisplayableObjects.ToArray());
      }

      return 0;
    }

    void LoadItem()
    {
      // Rebuilt from scratch for the category chosen in enum0, with Name, Type and ID in columns
      // 0, 1 and 2.
      tree_control0.ClearNodes();
      Node prevNode = null;
      foreach (var item in _tagScrewConfigg.Associates[enum0.Value].Items)
      {
        Node node = tree_control0.CreateNode(item.Name);
        tree_control0.InsertNode(node, null, prevNode, Tree.NodeInsertOption.First);
        node.SetColumnDisplayText(1, item.Type);
        node.SetColumnDisplayText(2, item.AssociateID);
        prevNode = node;
      }
    }

    protected override void OnUpdate(UIBlock block)
    {
      if (block == selection0)
      {
      }
      else if (block == string2)
      {
      }
      else if (block == toggle0)
      {
      }
      else if (block == enum0)
      {
        LoadItem();
      }
    }

    protected override bool OnFilter(UIBlock block, TaggedObject selectedObject)
    {
      if (block == selection0)
      {
        var body = selectedObject as Body;
        if (body == null)
          return false;

        // Bodies already tied to a part-info object are never selectable.
        if (_partInfoBodies.Contains(body))
          return false;

        // With toggle01 on, only bodies where an inside hexagon is found may be selected;
        // otherwise the base filter decides.
        if (toggle01.Value)
        {
          var hexagon = FindHexagon(body);
          if (hexagon.IsSuccess)
            return true;
          else
            return false;
        }
      }
      return base.OnFilter(block, selectedObject);
    }

    protected override void OnDispose()
    {
    }

    InsideHexagonFeature FindHexagon(Body body)
    {
      InsideHexagonFeature feature = new InsideHexagonFeature();
      // A null body gets a fresh default feature and is not cached.
      if (body != null && !_theFilter.TryGetValue(body, out feature))
      {
        feature = body.FindInsideHexagon(integer0.Value);
        _theFilter.Add(body, feature);
      }

      return feature;
    }

    private ScrewBody OnApplyBody(Body body)
    {
      ScrewBody screwBody = new ScrewBody();
      screwBody.Type = ScrewInfo.Types.None;
      try
      {
        // Returns the cached result when OnFilter already examined this body.
        var insideHex = FindHexagon(body);
        if (insideHex.IsSuccess)
        {
          List<PlanarFace> planarFaces = new List<PlanarFace>();
          List<CylindricalFace> cylindricalFaces = new List<CylindricalFace>();
          var faces = body.GetFaces();
          foreach (var face in faces)
          {
            // Skips the hexagon's wall faces, and its bottom face when the hexagon is inside, so
            // socket geometry does not count as screw shank or head faces.
            if (insideHex.IsInside && insideHex.BottomFace == face || insideHex.WallFaceFace.Contains(face))
              continue;
            var faceType = face.SolidFaceType;
            if (faceType == Face.FaceType.Planar)
              planarFaces.Add(new PlanarFace(face));
            else if (faceType == Face.FaceType.Cylindrical)
            {
              cylindricalFaces.Add(new CylindricalFace(face));
            }
          }

          // Both a flat face and a round face are required; otherwise Type stays None.
          if (planarFaces.Count != 0 && cylindricalFaces.Count != 0)
          {
            // The tallest cylinder is taken as the shank, and it must be parallel to the hexagon
            // axis.
            var centerfac = cylindricalFaces.OrderByDescending((obj) => { return obj.Height; }).FirstOrDefault();
            if (centerfac != null && centerfac.Axis.IsParallel(insideHex.Axis))
            {
              Axis3 centerAxis = new Axis3(centerfac.Position, centerfac.Axis);
              // Keeps only cylinders on the shank's axis, largest radius first, so index 0 gives
              // the head diameter.
              cylindricalFaces = cylindricalFaces.Where((obj) => { return centerAxis.Equals(new Axis3(obj.Position, obj.Axis)); }).OrderByDescending((obj) => { return obj.Radius; }).ToList();

              screwBody.Diameter = centerfac.Radius * 2;
              screwBody.HeadDimeter = cylindricalFaces[0].Radius * 2;

              // The bottom face is the planar face whose normal equals the hexagon axis, choosing
              // the one farthest from the hexagon centre along that axis when several match.
              var bottomFace = planarFaces.Where((obj) => { return insideHex.Axis == obj.Normal; }).OrderByDescending((obj) => { return obj.Position.AskDistance(insideHex.Center, insideHex.Axis); }).FirstOrDefault();
              if (bottomFace != null)
              {
                // Heights are measured as unsigned distances from the bottom plane along its
                // normal.
                Func<Point3, double> askHeight = (specPoint) => { return Math.Abs(specPoint.AskDistance(bottomFace.Position, bottomFace.Normal)); };
                // Keeps faces pointing against the hexagon axis; their heights mark the head's end
                // faces.
                planarFaces = planarFaces.Where((obj) => { return insideHex.Axis.IsNegated(obj.Normal); }).ToList();
                if (planarFaces.Count != 0)
                {
                  var lens = planarFaces.Select((obj) => { return askHeight(obj.Position); }).ToArray();
                  screwBody.Length = lens.Max();
                  // Two or more such faces mean a cup head: heights 40 and 10 give Length 40 and
                  // ScrewLength 30.
                  if (planarFaces.Count > 1)
                  {
                    screwBody.Type = ScrewInfo.Types.CupHead;
                    screwBody.ScrewLength = screwBody.Length - lens.Min();
                  }
                  else
                  {
                    // With one such face, the lower end of the shank cylinder decides: if it is
                    // higher than the hexagon centre, it is a flat head with ScrewLength = Length
                    // minus that height; otherwise a headless screw using the full Length.
                    var inBot = Math.Min(askHeight(centerfac.BottomPoint), askHeight(centerfac.TopPoint));
                    if (inBot > askHeight(insideHex.Center))
                    {
                      screwBody.Type = ScrewInfo.Types.PlaneHead;
                      screwBody.ScrewLength = screwBody.Length - inBot;
                    }
                    else
                    {
                      screwBody.Type = ScrewInfo.Types.NoHead;
                      screwBody.ScrewLength = screwBody.Length;
                    }
                  }
                  // The position is the shank's bottom point moved along the bottom normal by its
                  // height, and the screw axis points against that normal.
                  screwBody.Position = centerfac.BottomPoint + bottomFace.Normal * askHeight(centerfac.BottomPoint);
                  screwBody.Axis = -bottomFace.Normal;
                  screwBody.Body = body;
                }
              }
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Any geometry failure is written to the listing window and the body is returned with Type
        // None, so one bad body does not stop the others.
        ex.WriteToListingWindow();
      }
      return screwBody;
    }
  }
}
