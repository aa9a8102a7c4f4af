/*
 * Drives a dialog that turns bodies or assembly components in the work part into PartInfo
 * bill-of-material records. Each record is tied to a piece part from the current MoldPartLibrary
 * and gets a generated code, material, process, specification and blank size. OnInitialize and
 * OnShown load library lists, rebuild thExistPartInfos from the work part and restore settings
 * saved by SaveForm. OnUpdate routes control changes, and material changes cascade into supplier,
 * comment, process and allowance updates. button0, a quick middle click or auto-apply calls
 * OnApplyButton, which can repeat the record over patterned copies; Batch makes one record per
 * body, coaxial pair or component. New records go into thExistPartInfos so AskNewPartName keeps
 * numbering upward.
 */
namespace OBRELIN.BOM.BOM {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text.RegularExpressions;
	using System.IO;

	using OBRELIN.BOM.AutoKeyTool;
	using OBRELIN.BOM.ProjectManagement;

	using MyNX;
	using MyNX.ApplicationSwitching;
	using MyNX.Drawings;
	using MyNX.Numerics;

	using NXOpen;
	using NXOpen.BlockStyler;
	using NXOpen.Assemblies;
	using NXOpen.UserDefinedObjects;
	using NXOpen.Utilities;
	using NXOpen.Drawings;
	using NXOpen.UF;

	//------------------------------------------------------------------------------
	//Class Name:	GarviVioAddPiecePart
	//------------------------------------------------------------------------------
	internal class GarviVioAddPiecePart : BaseUserBlockForm {
		#region #field

		/// <summary>
		/// Hook id passed to KeyboardHook.SetHook in OnInitialize; the two message codes below are
		/// the middle-button press and release that MouseHookProc times.
		/// </summary>
		private const Int32 WH_MOUSE_LL = 14;
		private const Int32 WM_MBUTTONDOWN = 0x0207;
		private const Int32 WM_MBUTTONUP = 0x0208;

		/// <summary>
		/// These session handles are static, so every dialog instance shares them.
		/// </summary>
		private static UFSession theUfSession = UFSession.GetUFSession();
		private static Session theSession = Session.GetSession();
		private static UI theUI = UI.GetUI();

		[BlockAttribute("scrolledWindow")]
		protected ScrolledWindowEx scrolledWindow;
		[BlockAttribute("group0")]
		protected GroupEx group0;
		[BlockAttribute("mY_PartCategory0")]
		protected MY_PartCategory2 mY_PartCategory0;
		[BlockAttribute("group")]
		protected GroupEx group;
		[BlockAttribute("string0")]
		protected StringEx string0;
		[BlockAttribute("string1")]
		protected StringEx string1;
		[BlockAttribute("string2")]
		protected StringEx string2;
		[BlockAttribute("integer0")]
		protected IntegerEx integer0;
		[BlockAttribute("string3")]
		protected StringEx string3;
		[BlockAttribute("string4")]
		protected StringEx string4;
		[BlockAttribute("enum0")]
		protected EnumerationEx<SpecificationItem> enum0;
		[BlockAttribute("string02")]
		protected StringEx string02;
		[BlockAttribute("string5")]
		protected StringEx string5;
		[BlockAttribute("string51")]
		protected StringEx string51;
		[BlockAttribute("toggle0")]
		protected ToggleEx toggle0;
		[BlockAttribute("toggle01")]
		protected ToggleEx toggle01;
		[BlockAttribute("button0")]
		protected ButtonEx button0;
		[BlockAttribute("button01")]
		protected ButtonEx button01;
		[BlockAttribute("button02")]
		protected ButtonEx button02;
		[BlockAttribute("button03")]
		protected ButtonEx button03;
		[BlockAttribute("mY_BlankSize0")]
		protected MY_BlankSize mY_BlankSize0;
		[BlockAttribute("group1")]
		protected GroupEx group1;
		[BlockAttribute("string01")]
		protected StringEx string01;
		[BlockAttribute("selection0")]
		protected SelectObjectEx selection0;

		/// <summary>
		/// Records already in the work part. OnShown rebuilds this array, and each apply, pattern
		/// copy and batch step appends to it. AskNewPartName reads PartCode and Number from it, so
		/// the array must be filled before any code is generated.
		/// </summary>
		private ExistPartInfo[] thExistPartInfos;
		private KeyboardHook _mouseHook;
		/// <summary>
		/// Moment of the latest middle-button press; MouseHookProc measures the release against it.
		/// </summary>
		private DateTime oldTime;

		/// <summary>
		/// Form snapshots appended by AddToApplyQueue, each pairing a SaveForm memory with the
		/// selected objects and field values.
		/// </summary>
		private readonly List<ApplyQueueData> _applyQueues = new List<ApplyQueueData>();

		#endregion

		#region #property

		/// <summary>
		/// Shared by all instances. OnInitialize rebuilds it only when it is null or when
		/// BomEntityPart is no longer the work part. SearchSameEntitys looks up groups of identical
		/// bodies in it.
		/// </summary>
		internal static BomEntityCollection BomEntityCollection { get; set; }
		/// <summary>
		/// The work part that BomEntityCollection was built from; it serves as the cache key.
		/// </summary>
		private static Part BomEntityPart { get; set; }
		/// <summary>
		/// Filled from the category block in OnShown and copied onto every existing record. When it
		/// is null or empty, AskNewPartName derives the prefix from the code's own leading letters
		/// or digits.
		/// </summary>
		internal String[] PartCodes { get; set; }

		/// <summary>
		/// Passes straight through to the category block, so the dialog and the block always agree
		/// on the current piece part.
		/// </summary>
		internal PiecePart SelectedPiecePart {
			get {
				return this.mY_PartCategory0.SelectedPiecePart;
			}
			set {
				this.mY_PartCategory0.SelectedPiecePart = value;
			}
		}
		#endregion

		#region #.ctor
		/// <summary>
		/// Loads the layout from MY_AddPiecePart2.dlx and registers the part-category and
		/// blank-size custom blocks against that dialog.
		/// </summary>
		internal GarviVioAddPiecePart() : base("MY_AddPiecePart2.dlx") {
			mY_PartCategory0 = MY_PartCategory2.RegisterUserDefinedUIBlock(Dialog, "mY_PartCategory0");
			mY_BlankSize0 = MY_BlankSize.RegisterUserDefinedUIBlock(Dialog, "mY_BlankSize0");
		}
		#endregion

		/// <summary>
		/// 根据配件库判断新配件的编号
		/// </summary>
		/// <param name="partCode"></param>
		/// <returns></returns>
		private string AskNewPartName(string partCode) {
			// Without library codes, the prefix comes from the code itself and the number is
			// padded to two digits. Example: "AB7" gives prefix "AB"; if the highest existing AB
			// number is 3, the result is "AB04". "1234" gives prefix "12", so an empty history
			// returns "1201". Codes matching neither pattern are used whole as the prefix.
			if (!(PartCodes != null && PartCodes.Any())) {
				Regex rge = new Regex("^[A-Z]+");
				Regex rg1 = new Regex("^[\\d]+$");
				String pc = partCode;
				if (rge.IsMatch(partCode)) {
					pc = rge.Match(partCode).Value;
				}
				else if (rg1.IsMatch(partCode) && partCode.Length > 2) {
					pc = partCode.Substring(0, 2);
				}
				// Numbers come from ExistPartInfo.Number of records with exactly this prefix, so
				// thExistPartInfos must already be built.
				ExistPartInfo[] epis = thExistPartInfos.Where(obj => obj.PartCode == pc).ToArray();
				Int32 max = epis.Length == 0 ? 0 : epis.Max(obj => obj.Number);
				return String.Format("{0}{1:D2}", pc, max + 1);
			}
			else { //-根据已存在的配件ID,来判断新配件的ID
				// The first library code, in list order, that the input starts with becomes the
				// prefix. A shorter code listed before a longer one therefore wins.
				string pc = PartCodes.FirstOrDefault(obj => partCode.StartsWith(obj));
				if (pc != null) {
					var exs = partCode.Substring(pc.Length);
					Regex rg = new Regex("^[\\d]+$");
					// The remainder after the prefix must be empty or all digits; otherwise
					// control falls through to the generic fallback at the end.
					if (string.IsNullOrEmpty(exs) || rg.IsMatch(exs)) {
						ExistPartInfo[] epis = this.thExistPartInfos.Where(obj => obj.PartCode == pc).ToArray();
						Int32 max = (epis.Length == 0 ? 0 : epis.Max(obj => obj.Number)) + 1;
						// The pad width keeps the input's digit count. Example: "EP005" with
						// existing max 5 gives "EP006". A bare "EP" pads to 2 digits ("EP01"); a
						// one-letter bare code such as "E" pads to 3 ("E001").
						string res = max.ToString(string.Format("D{0}", partCode.Length > pc.Length ? partCode.Length - pc.Length : (pc.Length == 1 ? 3 : 2)));

						return string.Format("{0}{1}", pc, res);
					}
				}
			}
			// Reached only when library codes exist but none fits the input. The whole input then
			// gets "01" appended, so "XYZ" becomes "XYZ01".
			return String.Format("{0}{1:D2}", partCode, 1);
		}
		#region #BlockStyler

