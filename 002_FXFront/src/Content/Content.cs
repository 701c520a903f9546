/*
 * Content nodes form a tree through Tree<Content, Content.Tag>. Each one registers itself by id in
 * whichever Table is on top of a static stack when it is constructed, and the same table also
 * indexes models by modelId. Callers push a Table before building content and pop that same table
 * afterwards. Lookups through findContent, FindModel and FindExpression see only the table
 * currently on top, and they return null when the stack is empty. ModelContent adds an owned model
 * that links back to its content. buildTag turns recognised marker codes into tag lists.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FXCore {
  // ===============================================================
  // Content
  // ===============================================================
  public class Content : Tree<Content, Content.Tag> {
    public readonly int id;
    public readonly bool isCharacter;
    private bool __cleared = false;

    /// <summary>
    /// Registration happens here only when a table is on the stack. Content built while no table is
    /// pushed is never indexed. A repeated id within the same table is rejected by
    /// Table.addContent, which keeps the first.
    /// </summary>
    public Content(int id, bool isCharacter = false) {
      this.id = id;
      this.isCharacter = isCharacter;
      if(table != null)
        table.addContent(this);
    }

    public bool cleared => __cleared;
    private void clear() {
    }

    ~Content() {
      clear();
    }

    /* [OPTIONAL]: use if possible */
    public virtual Model getModel() { return null; }
    public virtual View   view      => null;
    public virtual Display display  => null;

    public virtual bool isModelContent => false;

    /////////////////////////////////////////////////////////////////

    public virtual Model findModel(int modelId) { return null; }
    public virtual Expression findExpression(int modelId) { return null; }

    /// <summary>
    /// Runs the Tree helper findDescendent with a hasTag(_tag) predicate over this node's
    /// descendants.
    /// </summary>
    public Content findContentWithTag(Tag _tag) {
      return findDescendent((Content c) => c.hasTag(_tag));
    }

    /////////////////////////////////////////////////////////////////
    //

    struct Global {
      /// <summary>
      /// Shared by every Content in the process. The top entry is the active table, so a nested
      /// push temporarily shadows the outer tables until it is popped.
      /// </summary>
      public static Stack<Table> __contentTables = new Stack<Table>();
    }

    public static void pushContentTable(Table _table) {
      Global.__contentTables.Push(_table);
    }
    /// <summary>
    /// Pops only when the given table is the one on top, which enforces strict push/pop pairing. A
    /// mismatched pop, or a pop on an empty stack, leaves the stack unchanged and fires a debug
    /// assertion.
    /// </summary>
    public static void popContentTable(Table _table) {
      if(Global.__contentTables.Count > 0 && Global.__contentTables.Peek() == _table)
        Global.__contentTables.Pop();
      else
        Assert.DebugFalse();
    }
    /// <summary>
    /// Null when no table is pushed. The lookups below treat that as nothing found, while the add
    /// methods assert.
    /// </summary>
    static Table table {
      get {
        if(Global.__contentTables.Count > 0)
          return Global.__contentTables.Peek();
        else
          return null;
      }
    }

    /// <summary>
    /// Looks only in the top table, so content registered in a table that has since been popped is
    /// no longer found.
    /// </summary>
    public static Content findContent(int contentId) {
      if(table != null)
        return table.findContent(contentId);
      else
        return null;
    }

    public static void addContent(Content content) {
      if(table != null)
        table.addContent(content);
      else
        Assert.DebugFalse();
    }


    public static Model FindModel(int id) {
      if(table != null) 
        return table.findModel(id);
      else
        return null;
    }

    /// <summary>
    /// Goes through FindModel, so a model stored under the id that is not an Expression still
    /// yields null.
    /// </summary>
    public static Expression FindExpression(int id) {
      if(FindModel(id) is Expression expr) 
        return expr;
      else
        return null;
    }

    public static void addModel(Model model) {
      if(table != null)
        table.addModel(model);
      else
        Assert.DebugFalse();
    }

    ////////////////////////////////////////////////////////////////
    //  인식하는 특정 특수문자를 tag로 변환한다

    // 26787 : 'ㅛ' solverErrorMessage - engine 으로 들어가는 의미
    public static List<Tag> buildTag(int mark) {
      // Each recognised mark yields a one-element tag list. Any other mark returns null rather
      // than an empty list, so callers must null-check.
      switch(mark) {
        case 26785: return new List<Tag>{Tag.tagMainProblemSolution};
        case 26786: return new List<Tag>{Tag.tagProblemText};
        case 26787: return new List<Tag>{Tag.tagSolverErrorMessage};
        case 26788: return new List<Tag>{Tag.tagMainProblemAnswer};
        default: return null;
      }
    }

    /////////////////////////////////////////////////////

    public class Table {
      /// <summary>
      /// Both maps belong to this table alone, so the same id may appear in two different tables
      /// without conflict.
      /// </summary>
      private Dictionary<int, Content> __contents = new Dictionary<int, Content>();
      private Dictionary<int, Model>   __models   = new Dictionary<int, Model>();

      public Table() { }
      ~Table() {
        __contents = null;
        __models   = null;
      }

      public Content findContent(int contentId) {
        if(__contents.ContainsKey(contentId))
          return __contents[contentId];
        else
          return null;
      }

      /// <summary>
      /// The first content added under an id stays. A later duplicate is dropped, with only a debug
      /// assertion.
      /// </summary>
      public void addContent(Content content) {
        if(!__contents.ContainsKey(content.id))
          __contents[content.id] = content;
        else
          Assert.DebugFalse();  // duplicated id
      }

      public Model findModel(int id) {
        if(__models.ContainsKey(id))
          return __models[id];
        else
          return null;
      }

      public void addModel(Model model) {
        if(!__models.ContainsKey(model.modelId))
          __models[model.modelId] = model;
        else
          Assert.DebugFalse();
      }
    }

    /////////////////////////////////////////////////////

    public enum Tag {
      tagMainProblemSolution,
      tagProblemText,
      tagSolverErrorMessage,
      tagMainProblemAnswer,
    }

  }

  /////////////////////////////////////////////////////////////////////////////
  //
  public class ModelContent: Content {
    private Model __model;
 
    /// <summary>
    /// Links the model back to this content when one is given. A null model can be attached later
    /// through attachModel.
    /// </summary>
    protected ModelContent(int id, Model model = null): base(id, false) {
      __model = model;
      if(__model != null) 
        __model.modelContent = this;
    }

    public override Model getModel() { 
      return __model;
    }
    /// <summary>
    /// Expects that no model is attached yet (debug assertion), then sets the back link the same
    /// way the constructor does.
    /// </summary>
    public void attachModel(Model _model) {
      Assert.Debug(__model == null);
      __model = _model;
      __model.modelContent = this;
    }
    public void replaceModel(Model _model) {
      __model = _model;
    }

    public override bool isModelContent => true;

    public override Model findModel(int modelId) {
      return null;
    }

    public Character character {
      get {
        // The owning Character is expected to be the direct parent. A parent of any other type
        // gives null through the as-cast, and a missing parent also fires an assertion.
        if(parent != null)
          return parent as Character;
        else {
          Assert.DebugFalse();
          return null;
        }
      }
    }
  }

  internal class ModelContentT<T> : ModelContent where T : Model {
    private T tmodel;
 
    /// <summary>
    /// Keeps a typed copy next to the base class's untyped field, so model returns T without a
    /// cast. Both fields come from the same argument.
    /// </summary>
    public ModelContentT(int id, T tmodel = null): base(id, tmodel) {
      this.tmodel = tmodel;
    }

    public T model => tmodel;

    /// <summary>
    /// Updates the typed field and then calls attachModel, so it inherits attachModel's expectation
    /// that no model was attached before.
    /// </summary>
    public void setModel(T model) { // Do not use model argument. use the creation time transion.
      tmodel = model;
      attachModel(model);
    }
  }

}
