/*
 * Defines a tree node for an editor document: each node carries optional layout, text and line
 * specs, a set of tags with optional data objects, and links to its content and view builder. A
 * node registers itself with Content once it has a positive id. When views are built,
 * createViewModel mirrors the subtree into ViewModels, and applyStyle copies the node's specs and
 * tags into the view's measureSpec. The TViewBuilder methods pass view construction to a
 * ViewBuilder, lazily falling back to the default one. Integer marks are turned into tags by
 * buildTagData; header tags then supply the numbered label or symbol drawn before an item, and
 * column tags supply a column count.
 */
using System;
using System.Collections.Generic;
using CSExtension;
using static CSExtension.ListExtension;
using Newtonsoft.Json;

using System.Linq;

namespace FXCore
{
	//--------------------------------------------------
	// Model
	//--------------------------------------------------
public class Model : FXCore.Tree<Model,Model.Tag>,TViewBuilder {
	
	/// <summary>
	/// Tags are attached to models, some with a TagData object holding extra values; buildTagData
	/// produces part of them from integer marks.
	/// </summary>
	public enum Tag {
		tagGlobalContext,
		tagGlobalCanvas,
		tagProblemText,
		tagDecorationContent,
		tagDecorationBackground,
		tagBlockTitle,
		tagDerivationExpandable,
		tagDerivationInitialShrink,
		tagDerivationShrinkAll,
		tagBlockLeftBracketBar,
		tagBlockLeftThinBar,
		tagBlockLeftThickBar,
		tagBlockLeftDashBar,
		tagDerivationLeftBracketBar,
		tagDerivationLeftThinBar,
		tagDerivationLeftThickBar,
		tagDerivationLeftDashBar,
		tagFocusable,
		tagEditText,
		tagNumberHeader,
		tagAlphabetHeader,
		tagCapitalHeader,
		tagBulletHeader,
		tagBoxHeader,
		tagTriangleHeader,
		tagHollowBox,
		tagHollowRoundBox,
		tagHollowBoxContainBox,
		tagFilledMediumBox,
		tagHollowMediumBox,
		tagFilledMediumSmallBox,
		tagHollowMediumSmallBox,
		tagFilledSmallBox,
		tagHollowSmallBox,
		dualColumn,
		quadColumn,
		uniDualColumn,
		dualQuadColumn,
		tagEditable,
		tagCurlyBlock,
		tagCurlyBlockOr,
		tagArgument,
		tagMatrixRowCount,
		tagMatrixColumnCount,
		tagMatrixSideColumnCount,
		tagFunctionPhraseId,
		modelBox_Decorator_Background,
		modelBox_Decorator_Content,
		viewTag,
	}
	
	/// <summary>
	/// Zero means no id has been assigned yet; the node is only registered with Content once this
	/// becomes positive.
	/// </summary>
	private int		__modelId;
	public ViewBuilder viewBuilder
	=> __viewBuilder;
	/// <summary>
	/// May stay null; getViewBuilder then fills it with ViewBuilder.defaultBuilder on first use.
	/// </summary>
	private ViewBuilder						__viewBuilder;
	
	/// <summary>
	/// applyStyle reads each of these nullable specs and copies only the non-null ones into the
	/// view's measureSpec.
	/// </summary>
	public 	PositionSpec?			positionSpec	{ get; set; }
	public	SizeSpec?				sizeSpec		{ get; set; }
	public	SizeSpec?				minSizeSpec		{ get; set; }
	public	PaddingSpec?			paddingSpec		{ get; set; }
	/// <summary>
	/// A public field rather than a property, but applyStyle uses it in the same way as the specs
	/// around it.
	/// </summary>
	public	Margin.Spec?			marginSpec;
	public	WidthBoundSpec?			widthBoundSpec	{ get; set; }
	public	TextSpec?				textSpec		{ get; set; }
	public	Composer.AlignSpec?		composerAlignSpec	{ get; set; }
	public	Composer.OverflowAlignSpec?		composerOverflowSpec	{ get; set; }
	public	LineSpec?				lineSpec		{ get; set; }
	