		protected override void OnInitialize() {
			// When this check yields 1, initialization stops here, leaving the hook, the library
			// lists and the cache untouched.
			if (Program.AdvancedFeatures("") == 1) {
				return;
			}
			// The cache test reads the work part before the line below switches it, so
			// BomEntityPart records the part that was work when the dialog opened.
			if (BomEntityCollection == null || BomEntityPart != theSession.Parts.Work) {
				BomEntityCollection = BomEntityCollection.GetDrawingEntitys(obj => obj.BodyType != PartInfoBase.Categorys.Other);
				BomEntityPart = theSession.Parts.Work;
			}

			// Making the display part the work part means later work-part lookups in OnShown and
			// OnApplyButton see the top-level assembly.
			theUfSession.Assem.SetWorkPart(theSession.Parts.Display.Tag);

			// Any previous hook is released before a new one is installed, so at most one hook per
			// dialog calls MouseHookProc.
			if (this._mouseHook != null) {
				this._mouseHook.UnHook();
				this._mouseHook = null;
			}
			this._mouseHook = new KeyboardHook(MouseHookProc);
			// WH_MOUSE_LL installs a low-level mouse hook, which feeds the middle-button timing in
			// MouseHookProc.
			this._mouseHook.SetHook(WH_MOUSE_LL);

			MoldPartLibrary library = MoldPartLibrary.GetCurrentLibrary(false);

			// Margins from the library feed the blank-size block before any piece part is applied.
			mY_BlankSize0.Margins = library.Margins;
			string0.ListItems = library.GetCategorys();

			// The prefix list offers either no prefix or the display part's file name, which
			// OnApplyButton and Batch turn into "name-".
			string01.ListItems = new string[] { "", Path.GetFileNameWithoutExtension(theSession.Parts.Display.FullPath) };
		}

		protected override void OnShown() {
			Part work = theSession.Parts.Work;
			// Only records with a non-null PartCode take part in numbering and overlap checks.
			mY_BlankSize0.PartInfos = work.GetModlPartInfos().Where(obj => obj.PartCode != null).ToArray();
			PartCodes = this.mY_PartCategory0.PartCodes;
			for (int i = 0; i < this.mY_BlankSize0.PartInfos.Length; i++) {
				mY_BlankSize0.PartInfos[i].PartCodes = this.PartCodes;
			}
			// The existing records must be built before OnShowDialog, because OnShowDialog calls
			// AskNewPartName.
			this.thExistPartInfos = this.mY_BlankSize0.PartInfos.Select(obj => new ExistPartInfo(obj)).ToArray();
			this.OnShowDialog();
			this.mY_BlankSize0.DoShowDown();
			// Pattern selection and the same-body search stay disabled unless the loop below finds
			// a suitable body.
			this.selection0.Enable = false;
			this.button01.Enable = false;

			Tag part = theSession.Parts.Work.Tag;
			Tag body = Tag.Null;
			// CycleObjsInPart replaces body with the next solid-type object and returns Tag.Null
			// when none remain, which ends the loop.
			theUfSession.Obj.CycleObjsInPart(part, UFConstants.UF_solid_type, ref body);
			while (body != Tag.Null) {
				Int32 type;
				Int32 subtype;
				theUfSession.Obj.AskTypeAndSubtype(body, out type, out subtype);
				// Only true solid bodies carrying the string attribute DB_BODYORDER enable pattern
				// selection; the first such body stops the scan.
				if (subtype == UFConstants.UF_solid_body_subtype && ((Body)NXObjectManager.Get(body)).HasUserAttribute("DB_BODYORDER", NXObject.AttributeType.String, -1)) {
					this.selection0.Enable = true;
					this.button01.Enable = true;
					break;
				} else {
					theUfSession.Obj.CycleObjsInPart(part, UFConstants.UF_solid_type, ref body);
				}
			}

			// Applies the selected piece part's defaults, then lets the string2 handler run the
			// material-driven supplier, comment, process and allowance updates.
			this.OnUpdatePiecePart();
			this.OnUpdate(this.string2);
			mY_PartCategory0.UpdateSearch();
			mY_PartCategory0.CheckSelection();
		}

		protected override Int32 OnApply() {
			// Only the preview is cleared here: the selection is emptied and the temporary blank
			// box deleted. Records are created in the button0 branch of OnUpdate.
			this.mY_BlankSize0.SelectedObjects = new DisplayableObject[] { };
			if (this.mY_BlankSize0.PartBlankBox != null) {
				theUfSession.Obj.DeleteObject(this.mY_BlankSize0.PartBlankBox.Tag);
			}
			return 0;
		}

		protected override Int32 OnCancel() {
			// Cancelling still stores the current settings, so the next dialog opens with them.
			this.SaveForm();
			return 0;
		}

		#endregion

		/// <summary>
		/// 根据记忆或当前配件初始化界面
		/// </summary>
		private void OnShowDialog() {
			// A stored memory takes priority: every field is restored and the method returns
			// before the library lookup below.
			SelectMemory memory = SelectMemory.GetMemory();
			if (memory != null) {
				this.mY_PartCategory0.SelectedPiecePart = memory.SelectedPiecePart;
				this.string0.Value = memory.Category;
				// The stored name is never reused as-is; AskNewPartName turns it into the next
				// free code.
				this.string1.Value = this.AskNewPartName(memory.Name);
				this.string2.Value = memory.Material;
				this.integer0.Value = memory.Count;
				this.string3.Value = memory.Process;
				this.string4.Value = memory.Spec;
				this.string5.Value = memory.Comment;
				this.string51.Value = memory.Supplier;
				this.string02.Value = memory.Purchase;
				SpecificationCollection memoryCollection = SpecificationCollection.GetCollection(memory.SelectedPiecePart);
				if (memoryCollection.Count > 0) {
					this.enum0.Show = true;
					this.enum0.SetEnumMembers(memoryCollection.ToArray());
					Int32 selectedSpecIndex = memory.SelectedSpecIndex;
					// The stored index is range-checked because the cached specification list may
					// be shorter now.
					if (selectedSpecIndex >= 0 && selectedSpecIndex < memoryCollection.Count) {
						this.enum0.SelectedItem = memoryCollection[selectedSpecIndex];
					}
				}
				else {
					this.enum0.Show = false;
				}
				this.string02.ListItems = memory.SelectedPiecePart.GetPurchases();
				this.string5.ListItems = memory.SelectedPiecePart.GetComments();
				this.string51.ListItems = memory.SelectedPiecePart.GetSuppliers();
				this.string3.ListItems = memory.SelectedPiecePart.GetProcess();
				this.string2.ListItems = memory.SelectedPiecePart.GetMaterials();
				this.toggle0.Value = memory.IsBankObject;
				this.button02.Enable = memory.BatchEnable;
				this.string01.Enable = memory.PrefixEnable;
				this.mY_BlankSize0.SelectMode = memory.SeleMode;
				this.mY_BlankSize0.ReferenceCSys = memory.CSYSType;
				this.mY_BlankSize0.BlankType = memory.BlankType;
				this.mY_BlankSize0.OffsetNegative = memory.OffsetNegative;
				this.mY_BlankSize0.OffsetPositive = memory.OffsetPositive;
				this.mY_BlankSize0.BlankPrecision = memory.Precision;
				this.mY_BlankSize0.Oriention = memory.CSys;
				this.mY_BlankSize0.MultipleMaxCount = memory.MultipleMaxCount;
				return;
			}

			// The library is first searched by the current code text; if that finds nothing, the
			// category block's own selection is used.
			PiecePart piecePart = MoldPartLibrary.GetCurrentLibrary(false).PieceParts.Find(this.string1.Value, null);
			if (piecePart != null) {
				this.mY_PartCategory0.SelectedPiecePart = piecePart;
			}
			else {
				piecePart = this.mY_PartCategory0.SelectedPiecePart;
			}
			if (piecePart == null) {
				return;
			}
			this.string0.Value = piecePart.Category;
			this.string1.Value = this.AskNewPartName(piecePart.PartCode);
			this.string2.Value = piecePart.Material;
			this.string3.Value = piecePart.Process;
			SpecificationCollection collection = SpecificationCollection.GetCollection(piecePart);
			if (collection.Count > 0) {
				this.enum0.Show = true;
				this.enum0.SetEnumMembers(collection.ToArray());
				this.string4.Value = collection[0].ToString();
			}
			else {
				this.enum0.Show = false;
			}

			{
				// Each of the five lists keeps the current value if the piece part still offers
				// it, switches to the first entry otherwise, and clears the value when the list is
				// empty. Example: current supplier "S2" with list [S1, S3] becomes "S1".
				String comment = this.string5.Value;
				String[] comments = piecePart.GetComments();
				this.string5.ListItems = comments;
				if (comments.Length == 0) {
					this.string5.Value = "";
				}
				else if (comments.All(obj => obj != comment)) {
					this.string5.Value = comments.First();
				}

				String supplier = this.string51.Value;
				String[] suppliers = piecePart.GetSuppliers();
				this.string51.ListItems = suppliers;
				if (suppliers.Length == 0) {
					this.string51.Value = "";
				}
				else if (suppliers.All(obj => obj != supplier)) {
					this.string51.Value = suppliers.First();
				}

				String process = this.string3.Value;
				String[] processes = piecePart.GetProcess();
				this.string3.ListItems = processes;
				if (processes.Length == 0) {
					this.string3.Value = "";
				}
				else if (processes.All(obj => obj != process)) {
					this.string3.Value = processes.First();
				}

				String material = this.string2.Value;
				String[] materials = piecePart.GetMaterials();
				this.string2.ListItems = materials;
				if (materials.Length == 0) {
					this.string2.Value = "";
				}
				else if (materials.All(obj => obj != material)) {
					this.string2.Value = materials.First();
				}

				String purchase = this.string02.Value;
				String[] purchases = piecePart.GetPurchases();
				this.string02.ListItems = purchases;
				if (purchases.Length == 0) {
					this.string02.Value = "";
				}
				else if (purchases.All(obj => obj != purchase)) {
					this.string02.Value = purchases.First();
				}
			}

			// The reference coordinate-system choice is clamped to 2, so a stored 3 or higher
			// behaves like 2; Batch treats 0 as the WCS and 2 as the computed orientation.
			this.mY_BlankSize0.ReferenceCSys = piecePart.ReferenceCSYS > 2 ? 2 : piecePart.ReferenceCSYS;
			this.mY_BlankSize0.BlankType = piecePart.BlankType;
			Vector3d[] vector3ds = piecePart.GetClearances();
			// Resizing guarantees indexes 0 and 1 exist; missing entries get the element type's
			// default value. Index 0 feeds the positive offset and index 1 the negative one.
			if (vector3ds.Length < 2) {
				Array.Resize(ref vector3ds, 2);
			}
			this.mY_BlankSize0.OffsetNegative = vector3ds[1];
			this.mY_BlankSize0.OffsetPositive = vector3ds[0];
			this.mY_BlankSize0.BlankPrecision = piecePart.GetPrecisions();
			this.mY_BlankSize0.SelectMode = piecePart.SelectMode;
		}

