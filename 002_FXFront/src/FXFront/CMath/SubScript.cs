/*
 * Three script views that differ only in their default composer: each uses its matching
 * ScriptComposer instance unless a composer is passed, and the vertical factories swap in the
 * centered vertical composer.
 */
namespace FXCore
{
    public class SubScriptView : ScriptView
    {
        /// <summary>
        /// A null composer argument falls back to the subscript composer; the vmodel overload needs
        /// a non-null model for its pane.
        /// </summary>
        public SubScriptView(ViewPane vpane, ViewModel vmodel = null, Composer composer = null) : base(vpane, vmodel, composer != null ? composer : SubScriptComposer.scriptComposer) { }

        public SubScriptView(ViewModel vmodel) : this(vmodel.viewPane, vmodel, null) { }

        /// <summary>
        /// Same children as a normal subscript view, but stacked by the vertical composer and
        /// aligned on the body's centerline, which requires a body.
        /// </summary>
        public static SubScriptView vertical(ViewPane vpane)
        {
            return new SubScriptView(vpane, null, VerticalScriptComposer.scriptComposer);
        }

        public static SubScriptView vertical(ViewModel vmodel)
        {
            return new SubScriptView(vmodel.viewPane, vmodel, VerticalScriptComposer.scriptComposer);
        }
    }

    public class SuperScriptView : ScriptView
    {
        public SuperScriptView(ViewPane vpane, ViewModel vmodel = null, Composer composer = null) : base(vpane, vmodel, composer != null ? composer : SuperScriptComposer.scriptComposer) { }

        public SuperScriptView(ViewModel vmodel) : this(vmodel.viewPane, vmodel, null) { }

        public static SuperScriptView vertical(ViewPane vpane)
        {
            return new SuperScriptView(vpane, null, VerticalScriptComposer.scriptComposer);
        }

        public static SuperScriptView vertical(ViewModel vmodel)
        {
            return new SuperScriptView(vmodel.viewPane, vmodel, VerticalScriptComposer.scriptComposer);
        }
    }

    public class SubSuperScriptView : ScriptView
    {
        public SubSuperScriptView(ViewPane vpane, ViewModel vmodel = null, Composer composer = null) : base(vpane, vmodel, composer != null ? composer : SubSuperScriptComposer.scriptComposer) { }

        public SubSuperScriptView(ViewModel vmodel) : this(vmodel.viewPane, vmodel, null) { }

        public static SubSuperScriptView vertical(ViewPane vpane)
        {
            return new SubSuperScriptView(vpane, null, VerticalScriptComposer.scriptComposer);
        }

        public static SubSuperScriptView vertical(ViewModel vmodel)
        {
            return new SubSuperScriptView(vmodel.viewPane, vmodel, VerticalScriptComposer.scriptComposer);
        }
    }
}