	/// <summary>
	/// Created on first read, so callers always get a LayerSpec and never see null.
	/// </summary>
	public LayerSpec	layerSpec {
		get {
			if (__layerSpec == null) {
				__layerSpec = new LayerSpec();
			}
			return __layerSpec!;
		}
	}
	private LayerSpec?		__layerSpec;
	
	public 	Model?	parentModel {
		get {
			return	parent;
		}
	}
	
	/// <summary>
	/// Only a positive modelId registers the model with Content here; a model built with id 0 stays
	/// unregistered until the modelId setter runs.
	/// </summary>
	protected Model(int modelId = 0, ViewBuilder? viewBuilder = null)
	{
		__modelId = modelId;
		__viewBuilder = viewBuilder;
		keyString = "";
		if (modelId > 0) {
			Content.addModel(this);
		}
		return;
	}
	
	public int	modelId {
		get {
			return __modelId;
		}
		set {
			// An id may only be assigned once, from 0 to a positive value; setting it also
			// registers the model, so setting it twice would register it twice.
			Assert.Debug(__modelId == 0 && value > 0);
			__modelId = value;
			Content.addModel(this);
		}
	}
	
	public bool cleared => __cleared;
	private bool	__cleared;
	
	/// <summary>
	/// Idempotent: the __cleared flag makes any later call do nothing.
	/// </summary>
	public virtual void	clear()
	{
		if (!__cleared) {
			// Children are cleared recursively only for registered models (modelId > 0);
			// unregistered models just drop their children.
			if (modelId > 0) {
				foreach(var model in childList)	 model.clear();
			}
			clearChildren();
			
			__modelContent = null;
			__moreModelContents?.Clear();
			
			__cleared = true;
		}
	}

	//---------- View
	
	protected ViewBuilder getViewBuilder {
		get {
			// Storing the default builder also makes the public viewBuilder property return it
			// from then on.
			if (__viewBuilder == null) {
				 __viewBuilder = ViewBuilder.defaultBuilder;
			}
			return __viewBuilder!;
		}
	}
	
	public string? keyString { get; set; }
	
	//---------- Content
	
	public ModelContent? modelContent {
		get {
			return __modelContent;
		}
		// The first non-null value becomes the primary content; each later, different value goes
		// into __moreModelContents, with duplicates skipped. The getter returns only the primary
		// one.
		set {
			if (value != null) {
				if (__modelContent == null) {
					__modelContent = value;
				}
				else if (__modelContent! != value) {
					if (__moreModelContents == null) {
						__moreModelContents = new List<ModelContent>();
					}
					if (!__moreModelContents!.Contains(value)) {
						__moreModelContents!.Add(value);
					}
				}
			}
			else {
				// Setting null is not supported; a debug assert fires and the stored content is
				// left as it was.
				Assert.DebugFalse();
			}
		}
	}
	
	public Character character {
		get {
			// Requires that modelContent was set; otherwise the null-forgiving access fails.
			return	__modelContent!.character;
		}
	}

	private ModelContent?					__modelContent = null;
	private	List<ModelContent>?             __moreModelContents = null;
	
	
	//---------- Sub model
	
	public virtual List<Model> subModels => childList;
	
	/// <summary>
	/// Builds one ViewModel for this model and attaches the pane's ViewModel for each entry of
	/// subModels, in order, so overriding subModels changes which children appear in the view tree.
	/// </summary>
	public ViewModel createViewModel(ViewPane viewPane)
	{
		var	viewModel = new ViewModel(viewPane,this);
		foreach(var submodel in subModels) {
			var submodelView = viewPane.getViewModel(submodel);
			viewModel.addChild(submodelView);
		}
		return viewModel;
	}

	public Model? findModel(int _id) => findDescendent(m => (m.modelId == _id));
		
	public Model? findChildWithTag(Model.Tag tag) => childList.Find(m=>m.hasTag(tag));

	public Model? findDescendentWithTag(Model.Tag tag) => findDescendent(m=>m.hasTag(tag));
	
	/// <summary>
	/// Searches this subtree by id and returns null both when no model matches and when the match
	/// is not an Expression.
	/// </summary>
	public Expression? findExpression(int _id) {
		var model = findModel(_id);
		return model != null && model is Expression ? model as Expression : null;
	}
	
	public virtual (Model refModel, List<Model> refOrigins)? sourceModels => null;