		/// <summary>
		/// 更新按钮旁边的数据
		/// </summary>
		private void OnUpdatePiecePart() {
			// Runs whenever the piece part changes, through OnShown or the category block, and
			// returns early when nothing is selected.
			PiecePart piecePart = this.SelectedPiecePart;
			if (piecePart == null) {
				return;
			}
			// Batch mode is available only when the piece part names a batch method; Batch relies
			// on this to read piecePart.Batch.
			this.button02.Enable = !String.IsNullOrEmpty(piecePart.Batch);
			this.string3.Value = piecePart.Process;
			// The process is written before UpdatePiecePart so the blank-size block computes
			// allowances for that process. The list step below may still replace it with the first
			// offered process.
			this.mY_BlankSize0.UpdatePiecePart(piecePart, this.string3.Value);
			this.string0.Value = piecePart.Category;
			// Combination parts keep the library code unchanged, because MergePartInfo numbers
			// them itself; other modes get the next free code.
			this.string1.Value = piecePart.SelectMode == PartInfoBase.BodySelectModes.Combination ? piecePart.PartCode : this.AskNewPartName(piecePart.PartCode);
			// A blank library material leaves the user's current material in place.
			if (!String.IsNullOrWhiteSpace(piecePart.Material)) {
				this.string2.Value = piecePart.Material;
			}
			// The prefix field is usable only in Single and Combination modes.
			this.string01.Enable = piecePart.SelectMode == PartInfoBase.BodySelectModes.Single ||
				piecePart.SelectMode == PartInfoBase.BodySelectModes.Combination;
			SpecificationCollection collection = SpecificationCollection.GetCollection(piecePart);
			if (collection.Count > 0) {
				this.enum0.Show = true;
				this.enum0.SetEnumMembers(collection.ToArray());
				// With no current selection to keep, SetEnumSensitivity selects the first
				// specification that fits the measured body.
				this.SetEnumSensitivity(collection, null);
			}
			else {
				// Without specifications the drop-down is hidden and the specification text is
				// cleared, so stale sizes are not saved.
				this.enum0.Show = false;
				this.string4.Value = "";
			}

			{
				String comment = this.string5.Value;
				String[] comments = piecePart.GetComments();
				this.string5.ListItems = comments;
				if (comments.Length == 0) {
					this.string5.Value = "";
				}
				else if (comments.All(obj => obj != comment)) {
					this.string5.Value = comments.First();
				}

				String supplier = this.string51.Value;
				String[] suppliers = piecePart.GetSuppliers();
				this.string51.ListItems = suppliers;
				if (suppliers.Length == 0) {
					this.string51.Value = "";
				}
				else if (suppliers.All(obj => obj != supplier)) {
					this.string51.Value = suppliers.First();
				}

				String process = this.string3.Value;
				String[] processes = piecePart.GetProcess();
				this.string3.ListItems = processes;
				if (processes.Length == 0) {
					this.string3.Value = "";
				}
				else if (processes.All(obj => obj != process)) {
					this.string3.Value = processes.First();
				}
				String material = this.string2.Value;
				String[] materials = piecePart.GetMaterials();
				this.string2.ListItems = materials;
				if (materials.Length == 0) {
					this.string2.Value = "";
				}
				else if (materials.All(obj => obj != material)) {
					this.string2.Value = materials.First();
				}
				String purchase = this.string02.Value;
				String[] purchases = piecePart.GetPurchases();
				this.string02.ListItems = purchases;
				if (purchases.Length == 0) {
					this.string02.Value = "";
				}
				else if (purchases.All(obj => obj != purchase)) {
					this.string02.Value = purchases.First();
				}
			}
		}

		/// <summary>
		/// 保存界面的参数到记忆
		/// </summary>
		/// <returns></returns>
		private SelectMemory SaveForm() {
			// Every persisted setting is copied into a fresh memory object. OnShowDialog reads the
			// same fields back, so a field added here needs a matching restore there.
			SelectMemory memory = SelectMemory.NewMemory();

			memory.SelectedPiecePart = this.mY_PartCategory0.SelectedPiecePart;
			memory.Category = this.string0.Value;
			memory.Name = this.string1.Value;
			memory.Material = this.string2.Value;
			memory.Count = this.integer0.Value;
			memory.Process = this.string3.Value;
			memory.Spec = this.string4.Value;
			// Only the index is stored; OnShowDialog looks the item up again in the rebuilt
			// collection and ignores an out-of-range index.
			memory.SelectedSpecIndex = this.enum0.SelectedIndex;
			memory.Comment = this.string5.Value;
			memory.Supplier = this.string51.Value;
			memory.Purchase = this.string02.Value;
			memory.IsBankObject = this.toggle0.Value;
			memory.CSYSType = this.mY_BlankSize0.ReferenceCSys;
			memory.BlankType = this.mY_BlankSize0.BlankType;
			memory.OffsetNegative = this.mY_BlankSize0.OffsetNegative;
			memory.OffsetPositive = this.mY_BlankSize0.OffsetPositive;
			memory.Precision = this.mY_BlankSize0.BlankPrecision;
			memory.CSys = this.mY_BlankSize0.Oriention;
			memory.BatchEnable = this.button02.Enable;
			memory.PrefixEnable = this.string01.Enable;
			memory.SeleMode = this.mY_BlankSize0.SelectMode;
			memory.MultipleMaxCount = this.mY_BlankSize0.MultipleMaxCount;

			return memory;
		}

		/// <summary>
		/// 把当前界面的参数加入应用队列
		/// </summary>
		internal void AddToApplyQueue() {
			// The snapshot combines the full memory with the selected objects and the prefix text,
			// so a queued entry can be applied after the form has changed.
			ApplyQueueData data = new ApplyQueueData(this.SaveForm());
			data.AssemblyName = this.string01.Value;
			data.DisplayableObjects = this.mY_BlankSize0.SelectedObjects;
			data.Category = this.string0.Value;
			data.Code = this.string1.Value;
			data.Material = this.string2.Value;
			data.Process = this.string3.Value;
			data.Specifications = this.string4.Value;
			data.Comment = this.string5.Value;
			data.Supplier = this.string51.Value;
			data.Purchase = this.string02.Value;
			data.IsHideObjects = this.toggle0.Value;
			this._applyQueues.Add(data);
		}

		/// <summary>
		/// 查询视图的所有零件的绝对路径
		/// </summary>
		private GarviVioBillOfMaterial.FileCollection GetExistParts(String currentDir) {
			// The collection gathers the full path of every part loaded in the session plus every
			// .prt file in currentDir. AddComponent uses it to pick a file name that collides with
			// neither.
			GarviVioBillOfMaterial.FileCollection fc = new GarviVioBillOfMaterial.FileCollection();
			foreach (Part prt in theSession.Parts) {
				fc.Add(prt.FullPath);
			}
			if (!String.IsNullOrWhiteSpace(currentDir)) {
				foreach (String item in Directory.GetFiles(currentDir, "*.prt")) {
					fc.Add(item);
				}
			}
			return fc;
		}