	public virtual Functor? getFunctor => null;
	
	//------ Apply Syle
	public void	applyStyle(ViewModel viewModel) {
		// A ViewModel without a view is not expected here; that case only triggers a debug assert.
		if (viewModel.view != null) {
			var view = viewModel.view!;
			
			if (sizeSpec != null) {
				view.measureSpec.size = Size.makeSpec(sizeSpec!);
			}
			if (minSizeSpec != null) {
				view.measureSpec.minSize = Size.makeSpec(minSizeSpec!);
			}
			if (positionSpec != null) {
				view.measureSpec.position =  Position.makeSpec(positionSpec.Value);
			}
			if (paddingSpec != null) {
				view.measureSpec.padding = Padding.makeSpec(paddingSpec.Value);
			}
			if (marginSpec != null) {
				view.measureSpec.margin = marginSpec;
			}
			if (textSpec != null) {
				var	textSpec = this.textSpec.Value;
				view.measureSpec.fontStyle = textSpec.textStyle.fontStyle.convertToDevicePixelUnit();
				if (textSpec.textStyle.color != StyleSpec.Color.None) {
					view.textColor = textSpec.textStyle.color;
				}
			}
			if (widthBoundSpec != null) {
				view.measureSpec.widthBound = Measure.Unit.Pixel.fromLogicalPixel(widthBoundSpec.Value.bound);
			}
			
			// Unlike the specs above, these two are written even when null, so a null spec clears
			// any alignment already set on the view.
			view.measureSpec.align = composerAlignSpec;
			view.measureSpec.overflowAlign = composerOverflowSpec;
			
			if (lineSpec != null) {
				view.measureSpec.lineStyle = lineSpec.Value.convertToDevicePixelUnit();
			}
			
			if (hasTag(Tag.tagDecorationBackground)) {
				view.setTag(View.Tag.background);
			}
			if (hasTag(Tag.tagFocusable)) {
				// The view becomes focusable only when no model in ancestors(false) carries
				// tagFocusable, so nested focusable models don't each produce a focusable view.
				if (!ancestors(false).Exists(m=>m.hasTag(Tag.tagFocusable))) {
					view.focusable = true;
				}
			}
			
			foreach (var viewTag in viewTags) {
				view.setTag(viewTag);
			}
		}
		else {
			Assert.DebugFalse();
		}
	}
		
	//------ Node
	
	public virtual  bool  sameNode(Model other) => GetType() == other.GetType();
	
	/// <summary>
	/// Structural equality: node kinds must match by sameNode, child counts must be equal, and
	/// children are compared pairwise in order. Two leaves of the same type are equal, because
	/// ForAll over an empty zip is true.
	/// </summary>
	public bool	sameAs(Model other)
	{
		if (sameNode(other)) {
			if (childCount == other.childCount) {
				return (childList.Zip(other.childList)).ForAll(cc => cc.Item1.sameAs(cc.Item2));
			}
			else {
				return false;
			}
		}
		else {
			return false;
		}
	}	

	//------	TViewBuilder ---
	
	public virtual List<ViewModel> arguments(ViewModel viewModel) {
		// The TViewBuilder members below all forward to getViewBuilder; subclasses can override
		// any one of them to change how their view is built.
		return getViewBuilder.arguments(viewModel);
	}
	
	public virtual View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
		return getViewBuilder.createViewFrame(viewModel,args);
	}
	
	public virtual List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args) {
		return getViewBuilder.getArgContainers(viewModel,args);
	}
	
	public virtual View getArgView(ViewModel viewModel, ViewModel	arg) {
		return getViewBuilder.getArgView(viewModel,arg);
	}
	
	public virtual ViewModel	argUpdateTarget(ViewModel viewModel, ViewModel	arg) {
		return getViewBuilder.argUpdateTarget(viewModel,arg);
	}
	
	public static Model? FindModel(int modelId) {
		return Content.FindModel(modelId);
	}
	
	//------ Tag
	
	public class TagData : TagObject<Tag> {
		public TagData(Tag	tag) : base(tag) {}
	}
	
	/// <summary>
	/// Maps an integer mark to the tags it stands for, or returns null for an unknown mark. Some
	/// marks give two tags, e.g. expandable plus initial-shrink. Header marks attach a HeaderTag
	/// with no color, and column marks attach a ColumnCountTag with narrow and wide counts.
	/// </summary>
	public static List<(Tag tag, TagData? data)>? buildTagData(int mark)
	{
		if (mark == 26673) {
			return new List<(Tag,TagData?)>(){(Tag.tagGlobalContext,null)};
		}
		if (mark == 26674) {
			return new List<(Tag,TagData?)>(){(Tag.tagGlobalCanvas,null)};
		}
		if (mark == 26675) {
			return new List<(Tag,TagData?)>(){(Tag.tagProblemText,null)};
		}
		if (mark == 26677) {
			return new List<(Tag,TagData?)>(){(Tag.tagDecorationContent,null)};
		}
		if (mark == 26678) {
			return new List<(Tag,TagData?)>(){(Tag.tagDecorationBackground,null)};
		}
		if (mark == 26682) {
			return new List<(Tag,TagData?)>(){(Tag.tagBlockTitle,null)};
		}
		if (mark == 26688) {
			return new List<(Tag,TagData?)>(){(Tag.tagDerivationExpandable,null)};
		}
		if (mark == 26689) {
			return new List<(Tag,TagData?)>(){(Tag.tagDerivationExpandable,null),(Tag.tagDerivationInitialShrink,null)};
		}
		if (mark == 26690) {
			return new List<(Tag,TagData?)>(){(Tag.tagDerivationExpandable,null),(Tag.tagDerivationShrinkAll,null)};
		}
		if (mark == 26692) {
			return new List<(Tag,TagData?)>(){(Tag.tagBlockLeftBracketBar,null)};
		}
		if (mark == 26693) {
			return new List<(Tag,TagData?)>(){(Tag.tagBlockLeftThinBar,null)};
		}
		if (mark == 26694) {
			return new List<(Tag,TagData?)>(){(Tag.tagBlockLeftThickBar,null)};
		}
		if (mark == 26695) {
			return new List<(Tag,TagData?)>(){(Tag.tagBlockLeftDashBar,null)};
		}
		if (mark == 26698) {
			return new List<(Tag,TagData?)>(){(Tag.tagDerivationLeftBracketBar,null)};
		}
		if (mark == 26699) {
			return new List<(Tag,TagData?)>(){(Tag.tagDerivationLeftThinBar,null)};
		}
		if (mark == 26700) {
			return new List<(Tag,TagData?)>(){(Tag.tagDerivationLeftThickBar,null)};
		}
		if (mark == 26701) {
			return new List<(Tag,TagData?)>(){(Tag.tagDerivationLeftDashBar,null)};
		}
		if (mark == 26704) {
			return new List<(Tag,TagData?)>(){(Tag.tagNumberHeader,new SequenceHeaderTag(Tag.tagNumberHeader,null))};
		}
		if (mark == 26705) {
			return new List<(Tag,TagData?)>(){(Tag.tagAlphabetHeader,new SequenceHeaderTag(Tag.tagAlphabetHeader,null))};
		}	
		if (mark == 26706) {
			return new List<(Tag,TagData?)>(){(Tag.tagCapitalHeader,new SequenceHeaderTag(Tag.tagCapitalHeader,null))};
		}	
		if (mark == 26707) {
			return new List<(Tag,TagData?)>(){(Tag.tagBulletHeader,new NonSequenceHeaderTag(Tag.tagBulletHeader))};
		}		
		if (mark == 26708) {
			return new List<(Tag,TagData?)>(){(Tag.tagBoxHeader,new NonSequenceHeaderTag(Tag.tagBoxHeader))};
		}	
		if (mark == 26709) {
			return new List<(Tag,TagData?)>(){(Tag.tagTriangleHeader,new NonSequenceHeaderTag(Tag.tagTriangleHeader))};
		}
		//---
		if (mark == 26736) {
			return new List<(Tag,TagData?)>(){(Tag.tagFocusable,null)};
		}
		if (mark == 26737) {
			return new List<(Tag,TagData?)>(){(Tag.tagEditText,null)};
		}
		//---
		if (mark == 26721) {
			return new List<(Tag,TagData?)>(){(Tag.dualColumn,new ColumnCountTag(Tag.dualColumn,narrowColumnCount:2,wideColumnCount:2))};
		}	
			
		if (mark == 26722) {
			return new List<(Tag,TagData?)>(){(Tag.quadColumn,new ColumnCountTag(Tag.quadColumn,narrowColumnCount:4,wideColumnCount:4))};
		}	
			
		if (mark == 26723) {
			return new List<(Tag,TagData?)>(){(Tag.uniDualColumn,new ColumnCountTag(Tag.uniDualColumn,narrowColumnCount:1,wideColumnCount:2))};
		}	
			
		if (mark == 26724) {
			return new List<(Tag,TagData?)>(){(Tag.dualQuadColumn,new ColumnCountTag(Tag.dualQuadColumn,narrowColumnCount:2,wideColumnCount:4))};
		}	

		//--------------------------------------------------
		return null;
	}

	//----------
	public class ColumnCountTag : TagData {
		public readonly int	narrowColumnCount;
		public readonly int	wideColumnCount;
		
		public static List<Tag> tags {
			get {
				return __tags;
			}
		}
		
		/// <summary>
		/// The four tags that buildTagData pairs with a ColumnCountTag; isColumnCountTag checks
		/// membership in this list.
		/// </summary>
		private static List<Tag> __tags = new List<Tag>()
		{
			Tag.dualColumn, Tag.quadColumn,
			Tag.uniDualColumn, Tag.dualQuadColumn
		};
		
		public static bool isColumnCountTag(Tag tag) {
			return tags.Exists(t => t == tag);
		}
		
		public ColumnCountTag(Tag tag,
			int narrowColumnCount,
			int wideColumnCount
		) : base(tag) {
			this.narrowColumnCount = narrowColumnCount;
			this.wideColumnCount = wideColumnCount;
			return;
		}
		
		/// <summary>
		/// Only the narrow count is returned; for uniDualColumn (narrow 1, wide 2) this gives 1.
		/// </summary>
		public int specColumnCount {
			get {
				return narrowColumnCount;
			}
		}
	}
	
	/// <summary>
	/// Uses the first column-count tag findTag returns. It returns null both when there is none and
	/// when that tag carries no ColumnCountTag data.
	/// </summary>
	public int?    specColumnCount {
		get {
			var	found = findTag(t => Model.ColumnCountTag.isColumnCountTag(t));
			if (found != null) {
				if (found.Value.Item2 is ColumnCountTag columnCountTag) {
					return columnCountTag.specColumnCount;
				}
				else {
					return null;
				}
			}
			else {
				return null;
			}
		}
	}
	
	//----------	

	public class TagIntValue : TagData {
		public readonly int	value;
		
		public TagIntValue(Tag tag, int value) : base(tag) {
			this.value = value;
			return;
		}
	}
	
	/// <summary>
	/// All view tags of a model share one ViewTagValue stored under Tag.viewTag; it is created and
	/// attached on the first call.
	/// </summary>
	public void attachViewTag(View.Tag viewTag) {
		var tagValue = tagObjectFor(Tag.viewTag) as ViewTagValue;
		if (tagValue == null) {
			tagValue = new ViewTagValue();
			attachTagObject(tagValue!);
		}
		tagValue!.addTag(viewTag);
	}
	/// <summary>
	/// Returns the stored list itself when present, so changes to it persist; without a
	/// ViewTagValue a fresh empty list is returned and changes to it are lost.
	/// </summary>
	public List<View.Tag> viewTags {
		get {
			if (tagObjectFor(Tag.viewTag) is ViewTagValue tagValue) {
				return tagValue.viewTags;
			}
			else {
				return new List<View.Tag>();
			}
		}
	}
	
	public class ViewTagValue : TagData {
		private List<View.Tag> __viewTags = new List<View.Tag>();
		
		public ViewTagValue() : base(Tag.viewTag) {
			return;
		}
		public List<View.Tag> viewTags {
			get {
				return __viewTags;
			}
		}
		/// <summary>
		/// Keeps the list free of duplicates, so applyStyle sets each view tag once.
		/// </summary>
		public void addTag(View.Tag viewTag) {
			if (!__viewTags.Exists(t => t == viewTag)) {
				__viewTags.Add(viewTag);
			}
			return;
		}
	}

	//----------
	
	public (Tag, HeaderTag)? headerTag {
		get {
			var found = findTag(t => Model.HeaderTag.isHeaderTag(t));
			if (found != null) {
				var (tag, obj) = found.Value;
				if (obj is HeaderTag header) {
					return (tag,header);
				}
				else {
					return null;
				}
			}
			else {
				return null;
			}
		}
	}
	
	public class HeaderTag : TagData {
		public	readonly bool	isSquential;
		public	readonly StyleSpec.Color?	color;
		
		/// <summary>
		/// A tag counts as a header if it is in either subclass's tag list.
		/// </summary>
		public static	bool	isHeaderTag(Tag tag) {
			return SequenceHeaderTag.tags.Exists(t => t == tag) || NonSequenceHeaderTag.tags.Exists(t => t == tag);
		}
		
		protected HeaderTag(Tag tag, bool isSquential, StyleSpec.Color? color) : base(tag)
		{
			this.isSquential = isSquential;
			this.color = color;
			return;
		}
	}
	
	public class SequenceHeaderTag : HeaderTag {
		public static	List<Tag> tags {
			get {
				return __tags;
			}
		}
		
		private static	List<Tag> __tags = new List<Tag>() {Tag.tagNumberHeader,Tag.tagAlphabetHeader,Tag.tagCapitalHeader};
		
		public	SequenceHeaderTag(Tag tag, StyleSpec.Color? color) : base(tag,isSquential:true,color:color) {
		}
		
		public	int?	explicitSequence	{ get; set; }	= null;
		
		/// <summary>
		/// Maps a zero-based index to a label: 0 gives "1", "a" or "A" for number, alphabet and
		/// capital headers (97 and 65 are the ASCII codes of 'a' and 'A'). Past index 25 the letter
		/// cases run beyond the alphabet.
		/// </summary>
		public string	symbolString(int i) {
			switch (tag) {
			case Tag.tagNumberHeader:
				return (i+1).ToString();
			case Tag.tagAlphabetHeader:
				return ((char)(97+i)).ToString();
			case Tag.tagCapitalHeader:
				return ((char)(65+i)).ToString();
			default:
				Assert.DebugFalse();
				return "";
			}
		}
	}
	
	public class NonSequenceHeaderTag : HeaderTag {
		public static	List<Tag> tags {
			get {
				return __tags;
			}
		}
		
		private static	List<Tag> __tags = new List<Tag>() {Tag.tagBulletHeader,Tag.tagBoxHeader,Tag.tagTriangleHeader,Tag.tagHollowBox,Tag.tagHollowRoundBox,
			Tag.tagHollowBoxContainBox,
			Tag.tagFilledMediumBox,Tag.tagFilledMediumSmallBox,Tag.tagFilledSmallBox,
			Tag.tagHollowMediumBox,Tag.tagHollowMediumSmallBox,Tag.tagHollowSmallBox
		};
		
		public	NonSequenceHeaderTag(Tag tag, StyleSpec.Color? color = null) : base(tag,isSquential:false,color:color) {
		}
		
		/// <summary>
		/// Each non-sequence header tag maps to one font symbol; any other tag gives
		/// symbolUndefined after a debug assert.
		/// </summary>
		public Font.Symbol	fontSymbol {
			get {
				switch (tag) {
				case Tag.tagBulletHeader:
					return Font.Symbol.bullet;
				case Tag.tagBoxHeader:
					return Font.Symbol.thickBox;
				case Tag.tagTriangleHeader:
					return Font.Symbol.rightHeadTriangle;
				case Tag.tagHollowBox:
					return Font.Symbol.hollowBox;
				case Tag.tagHollowRoundBox:
					return Font.Symbol.hollowRoundBox;
				case Tag.tagHollowBoxContainBox:
					return Font.Symbol.hollowBoxContainBox;
				case Tag.tagFilledMediumBox:
					return Font.Symbol.filledMediumBox;
				case Tag.tagFilledMediumSmallBox:
					return Font.Symbol.filledMediumSmallBox;
				case Tag.tagFilledSmallBox:
					return Font.Symbol.filledSmallBox;
				case Tag.tagHollowMediumBox:
					return Font.Symbol.hollowMediumBox;
				case Tag.tagHollowMediumSmallBox:
					return Font.Symbol.hollowMediumSmallBox;
				case Tag.tagHollowSmallBox:
					return Font.Symbol.hollowSmallBox;
				default:
					Assert.DebugFalse();
					return Font.Symbol.symbolUndefined;
				}
			}
		}
	}
	
	/// <summary>
	/// The sequence index is the number of earlier siblings under the view parent that carry the
	/// same sequence tag. For siblings [number, plain, this(number)], i is 2, the first two are
	/// kept, one matches, so the result is 1 and the label is "2". Returns null if this model is
	/// not among the siblings.
	/// </summary>
	public int?  headerSequence(ViewModel vmodel) {
		var vparent = vmodel.parent;
		var seqHeader = sequenceHeaderTag;
		if (seqHeader != null) {
			var list = vparent.childList.Map(vm => vm.model);
			var i = list.IndexOf(this);
			if (i >= 0) {
				return list.DropRight(list.Count - i).Filter(m => m.hasTag(seqHeader.tag)).Count;
			}
			else {
				return null;
			}
		}
		else {
			return null;
		}
	}
	
	/// <summary>
	/// Null when the model has no header tag or when its header is a non-sequence one.
	/// </summary>
	public SequenceHeaderTag?	sequenceHeaderTag {
		get {
			var header = headerTag;
			if (header != null) {
				return header.Value.Item2 as SequenceHeaderTag;
			}
			return null;
		}
	}
	
	/// <summary>
	/// Gives (label text, null, color) for sequence headers and ("", symbol, color) for
	/// non-sequence ones. A stored explicitSequence takes priority over counting siblings.
	/// </summary>
	public (string, Font.Symbol?, StyleSpec.Color?)? headerSymbol(ViewModel vmodel) {
		var header = headerTag;
		if (header != null) {
			if (header.Value.Item2 is SequenceHeaderTag sequenceTag) {
				var explicitSeq = sequenceTag.explicitSequence;
				if (explicitSeq != null) {
					return (
						sequenceTag.symbolString(explicitSeq.Value),null,sequenceTag.color
					);
				}
				var seq = headerSequence(vmodel);
				if (seq != null) {
					sequenceTag.explicitSequence = seq.Value;	// Caution: Pre calculation for surplus call of this method. 
					return (
						sequenceTag.symbolString(seq.Value),null,sequenceTag.color
					);
				}
				else {
					return null;
				}
			}
			else if (header.Value.Item2 is NonSequenceHeaderTag nonSequenceTag) {
				return ("",nonSequenceTag.fontSymbol,nonSequenceTag.color);
			}
			return null;
		}
		else {
			return null;
		}
	}
	/// <summary>
	/// The result shapes from headerSymbol decide the view: text with no symbol becomes a bold
	/// TextView with postfixSeq appended (e.g. "2" with ")" gives "2)"), and a symbol with empty
	/// text becomes a SymbolView.
	/// </summary>
	public View? createHeaderSymbolView(ViewModel vmodel, string postfixSeq="") {
		var headerSymbolValue = headerSymbol(vmodel);
		if (headerSymbolValue != null) {
			var (name,symbol,color) = headerSymbolValue.Value;
			if (symbol == null && name != "") {
				// for Sequence Number
				var	symbolView = new TextView(vmodel,name+postfixSeq);
				symbolView.measureSpec.fontStyle = new Font.Style(Font.TypeFace.unspecifiedFace,Font.TypeStyle.bold);
				// StyleSpec.Color.None counts as no color, so the view keeps its default text
				// color.
				if (color != null && color.Value != StyleSpec.Color.None) {
					symbolView.textColor = color.Value;
				}
				return symbolView;
			}
			else if (symbol != null && name == "") {
				var	symbolView = new SymbolView(vmodel,symbol.Value);
				if (color != null && color.Value != StyleSpec.Color.None) {
					symbolView.textColor = color.Value;
				}
				return symbolView;
			}
			else {
				// A mix of text and symbol, or neither, is not produced by headerSymbol; it
				// asserts in debug and yields no view.
				Assert.DebugFalse();
				return null;
			}
		}
		else {
			return null;
		}
	}	
}

//--------------------------------------------------
} // end of namespace FXCore