		private String AskParentName(PartInfo partInfo) {
			String partCode = partInfo.PartCode;
			MoldPartLibrary library = MoldPartLibrary.GetCurrentLibrary(false);
			// Search order is the collection for the record's category, then steel parts, then
			// standard parts; the first PartCode match supplies the parent. An empty string means
			// no match.
			PiecePartCollection piecePartCollection = library[partInfo.Category.ToString()];
			if (piecePartCollection != null) {
				foreach (PiecePart item in piecePartCollection) {
					if (item.PartCode == partCode) {
						return item.Parent;
					}
				}
			}
			foreach (PiecePart item in library.SteelParts) {
				if (item.PartCode == partCode) {
					return item.Parent;
				}
			}
			foreach (PiecePart item in library.StandardParts) {
				if (item.PartCode == partCode) {
					return item.Parent;
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// 将配置路径下的阶层状态
		/// </summary>
		/// <returns></returns>
		internal Component[] AddComponent(PartInfo partInfo) {
			// Both parts are captured before the reset below, so the target directory comes from
			// the part that was work on entry.
			Part workPart = theSession.Parts.Work;
			Part displayPart = theSession.Parts.Display;
			if (workPart != displayPart) {
				PartLoadStatus status;
				// Passing null resets the work component so that the display part becomes the work
				// part again.
				theSession.Parts.SetWorkComponent(null, out status);
				status.Dispose();
			}
			String dir = Path.GetDirectoryName(workPart.FullPath);
			// A work part without a directory on disk yields null and creates no component.
			if (!String.IsNullOrWhiteSpace(dir)) {
				GarviVioBillOfMaterial.FileCollection fc = GetExistParts(dir);
				String parent = this.AskParentName(partInfo);
				String partCode = partInfo.Name;
				Int32 index = 0;
				String path = Path.Combine(dir, String.Format("{0}.prt", partCode));
				// Names are tried as "P01.prt", then "P01_1.prt", "P01_2.prt" and so on, until
				// neither a loaded part nor a file in the directory uses the path.
				while (fc.Contains(path)) {
					index++;
					path = Path.Combine(dir, String.Format("{0}_{1}.prt", partCode, index));
				}
				Component[] components = partInfo.AddComponent2(path, parent);
				fc.Add(path);
				return components;
			}
			return null;
		}

		private PartInfoBase[] GetPartInfos(DisplayableObject[] bodyOrComponents) {
			// A record is returned when any of its selected objects is in the given array;
			// Distinct drops a record matched through several objects.
			return thExistPartInfos.Where(obj =>
				obj.PartInfo.GetSelectObject().Intersect(bodyOrComponents).Any()
				).Select(obj => obj.PartInfo).Distinct().ToArray();
		}

		private PartInfo MergePartInfo(SelectMemory memory, PiecePart piecePart, DisplayableObject[] bodyOrComponents, String prefix, Boolean first = true) {
			Part part = theSession.Parts.Work;
			String partCode = piecePart.PartCode;
			// Combination mode requires the selection to overlap at least one existing record,
			// because the origin and matrix are taken from the first match.
			PartInfoBase[] sourcePartInfos = GetPartInfos(bodyOrComponents);
			PartInfo partInfo = UserObjectManager.CreateUserObject<PartInfo>(part);
			partInfo.Origin = sourcePartInfos[0].Origin;
			partInfo.Matrix = sourcePartInfos[0].Matrix;
			String sourceName = "";
			// The new record collects every body and component of all matched records and links
			// back to those records through LinkObjects.
			for (Int32 i = 0; i < sourcePartInfos.Length; i++) {
				foreach (var selected in sourcePartInfos[i].GetSelectObject()) {
					if (selected is Body) {
						partInfo.AddSelectObject((Body)selected);
					}
					else if (selected is Component) {
						partInfo.AddSelectObject((Component)selected);
					}
				}
				String name = sourcePartInfos[i].Name;
				sourceName += (i == 0 ? name : "," + name);
			}
			Int32 number = 0;
			// A numeric library code seeds the counter, and a non-numeric one leaves it at 0. Any
			// existing record with this code overrides the seed with the highest AskPartNumber.
			// Example: existing maximum 4 with prefix "M1-" gives "M1-5".
			Int32.TryParse(partCode, out number);
			PartInfoBase[] exists = part.GetModlPartInfos().Where(obj => obj.PartCode == piecePart.PartCode).ToArray();
			if (exists.Length != 0) {
				number = exists.Select(obj => obj.AskPartNumber()).Max();
			}
			partInfo.SetName(String.Format("{0}{1}", prefix, ++number));
			partInfo.CategoryAsString = sourcePartInfos[0].CategoryAsString;
			partInfo.Comment = sourceName;
			partInfo.LinkObjects = sourcePartInfos;
			partInfo.ID = piecePart.ID;
			partInfo.CategoryAsString = memory.Category;
			partInfo.PartCode = partCode;
			partInfo.PartName = piecePart.LocalName;
			partInfo.MaterialCode = piecePart.MaterialCode;
			partInfo.EnglishName = piecePart.GlobalName;
			partInfo.Material = memory.Material;
			partInfo.Count = memory.Count;
			partInfo.Process = memory.Process;
			partInfo.Specification = memory.Spec;
			partInfo.Comment = memory.Comment;
			partInfo.Supplier = memory.Supplier;
			partInfo.Purchase = memory.Purchase;
			partInfo.SetOrientation(memory.CSys);
			partInfo.BlankSize = this.mY_BlankSize0.BlankString;
			// The preview box takes the part code as its name and is hidden rather than removed,
			// so it can stay linked to the new record.
			this.mY_BlankSize0.PartBlankBox.SetName(partCode);
			this.mY_BlankSize0.PartBlankBox.AllowDisplay = false;
			this.mY_BlankSize0.PartBlankBox.RedisplayObject();
			// With blank type All, only the first apply deletes the box, inside a visible undo
			// mark named "Delete"; any error from that update is discarded. Other blank types keep
			// the box and attach it to the new record.
			if (memory.BlankType == BlankTypes.All) {
				if (first) {
					try {
						theSession.UpdateManager.ClearErrorList();
						Session.UndoMarkId undoMark = theSession.SetUndoMark(Session.MarkVisibility.Visible, "Delete");
						theSession.UpdateManager.AddToDeleteList(new NXObject[] { this.mY_BlankSize0.PartBlankBox });
						theSession.UpdateManager.DoUpdate(undoMark);
					}
					catch (Exception exc) {
						exc.Data.Clear();
					}
				}
			}
			else {
				this.mY_BlankSize0.PartBlankBox.SelectBody = new DisplayableObject[] { partInfo };
			}
			return partInfo;
		}

		/// <summary>
		/// 处理确定、应用按钮的动作
		/// </summary>
		private PartInfo OnApplyButton(DisplayableObject[] bodyOrComponents, Boolean first = true) {
			// SelectedPiecePart must not be null here: its code is read before the empty-selection
			// check. Saving the form also gives the record a consistent snapshot of the fields.
			SelectMemory memory = this.SaveForm();
			PiecePart piecePart = this.mY_PartCategory0.SelectedPiecePart;
			String partCode = piecePart.PartCode;
			Part part = theSession.Parts.Work;
			DisplayableObject firstObject = bodyOrComponents.FirstOrDefault();
			if (firstObject == null) {
				return null;
			}
			// The prefix is the field value plus a hyphen when the field is enabled and non-empty
			// ("M1" gives "M1-"); otherwise it is empty.
			String prefix = this.string01.Enable ? String.Format("{0}{1}", this.string01.Value, String.IsNullOrEmpty(this.string01.Value) ? "" : "-") : "";
			if (piecePart.SelectMode == PartInfoBase.BodySelectModes.Combination) {
				return this.MergePartInfo(memory, piecePart, bodyOrComponents, prefix, first);
			}
			PartInfo partInfo = UserObjectManager.CreateUserObject<PartInfo>(part);
			// The first object decides the mode. A body makes every body in the array the record's
			// selection and uses prefix plus string1 as the name. A component uses only that first
			// component and its own name, without the prefix.
			if (firstObject is Body) {
				partInfo.SetSelectObject(bodyOrComponents.OfType<Body>().ToArray());
				partInfo.SetName(String.Format("{0}{1}", prefix, this.string1.Value));
			}
			else if (firstObject is Component) {
				partInfo.SetSelectObject((Component)firstObject);
				partInfo.SetName(((Component)firstObject).Name);
			}
			partInfo.ID = piecePart.ID;
			partInfo.CategoryAsString = memory.Category;
			partInfo.PartCode = partCode;
			partInfo.PartName = piecePart.LocalName;
			partInfo.MaterialCode = piecePart.MaterialCode;
			partInfo.EnglishName = piecePart.GlobalName;
			partInfo.Material = memory.Material;
			partInfo.Count = memory.Count;
			partInfo.Process = memory.Process;
			partInfo.Specification = memory.Spec;
			partInfo.Comment = memory.Comment;
			partInfo.Supplier = memory.Supplier;
			partInfo.Purchase = memory.Purchase;
			partInfo.SetOrientation(memory.CSys);
			partInfo.BlankSize = this.mY_BlankSize0.BlankString;
			this.mY_BlankSize0.PartBlankBox.SetName(partCode);
			this.mY_BlankSize0.PartBlankBox.AllowDisplay = false;
			this.mY_BlankSize0.PartBlankBox.RedisplayObject();
			if (memory.BlankType == BlankTypes.All) {
				// Batch callers pass first as false, so the box survives and each item can
				// recalculate it.
				if (first) {
					try {
						theSession.UpdateManager.ClearErrorList();
						Session.UndoMarkId undoMark = theSession.SetUndoMark(Session.MarkVisibility.Visible, "Delete");
						theSession.UpdateManager.AddToDeleteList(new NXObject[] { this.mY_BlankSize0.PartBlankBox });
						theSession.UpdateManager.DoUpdate(undoMark);
					}
					catch (Exception exc) {
						exc.Data.Clear();
					}
				}
			}
			else {
				this.mY_BlankSize0.PartBlankBox.SelectBody = new DisplayableObject[] { partInfo };
			}
			// Hiding and optional component creation happen after the record's fields are
			// complete.
			this.OnApplyButtonOther(bodyOrComponents, partInfo, this.toggle0.Value);
			return partInfo;
		}

		private void OnApplyButtonOther(DisplayableObject[] bodyOrComponents, PartInfo partInfo, Boolean isBlank) {
			if (bodyOrComponents == null || !bodyOrComponents.Any()) {
				return;
			}
			// The first object decides both branches below, so a mixed selection is handled by its
			// first element.
			DisplayableObject first = bodyOrComponents.First();
			if (isBlank) {
				// Hiding a component hides every occurrence of its prototype in the owning part,
				// not just the selected one.
				if (first is Component) {
					Part prototype = first.Prototype as Part;
					if (prototype != null) {
						foreach (Component item in GetComponents(first.OwningPart as Part, prototype)) {
							item.Blank();
						}
					}
				}
				foreach (Body body in bodyOrComponents.OfType<Body>().ToArray()) {
					body.Blank();
				}
			}
			// A component file is made for body-based records only while the assembly group is
			// shown; if hiding is on, the new components are hidden as well.
			if (group1.Show && first is Body) {
				Component[] components = AddComponent(partInfo);
				if (components != null && isBlank) {
					foreach (Component item in components) {
						item.Blank();
					}
				}
			}
		}

		private void SetEnumSensitivity(SpecificationCollection specificationCollection, SpecificationItem selItem = null) {
			// The specifications are filtered against the current body analysis, and the match
			// count decides the outcome.
			PieceAnalysis analysis = this.mY_BlankSize0.GetPieceAnalysis();
			SpecificationItem[] items = specificationCollection.Matches(analysis);
			Int32 count = items.Length;
			// With no match, the drop-down is locked and the text falls back to the measured size
			// in "<X>*<Y>*<Z>" form, or to empty without an analysis.
			if (count == 0) {
				this.enum0.Enable = false;
				this.string4.Value = analysis == null ? "" : analysis.CalculateSize("<X>*<Y>*<Z>");
			}
			else if (count == 1) {
				this.enum0.Enable = false;
				selItem = items[0];
				this.enum0.SelectedItem = selItem;
				this.string4.Value = analysis == null ? selItem.ToString() : analysis.CalculateSize(selItem.ToString());
			}
			else {
				// With several matches, the non-matching entries are greyed out through the
				// visibility mask. The caller's item is kept only when it is among the matches;
				// otherwise the first match is chosen.
				this.enum0.Enable = true;
				this.enum0.EnumVisibility = specificationCollection.GetMatchesSensitivity(items);
				if (selItem == null || !items.Contains(selItem)) {
					selItem = items[0];
				}
				this.enum0.SelectedItem = selItem;
				this.string4.Value = analysis == null ? selItem.ToString() : analysis.CalculateSize(selItem.ToString());
			}
		}

		/// <summary>
		/// 鼠标中键快速单击时执行确定
		/// </summary>
		[System.Diagnostics.DebuggerStepThrough]
		private Int32 MouseHookProc(Int32 nCode, Int32 wParam, IntPtr lParam) {
			// Negative codes are passed on untouched. Every message, handled or not, goes on to
			// CallNextHookEx at the end.
			if (nCode >= 0) {
				if (wParam == WM_MBUTTONDOWN) {
					this.oldTime = DateTime.Now;
				}
				else if (wParam == WM_MBUTTONUP) {
					DateTime now = DateTime.Now;
					// Times are reduced to milliseconds within the hour. Example: a press at
					// mm:10.900 and a release at mm:11.050 in the same minute give 150 ms, which
					// triggers button0; holds outside 50 to 250 ms are ignored.
					Int32 nowTicks = now.Millisecond + now.Second * 1000 + now.Minute * 60000;
					Int32 oldTicks = this.oldTime.Millisecond + this.oldTime.Second * 1000 + this.oldTime.Minute * 60000;
					Int32 span = nowTicks - oldTicks;
					if (span > 50 && span < 250) {
						this.OnUpdate(this.button0);
					}
				}
			}
			return this._mouseHook.CallNextHookEx(nCode, wParam, lParam);
		}

		/// <summary>
		/// 按指定长度分割数组
		/// </summary>
		internal static List<TaggedObject[]> SplitAry(TaggedObject[] ary, Int32 subSize) {
			// The slice count is rounded up, so 7 objects with subSize 3 give slices of 3, 3 and
			// 1. subSize must be positive, because zero throws DivideByZeroException.
			Int32 count = ary.Length % subSize == 0 ? ary.Length / subSize : ary.Length / subSize + 1;
			List<TaggedObject[]> result = new List<TaggedObject[]>();
			for (Int32 i = 0; i < count; i++) {
				result.Add(ary.Skip(i * subSize).Take(subSize).ToArray());
			}
			return result;
		}

		/// <summary>
		/// 查找与所选实体相同的实体
		/// </summary>
		private Body[] SearchSameEntitys(Body[] bodies) {
			// The input comes back unchanged when it is empty or when any body lacks a same-body
			// order above -1.
			if (!bodies.Any() || !bodies.All(obj => new ObjAttribute(obj).SameBodyOrder > -1)) {
				return bodies;
			}
			List<Body> result = new List<Body>();
			Body firstBody = bodies.First();
			// Only the first entity whose identical-body group contains the first selected body is
			// used. If no entity contains it, the result is empty.
			foreach (BomEntity entity in BomEntityCollection) {
				if (!entity.SameBodys.Contains(firstBody)) {
					continue;
				}
				// For a multi-body selection, each copy of the first body seeds a group. For every
				// other selected body, the group adds one identical copy whose centre is as far
				// from the seed as that body is from the first body, within 0.01. Only distance is
				// compared, not direction. A group counts only if it reaches the selection's size.
				if (bodies.Length > 1) {
					result.AddRange(bodies);
					Body[] others = bodies.Except(new Body[] { firstBody }).ToArray();
					BoundingBox firstBox = new BoundingBox(new DisplayableObject[] { firstBody }, new ObjAttribute(firstBody).Position, true);
					foreach (Body sameBody in entity.SameBodys.Except(new Body[] { firstBody })) {
						List<Body> group = new List<Body>();
						group.Add(sameBody);
						BoundingBox sameBox = new BoundingBox(new DisplayableObject[] { sameBody }, new ObjAttribute(sameBody).Position, true);
						foreach (Body testBody in others) {
							BoundingBox testBox = new BoundingBox(new DisplayableObject[] { testBody }, new ObjAttribute(testBody).Position, true);
							Double distance = firstBox.AskCenter().AskDistance(testBox.AskCenter());
							BomEntity testEntity = BomEntityCollection.FirstOrDefault(obj => obj.SameBodys.Contains(testBody));
							Body[] candidates = testEntity == null ? null : testEntity.SameBodys;
							if (candidates != null) {
								foreach (Body candidate in candidates) {
									if (!result.Contains(candidate) && !group.Contains(candidate)) {
										BoundingBox candidateBox = new BoundingBox(new DisplayableObject[] { candidate }, new ObjAttribute(candidate).Position, true);
										Double distance2 = sameBox.AskCenter().AskDistance(candidateBox.AskCenter());
										if (Math.Abs(distance - distance2) < 0.01) {
											group.Add(candidate);
											break;
										}
									}
								}
							}
						}
						if (group.Count == bodies.Length) {
							result.AddRange(group);
						}
					}
					break;
				}
				// A single selected body simply expands to itself plus every identical body of its
				// entity.
				result.AddRange(bodies.Union(entity.SameBodys));
				break;
			}
			return result.ToArray();
		}

		#region #Control

		protected override void OnUpdate(UIBlock block) {
			if (block == this.mY_PartCategory0.TopBlock) {
				// The category block fires for many events; the fields are refreshed only when it
				// reports a real change.
				if (this.mY_PartCategory0.IsUpdate) {
					this.OnUpdatePiecePart();
					this.OnUpdate(this.string2);
				}
			}
			else if (block == this.string0) {//零件类
			}
			else if (block == this.button03) {
				// Hides every object referenced by the existing records, giving a view of what is
				// still unassigned.
				foreach (ExistPartInfo item in thExistPartInfos) {
					foreach (DisplayableObject selected in item.PartInfo.GetSelectObject()) {
						selected.Blank();
					}
				}
			}
			else if (block == this.button0) {//确定
				TaggedObject[] patternObjects = this.selection0.SelectedObjects;
				DisplayableObject[] selectedObjects = this.mY_BlankSize0.SelectedObjects;
				Boolean applied = false;
				// Pattern mode needs more pattern objects than selected objects, and an exact
				// multiple of them. Example: 2 selected and 6 pattern objects give 3 slices, and
				// the first slice must contain only the selected objects.
				if (patternObjects.Any() && selectedObjects.Any() && patternObjects.Length > selectedObjects.Length && patternObjects.Length % selectedObjects.Length == 0) {
					List<TaggedObject[]> slices = SplitAry(patternObjects, selectedObjects.Length);
					if (!slices[0].Except(selectedObjects).Any()) {
						applied = true;
						CSys firstPosition = new ObjAttribute(selectedObjects.First()).Position;
						CSys oriention = this.mY_BlankSize0.Oriention;
						// The record for the original selection is made first; every other slice
						// copies it.
						PartInfo partInfo = this.OnApplyButton(this.mY_BlankSize0.SelectedObjects);

						Array.Resize(ref thExistPartInfos, thExistPartInfos.Length + 1);
						thExistPartInfos[thExistPartInfos.Length - 1] = new ExistPartInfo(partInfo);

						if (partInfo != null) {
							var blankBoxes = UserObjectManager.AskAllUserObjects<PartBlankBox>(theSession.Parts.Work);

							PartBlankBox partBlankBox = blankBoxes.FirstOrDefault(obj => obj.SelectBody.Contains(partInfo));

							foreach (TaggedObject[] slice in slices) {
								if (slice.Except(selectedObjects).Any()) {
									CSys csys = new ObjAttribute((NXObject)slice.First()).Position;
									// Each copy's orientation is the base orientation moved from
									// the first selected object's position to the position of the
									// slice's first object.
									CSys translationCSys = oriention.Transform(firstPosition, csys);
									PartInfo partInfo2 = partInfo.CopyPartInfo();
									// Copies get their own code only when the configuration asks
									// for unique codes; otherwise they share the original's name.
									if (GarviVioData.OBRELINDfConfig.Function.Bom.PartsIdentification.UniqueCode) {
										partInfo2.SetName(this.AskNewPartName(partInfo.Name));
									}
									partInfo2.SetSelectObject(slice.OfType<Body>().ToArray());
									partInfo2.SetOrientation(translationCSys);
									this.OnApplyButtonOther(slice.OfType<DisplayableObject>().ToArray(), partInfo2, this.toggle0.Value);

									Array.Resize(ref thExistPartInfos, thExistPartInfos.Length + 1);
									thExistPartInfos[thExistPartInfos.Length - 1] = new ExistPartInfo(partInfo2);

									if (partBlankBox != null) {
										// A copy of the original's blank box is linked to each new
										// record and oriented with it.
										PartBlankBox partBlankBox2 = partBlankBox.CopyPartBlankBox();
										partBlankBox2.SelectBody = new DisplayableObject[] { partInfo2 };
										partBlankBox2.CSys.SetOrientation(partInfo2.ToCSys());
									}
									// Pending window messages are processed between slices,
									// keeping the display responsive during long patterns.
									System.Windows.Forms.Application.DoEvents();
								}
							}
						}
					}
				}
				if (!applied) {
					this.OnApplyButton(this.mY_BlankSize0.SelectedObjects);
				}
				// After applying, the selections are cleared and OnShown runs again. That rebuilds
				// the existing records and the next free code from the work part.
				this.selection0.SelectedObjects = new TaggedObject[] { };
				this.mY_BlankSize0.SelectedObjects = new DisplayableObject[] { };
				this.mY_BlankSize0.TopBlock.Focus();
				var oldPart = SelectedPiecePart;
				var oldMaterial = string2.Value;
				this.OnShown();
				var newPart = SelectedPiecePart;
				// OnShown may pick a different piece part, so the blank settings are reloaded from
				// it. The previous material is restored only when the piece part is unchanged, and
				// the purchase field is reset to its first option.
				if (newPart != null) {
					Vector3d[] vector3ds = newPart.GetClearances();
					if (vector3ds.Length < 2) {
						Array.Resize(ref vector3ds, 2);
					}
					this.mY_BlankSize0.OffsetNegative = vector3ds[1];
					this.mY_BlankSize0.OffsetPositive = vector3ds[0];
					this.mY_BlankSize0.BlankPrecision = newPart.GetPrecisions();
					this.mY_BlankSize0.BlankType = newPart.BlankType;
					this.mY_BlankSize0.ReferenceCSys = newPart.ReferenceCSYS > 2 ? 2 : newPart.ReferenceCSYS;
					if (oldPart == newPart) {
						string2.Value = oldMaterial;
						this.OnUpdate(this.string2);
					}
					var purchaseNo = newPart.GetPurchases().FirstOrDefault();
					this.string02.Value = purchaseNo ?? "";
				}
			}
			else if (block == this.button01) {
				var bodys = this.mY_BlankSize0.SelectedObjects.OfType<Body>().ToArray();
				if (bodys.Any()) {
					// The found bodies are written while the selection is in Multiple mode; the
					// original mode is restored right after.
					var originalSelectMode = this.selection0.SelectMode;
					// The selection is switched to Multiple while the found bodies are placed, then
					// restored.
					this.selection0.SelectMode = SelectObject.SelectModeType.Multiple;
					this.selection0.SelectedObjects = SearchSameEntitys(bodys);
					this.selection0.SelectMode = originalSelectMode;
					this.selection0.Focus();
				}
			}
			else if (block == this.selection0) {
			}
			else if (block == this.string1) {
				String name = this.string1.Value;
				// Names are compared without regard to case. A clash shows an error and replaces
				// the entry with the next free code.
				if (thExistPartInfos.Any(obj => String.Compare(obj.Name, name, StringComparison.OrdinalIgnoreCase) == 0)) {
					theUI.NXMessageBox.Show("Error", NXMessageBox.DialogType.Error, String.Format("已经存在的零件代码：{0}", name));
					this.string1.Value = AskNewPartName(name);
				}
			}
			else if (block == this.string2) {//材料变化时更新附加数据
				Material material = MoldPartLibrary.GetCurrentLibrary(false).Materials.Find(this.string2.Value);
				if (material != null) {
					// A material with non-zero gap compensation recalculates allowances with that
					// material; otherwise the process handler recalculates them with the process
					// alone.
					if (Math.Abs(material.GapCompensation) > 0.001) {
						PiecePart piecePart = this.SelectedPiecePart;
						if (piecePart != null) {
							this.mY_BlankSize0.UpdateAllowances(piecePart, "", material, true);
						}
					}
					else {
						this.OnUpdate(this.string3);
					}
					if (!String.IsNullOrEmpty(material.Supplier)) {
						// A material's comma-separated supplier list replaces the piece part's
						// list, and its first entry is selected ("S1,S2" offers S1 and S2 and
						// picks S1). A material without suppliers falls back to the piece part's
						// list.
						String[] items = material.Supplier.Split(new Char[] { ',' });
						this.string51.ListItems = items;
						this.string51.Value = items[0];
					}
					else {
						PiecePart piecePart = this.SelectedPiecePart;
						if (piecePart != null) {
							String supplier = this.string51.Value;
							String[] suppliers = piecePart.GetSuppliers();
							this.string51.ListItems = suppliers;
							if (suppliers.Length == 0) {
								this.string51.Value = "";
							}
							else if (suppliers.All(obj => obj != supplier)) {
								this.string51.Value = suppliers.First();
							}
						}
					}

					if (!String.IsNullOrEmpty(material.Comment)) {
						String[] items = material.Comment.Split(new Char[] { ',' });
						this.string5.ListItems = items;
						this.string5.Value = items[0];
					}
					else {
						PiecePart piecePart = this.SelectedPiecePart;
						if (piecePart != null) {
							String comment = this.string5.Value;
							String[] comments = piecePart.GetComments();
							this.string5.ListItems = comments;
							if (comments.Length == 0) {
								this.string5.Value = "";
							}
							else if (comments.All(obj => obj != comment)) {
								this.string5.Value = comments.First();
							}
						}
					}

					// A material process list replaces the process choices. The process handler
					// then runs so allowances follow the chosen process.
					if (!String.IsNullOrEmpty(material.Process)) {
						String[] items = material.Process.Split(new Char[] { ',' });
						this.string3.ListItems = items;
						this.string3.Value = items[0];
						this.OnUpdate(this.string3);
					}
					else {
						PiecePart piecePart = this.SelectedPiecePart;
						if (piecePart != null) {
							String process = this.string3.Value;
							String[] processes = piecePart.GetProcess();
							this.string3.ListItems = processes;
							if (processes.Length == 0) {
								this.string3.Value = "";
							}
							else if (processes.All(obj => obj != process)) {
								this.string3.Value = processes.First();
							}
						}
						this.OnUpdate(this.string3);
					}
				}
				else {
					// An unknown material still lets the process handler refresh allowances.
					this.OnUpdate(this.string3);
				}
			}
			else if (block == this.button02) {//批量
				if (this.button02.Enable) {
					// A batch always starts with a count of 1.
					this.integer0.Value = 1;
					this.Batch();
				}
			}
			else if (block == this.integer0) {
			}
			else if (block == this.string3) {//工艺改变
				PiecePart piecePart = this.SelectedPiecePart;
				if (piecePart != null) {
					// A process change recalculates allowances without a material.
					this.mY_BlankSize0.UpdateAllowances(piecePart, this.string3.Value, null, true);
				}
			}
			else if (block == this.string4) {

			}
			else if (block == this.enum0) {//易变的规格
				// Any exception, such as from an empty selection, is discarded and the
				// specification text is left as it was.
				try {
					SpecificationItem item = this.enum0.SelectedItem;
					PieceAnalysis analysis = this.mY_BlankSize0.GetPieceAnalysis();
					string4.Value = analysis == null ? item.ToString() : analysis.CalculateSize(item.ToString());
				}
				catch (Exception exc) {
					exc.Data.Clear();
				}
			}
			else if (block == this.string5) {
			}
			else if (block == this.string02) {
			}
			else if (block == this.mY_BlankSize0.TopBlock) {
				// When the selection actually changed, the specification is rematched to the new
				// body, keeping the current choice where it still fits.
				if (this.mY_BlankSize0.IsUpdate) {
					if (this.enum0.Show) {
						this.string5.Focus();
						SpecificationCollection collection = SpecificationCollection.GetCollection(this.SelectedPiecePart);
						this.SetEnumSensitivity(collection, this.enum0.SelectedItem);
					}
					DisplayableObject first = this.mY_BlankSize0.SelectedObjects.FirstOrDefault();
					Component component = first as Component;
					// A component selection locks the name and count fields. They are filled from
					// the component's file name and its occurrence count, except in Combination
					// mode, which keeps the name and a count of 1.
					this.string1.Enable = component == null;
					this.string1.Value = component == null || this.SelectedPiecePart.SelectMode == PartInfoBase.BodySelectModes.Combination ?
						this.string1.Value : this.GetComponentCode(component);
					this.integer0.Enable = component == null;
					this.integer0.Value = component == null || this.SelectedPiecePart.SelectMode == PartInfoBase.BodySelectModes.Combination ?
						1 : this.GetComponentQuantity(component);
					// The same-body search is available only when every selected object has a
					// same-body order above -1. An empty selection passes this check.
					Boolean all = this.mY_BlankSize0.SelectedObjects.All(obj => new ObjAttribute(obj).SameBodyOrder > -1);
					this.button01.Enable = all;
					this.selection0.Enable = all;
					// With auto-apply on, the record is created as soon as the selection reaches
					// MultipleMaxCount; a limit of 0 applies on every change.
					if (this.toggle01.Value && (this.mY_BlankSize0.MultipleMaxCount == 0 ||
						this.mY_BlankSize0.SelectedObjects.Length == this.mY_BlankSize0.MultipleMaxCount)) {
						this.OnUpdate(this.button0);
					}
				}
				else {
					// Other blank-size events only refresh the specification text.
					this.OnUpdate(this.enum0);
				}
			}
			else if (block == this.toggle0) {
			}
		}

		#endregion

		/// <summary>
		/// 批量
		/// </summary>
		private void Batch() {
			PiecePart piecePart = this.SelectedPiecePart;
			// Combination parts cannot be batched; Batch returns before showing any selection
			// dialog.
			if (piecePart == null || piecePart.SelectMode == PartInfoBase.BodySelectModes.Combination) {
				return;
			}
			// A specification is carried into each record only for blank type All; otherwise each
			// record's specification is left empty.
			SpecificationItem specification = piecePart.GetBlankType == BlankTypes.All ? this.enum0.SelectedItem : null;
			Int32 csysType = this.mY_BlankSize0.ReferenceCSys;
			String prefix = this.string01.Enable ? String.Format("{0}{1}", this.string01.Value, String.IsNullOrEmpty(this.string01.Value) ? "" : "-") : "";
			String name = this.string1.Value;
			this.mY_BlankSize0.SelectedObjects = new DisplayableObject[] { };
			// The objects come from a separate selection dialog. Its first object decides between
			// the body and component routines.
			DisplayableObject[] bodys = GarviVioSelectObject.Show_GarviVioSSelectObject(piecePart.SelectMode);
			if (bodys.Any()) {
				Boolean isComponent = bodys.First() is Component;
				// The batch method names are matched ignoring case. Any other name, or DualCoaxial
				// with components, does nothing.
				if (piecePart.Batch.Equals("Default", StringComparison.CurrentCultureIgnoreCase)) {
					if (isComponent) {
						this.BatchDefaultAsm(specification, csysType, prefix, name, bodys.OfType<Component>().ToArray(), piecePart);
					}
					else {
						this.BatchDefault(specification, csysType, prefix, name, bodys.OfType<Body>().ToArray(), piecePart);
					}
				}
				else if (piecePart.Batch.Equals("DualCoaxial", StringComparison.CurrentCultureIgnoreCase)) {
					if (!isComponent) {
						this.BatchDualCoaxial(specification, csysType, prefix, name, bodys.OfType<Body>().ToArray(), piecePart);
					}
					else {
						return;
					}
				}
			}
		}

		/// <summary>
		/// 默认模式的批量
		/// </summary>
		private void BatchDefault(SpecificationItem specification, Int32 csysType, String prefix, String name, Body[] selBodys, PiecePart piecePart) {
			foreach (Body body in selBodys) {
				DisplayableObject[] tempBodyOrComponents = new DisplayableObject[] { body };
				// Each body becomes its own record. Passing first as false keeps the blank box for
				// the recalculation below.
				PartInfo partInfo = this.OnApplyButton(tempBodyOrComponents, false);
				MyNX.Numerics.CSys csys = new MyNX.Numerics.CSys();
				// Coordinate type 0 uses the display part's WCS and type 2 computes an orientation
				// from the body. Any other value keeps a default CSys.
				if (csysType == 0) {
					csys = (MyNX.Numerics.CSys)theSession.Parts.Display.WCS.CoordinateSystem;
				}
				else if (csysType == 2) {
					PieceAnalysis analysis = new PieceAnalysis(tempBodyOrComponents.OfType<Body>().ToArray(), new MyNX.Numerics.CSys(), piecePart);
					csys = analysis.CalculateOrientation();
				}
				partInfo.SetOrientation(csys);
				PieceAnalysis analysis2 = new PieceAnalysis(tempBodyOrComponents.OfType<Body>().ToArray(), csys, piecePart);
				partInfo.Specification = specification == null ? "" : analysis2.CalculateSize(specification.ToString());
				this.mY_BlankSize0.PartBlankBox.Calculate(tempBodyOrComponents);
				partInfo.BlankSize = this.mY_BlankSize0.PartBlankBox.BlankSize;
				// Each record is renamed from the same base name. Appending it to the existing
				// records lets the next call return the next number. Example: base "EP01" gives
				// EP02, EP03, and so on.
				String partCode = String.Format("{0}{1}", prefix, this.AskNewPartName(name));

				partInfo.SetName(partCode);

				Array.Resize(ref thExistPartInfos, thExistPartInfos.Length + 1);
				thExistPartInfos[thExistPartInfos.Length - 1] = new ExistPartInfo(partInfo);
			}
		}

		private void BatchDualCoaxial(SpecificationItem specification, Int32 csysType, String prefix, String name, Body[] selBodys, PiecePart piecePart) {
			// Bodies are handled in pairs, so an odd count shows an error and creates nothing.
			if (selBodys.Length % 2 != 0) {
				theUfSession.Ui.DisplayMessage(UFTextEx.TranslateString2("error"), 1);
				return;
			}
			List<Body> yaBodys = new List<Body>();
			// Each unpaired body looks for a partner among the remaining unpaired bodies. A body
			// without a partner is marked as used but gets no record.
			foreach (Body body in selBodys) {
				if (!yaBodys.Contains(body)) {
					yaBodys.Add(body);
					DisplayableObject[] tempBodys = new DisplayableObject[] { body };
					MyNX.Numerics.CSys csys = new MyNX.Numerics.CSys();
					if (csysType == 0) {
						csys = (MyNX.Numerics.CSys)theSession.Parts.Display.WCS.CoordinateSystem;
					}
					else if (csysType == 2) {
						PieceAnalysis analysis = new PieceAnalysis(tempBodys.OfType<Body>().ToArray(), new MyNX.Numerics.CSys(), piecePart);
						csys = analysis.CalculateOrientation();
					}
					foreach (Body item in selBodys) {
						if (!yaBodys.Contains(item)) {
							PieceAnalysis analysis2 = new PieceAnalysis(new Body[] { item }, csys, piecePart);
							MyNX.Numerics.CSys csys2 = analysis2.CalculateOrientation();
							// 判断在部分拉伸后产生所有体的方向都与第一个体有一个平面共面
							if (csys2.ZAxis.IsParallel(csys.ZAxis) &&
							Math.Abs(csys2.Origin.DistanceToPlane(csys.Origin, csys.XAxis)) < 0.01 &&
							Math.Abs(csys2.Origin.DistanceToPlane(csys.Origin, csys.YAxis)) < 0.01) {
								tempBodys = new DisplayableObject[] { body, item };
								yaBodys.Add(item);
								break;
							}
						}
					}
					// Only a found pair becomes a record, with the first body's orientation and a
					// blank box measured over both bodies.
					if (tempBodys.Length >= 2) {
						PartInfo partInfo = this.OnApplyButton(tempBodys, false);
						partInfo.SetOrientation(csys);
						PieceAnalysis analysis2 = new PieceAnalysis(tempBodys.OfType<Body>().ToArray(), csys, piecePart);
						partInfo.Specification = specification == null ? "" : analysis2.CalculateSize(specification.ToString());
						this.mY_BlankSize0.PartBlankBox.Calculate(tempBodys);
						partInfo.BlankSize = this.mY_BlankSize0.PartBlankBox.BlankSize;
						String partCode = String.Format("{0}{1}", prefix, this.AskNewPartName(name));

						partInfo.SetName(partCode);

						Array.Resize(ref thExistPartInfos, thExistPartInfos.Length + 1);
						thExistPartInfos[thExistPartInfos.Length - 1] = new ExistPartInfo(partInfo);
					}
				}
			}
		}

		private Body[] GetBodys(DisplayableObject[] displayableObjects) {
			Body[] bodys = new Body[] { };
			DisplayableObject[] objs = displayableObjects;
			if (objs.Length != 0) {
				bodys = objs.OfType<Body>().ToArray();
				if (!bodys.Any()) {
					// Components without direct bodies are measured through their body
					// occurrences; an empty input returns an empty array.
					bodys = objs.OfType<Component>().ToArray().SelectMany(obj => obj.GetBodyOccurrences("", "FALSE")).ToArray();
				}
			}
			return bodys;
		}

		/// <summary>
		/// 组件的批量
		/// </summary>
		private void BatchDefaultAsm(SpecificationItem specification, Int32 csysType, String prefix, String name, Component[] selComponents, PiecePart piecePart) {
			selComponents = selComponents.GroupBy(obj => obj.Prototype).Select(obj => obj.ToArray().First()).ToArray();//相同同字段的组件，取首元
			foreach (var item in selComponents) {
				DisplayableObject[] tempBodyOrComponents = new DisplayableObject[] { item };
				PartInfo partInfo = this.OnApplyButton(tempBodyOrComponents, false); //确定部分
				System.Windows.Forms.Application.DoEvents();
				MyNX.Numerics.CSys csys = new MyNX.Numerics.CSys();
				Body[] bodys = GetBodys(tempBodyOrComponents);
				if (csysType == 0) {
					csys = (MyNX.Numerics.CSys)theSession.Parts.Display.WCS.CoordinateSystem;
				}
				else if (csysType == 2) {
					PieceAnalysis analysis = new PieceAnalysis(bodys, new MyNX.Numerics.CSys(), piecePart);
					csys = analysis.CalculateOrientation();
				}
				// The count is the number of occurrences of the component's part under the display
				// part.
				partInfo.Count = this.GetComponentQuantity(item); //获取关联件个数部分
				partInfo.SetOrientation(csys);
				PieceAnalysis analysis2 = new PieceAnalysis(bodys, csys, piecePart);
				partInfo.Specification = specification == null ? "" : analysis2.CalculateSize(specification.ToString());
				this.mY_BlankSize0.PartBlankBox.Calculate(bodys);
				partInfo.BlankSize = this.mY_BlankSize0.PartBlankBox.BlankSize;
				String partCode = String.Format("{0}{1}", prefix, this.AskNewPartName(name));

				partInfo.SetName(partCode);

				Array.Resize(ref thExistPartInfos, thExistPartInfos.Length + 1);
				thExistPartInfos[thExistPartInfos.Length - 1] = new ExistPartInfo(partInfo);
			}
		}

		internal static Component[] GetComponents(Part part, Part targetPart) {
			if (targetPart == null) {
				// The occurrence list is read from UF AskOccsOfPart, and the method returns null
				// when it yields no array.
				throw new ArgumentNullException("targetPart");
			}
			Tag[] tags;
			UFSession.GetUFSession().Assem.AskOccsOfPart(part.Tag, targetPart.Tag, out tags);
			if (tags == null) {
				return null;
			}
			return tags.ToList().ConvertAll<TaggedObject>(obj => NXObjectManager.Get(obj)).OfType<Component>().ToArray();
		}

		private Int32 GetComponentQuantity(Component component) {
			// A prototype that is not a Part counts as 0.
			Part part = component.Prototype as Part;
			if (part != null) {
				return GetComponents(theSession.Parts.Display, part).Length;
			}
			return 0;
		}

		private String GetComponentCode(Component component) {
			// The code is the file name after its last hyphen ("MOLD-A01" gives "A01"). A name
			// without a hyphen is used whole, and a missing prototype gives "".
			String path = Path.GetFileNameWithoutExtension((component.Prototype as Part)?.FullPath);
			if (path != null) {
				Int32 index = path.LastIndexOf("-", StringComparison.Ordinal);
				if (index != -1) {
					return path.Substring(index + 1);
				}
				else {
					return path;
				}
			}
			return "";
		}

		#region #OnDispose
		protected override void OnDispose() {
			this.mY_PartCategory0?.Dispose();
			this.mY_BlankSize0?.Dispose();
			// The hook is released on disposal, so no callback reaches a disposed dialog.
			if (this._mouseHook != null) {
				this._mouseHook.UnHook();
				this._mouseHook = null;
			}
		}
		#endregion

		/// <summary>
		/// 规格的集合类
		/// </summary>
		internal class SpecificationCollection : IEnumerable<SpecificationItem> {
			#region #field
			/// <summary>
			/// Only one collection is cached, for the most recently requested piece part. Asking
			/// for another part replaces it, and callers share the same instance and item objects.
			/// </summary>
			private static SpecificationCollection theCollection;

			private readonly PiecePart _thePiecePart;
			private readonly List<SpecificationItem> _theSpecifications;
			#endregion

			#region #.ctor
			private SpecificationCollection(PiecePart piecePart) {
				this._thePiecePart = piecePart;
				this._theSpecifications = new List<SpecificationItem>();
				// Blank entries are skipped, and each item's fallback material is the piece part's
				// material, or "" when that is null.
				foreach (String specification in piecePart.GetSpecificationList()) {
					if (!String.IsNullOrWhiteSpace(specification)) {
						this._theSpecifications.Add(new SpecificationItem(specification, piecePart.Material ?? ""));
					}
				}
				Func<CustomizedMatch, Boolean> predicate = delegate (CustomizedMatch e) {
					return this._thePiecePart.LocalName == e.LocalName && this._thePiecePart.PartCode == e.PartCode;
				};
				// A customized match is attached when its local name and part code equal the piece
				// part's and its specification text equals the item text.
				foreach (CustomizedMatch item in MoldPartLibrary.GetCurrentLibrary(false).CustomizedMatchs.Where(predicate)) {
					foreach (SpecificationItem specification in this._theSpecifications) {
						if (specification.ItemText == item.Specification) {
							specification.CustomizedMatch = item;
						}
					}
				}
			}
			#endregion

			#region #property
			internal SpecificationItem this[Int32 index] {
				get {
					// Out-of-range indexes return null instead of throwing.
					if (index >= 0 && index < this._theSpecifications.Count) {
						return this._theSpecifications[index];
					}
					return null;
				}
			}

			internal Int32 Count {
				get {
					return this._theSpecifications.Count;
				}
			}
			#endregion

			/// <summary>
			/// 符合条件的规格型号
			/// </summary>
			/// <param name="analysis"></param>
			/// <returns></returns>
			internal SpecificationItem[] Matches(PieceAnalysis analysis) {
				BoundingBox box = null;
				BoundingBox cylinderBox = null;
				Func<SpecificationItem, Boolean> predicate = delegate (SpecificationItem e) {
					// An item without a match rule, or any item when there is no analysis, always
					// counts as matching.
					if (analysis == null || e.CustomizedMatch == null) {
						return true;
					}
					// A Y below the precision marks a cylinder rule. X is compared with the larger
					// of length and width, and Z with height. Example: X 20, Z 50, precision 0.5
					// and a box of 20.3 by 19.8 by 50 match.
					if (e.CustomizedMatch.Y < e.CustomizedMatch.Precision) {  //圆柱形式的处理方式
						// Each box is measured at most once per call and reused for the following
						// items.
						if (cylinderBox == null) {
							cylinderBox = new BoundingBox(new DisplayableObject[] { analysis.Body }, analysis.ReferenceCSys, true);
						}
						return Math.Abs(e.CustomizedMatch.X - (cylinderBox.Length > cylinderBox.Width ? cylinderBox.Length : cylinderBox.Width)) <= e.CustomizedMatch.Precision &&
						  Math.Abs(e.CustomizedMatch.Z - cylinderBox.Height) <= e.CustomizedMatch.Precision;
					}
					if (box == null) {
						box = new BoundingBox(new DisplayableObject[] { analysis.Body }, analysis.ReferenceCSys, true);
					}
					return e.CustomizedMatch.IsMatchBlock(box.Length, box.Width, box.Height);
				};
				return this._theSpecifications.Where(predicate).ToArray();
			}

			internal Int32[] GetMatchesSensitivity(PieceAnalysis analysis) {
				return this.GetMatchesSensitivity(this.Matches(analysis));
			}

			internal Int32[] GetMatchesSensitivity(SpecificationItem[] specificationItems) {
				Int32 count = this._theSpecifications.Count;
				// Positions of matching items are set to 1 and the rest to 0. Example: four items
				// with matches at positions 1 and 3 give [0,1,0,1].
				Int32[] sensitivity = new Int32[count];
				foreach (SpecificationItem item in specificationItems) {
					Int32 index = this._theSpecifications.IndexOf(item);
					if (index >= 0 && index < count) {
						sensitivity[index] = 1;
					}
				}
				return sensitivity;
			}
			#region #IEnumerable<SpecificationItem>

			IEnumerator IEnumerable.GetEnumerator() {
				return this.GetEnumerator();
			}
			public IEnumerator<SpecificationItem> GetEnumerator() {
				foreach (SpecificationItem item in this._theSpecifications) {
					yield return item;
				}
			}
			#endregion
			public static SpecificationCollection GetCollection(PiecePart piecePart) {
				// Compares by reference with the cached piece part and rebuilds only on a change.
				if (theCollection == null || theCollection._thePiecePart != piecePart) {
					theCollection = new SpecificationCollection(piecePart);
				}
				return theCollection;
			}
		}

		/// <summary>
		/// 规格的子项
		/// </summary>
		internal class SpecificationItem : IEnumItem {
			#region #field
			private readonly String _theSpecification;
			private readonly String _theMaterial;
			#endregion
			#region #propety
			internal CustomizedMatch CustomizedMatch { get; set; }

			internal String DefaultMaterial {
				get {
					// The match rule's material wins; the piece part's material is the fallback.
					return this.CustomizedMatch?.DefaultMaterial ?? this._theMaterial;
				}
			}
			public String ItemText {
				get {
					// Null text is shown as empty here, whereas ToString returns the raw value.
					return this._theSpecification ?? "";
				}
			}

			public String ItemImage {
				get {
					return "";
				}
			}

			public String BalloonTooltipText {
				get {
					if (this.CustomizedMatch != null) {
						// Specification, default material and size fill three lines of the
						// tooltip.
						return String.Format("{0}\r\n", this.CustomizedMatch.Specification) +
							String.Format("{0}\r\n", this.CustomizedMatch.DefaultMaterial) +
							String.Format("{0}", this.CustomizedMatch.Size);
					}
					return "";
				}
			}

			public String BalloonTooltipImage {
				get {
					return "";
				}
			}
			#endregion
			#region #.ctor
			internal SpecificationItem(String itemText, String material) {
				this._theSpecification = itemText;
				this._theMaterial = material;
			}
			#endregion
			#region #function
			public override String ToString() {
				return this._theSpecification;
			}
			#endregion
		}
		internal class ExistPartInfo {
			#region #field  #属性
			internal PartInfoBase PartInfo { get; }

			internal String PartCode { get; }

			internal String Name { get; }

			internal Int32 Number { get; set; }
			#endregion
			#region #.ctor
			/// <summary>
			/// The name and code are copied when the record is created, so renaming the PartInfo
			/// later does not update them.
			/// </summary>
			internal ExistPartInfo(PartInfoBase partInfo) {
				this.PartInfo = partInfo;
				this.PartCode = partInfo.PartCode;
				this.Name = partInfo.Name;
				// A record without a code gets -1, and a name without trailing digits keeps 0.
				if (partInfo.PartCode == null) {
					this.Number = -1;
				}
				else {
					Regex expression = new Regex("[\\d]+$");
					if (expression.IsMatch(this.Name)) {
						string value = expression.Match(this.Name).Value;
						// The trailing digits are taken from the name. If they begin with the
						// code, the code is removed first: code "12" and name "12005" give 5.
						// Otherwise all of them are parsed: name "M1-EP03" gives 3. Digits beyond
						// Int32 range make Int32.Parse throw.
						if (value.StartsWith(PartCode)) {
							Int32 result = 0;
							Int32.TryParse(value.Substring(PartCode.Length), out result);
							this.Number = result;
						}
						else {
							this.Number = Int32.Parse(value);
						}
					}
				}
			}
			#endregion
		}
		internal class ApplyQueueData {
			#region #获取记忆
			internal SelectMemory SelectMemory { get; }
			#endregion
			#region # 属性
			internal Boolean IsHideObjects { get; set; }

			internal DisplayableObject[] DisplayableObjects { get; set; }

			internal String AssemblyName { get; set; }

			internal String Purchase { get; set; }

			internal String Supplier { get; set; }

			internal String Comment { get; set; }

			internal String Specifications { get; set; }

			internal String Process { get; set; }

			internal String Material { get; set; }

			internal String Code { get; set; }

			internal String Category { get; set; }
			#endregion

			#region #.ctor
			/// <summary>
			/// Holds the memory from SaveForm; the other properties are filled by AddToApplyQueue.
			/// </summary>
			internal ApplyQueueData(SelectMemory memory) {
				this.SelectMemory = memory;
			}
			#endregion

		}
	}
}
