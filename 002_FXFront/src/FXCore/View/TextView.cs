/*
 * TextView shows a fixed string as a single text item; the text it lays out and the text it draws
 * are both the stored string. TextFlowView shows flowing text. It passes the text through
 * Text.trimNewLine, collapses repeated spaces, and splits the result into words for its line
 * composer. It also keeps the per-line text elements that the composer hands back. Once line
 * layout exists, its displays are built from those elements; otherwise one TextDisplay holds the
 * whole text. The '@' character marks a word break during splitting and is removed from the drawn
 * and measured text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSExtension;

namespace FXCore
{
    //
    // TextView
    //

    public class TextView : View
    {
        public readonly string text;
        public readonly bool trimBaseline;

        public TextView(ViewModel vmodel, String text, bool trimBaseline) :
			base (vmodel.viewPane, vmodel, __TextComposer.instance, null, __textDrawable, null) 
        {
            if (text == "Graph")
            {
                Assert.Break();
            }

            this.text = text;
            // trimBaseline is later reported to the layout through trimBaselineBottom.
            this.trimBaseline = trimBaseline;
        }

		public TextView(ViewModel vmodel, String text, 
                        Margin.Spec? margin = null, 
			                  Padding.Spec? padding = null, 
                        bool trimBaseline = false) :
			this(vmodel, text, trimBaseline)
        {
            // Margin and padding are applied after the chained constructor, and only when
            // supplied.
            if (margin.HasValue)
            {
                measureSpec.margin = margin.Value;
            }
            if (padding.HasValue)
            {
                measureSpec.padding = padding.Value;
            }
        }

        private class __TextComposer : TextViewComposer
        {
            override public bool trimBaselineBottom(Layoutable target)
            {
                if (target.source is TextView)
                    return (target.source as TextView).trimBaseline;
                Assert.DebugFalse();
                return false;
            }
            override public string composerText(Layoutable target)
            {
                if (target.source is TextView)
                    return (target.source as TextView).text;
                Assert.DebugFalse();
                return "";
            }

            // Singleton
            public static __TextComposer instance { get { return __instance.Value; } }
            /// <summary>
            /// Created on first access. The base constructor reads the instance, so the first
            /// TextView built triggers its creation.
            /// </summary>
            static readonly Lazy<__TextComposer> __instance = new Lazy<__TextComposer>(() => new __TextComposer());
        }

        static readonly __TextDrawable __textDrawable = new __TextDrawable();

        private class __TextDrawable : TextDrawable
        {
            public override string drawableText(Displayable target)
            {
                if (target is TextView)
                    return (target as TextView).text;
                Assert.DebugFalse();
                return "";
            }
        }
    }

    //
    // TextFlowView
    //

    public class TextFlowView : View
    {
        public readonly string text;
        
        string __drawableText = null;
        public string drawableText
        {
            // The text is readonly, so the result is computed once and cached. For example, "a@b"
            // becomes "ab".
            get
            {
                if (__drawableText == null)
                {
                    List<Char> results = new List<Char>(); 
                    foreach (var c in text.ToCharArray())
                    {
                        // discard the type-flow gesture character which is not supposed to be displayed
                        if (c == '@') continue;
                        results.Add(c);
                    }
                    __drawableText = new String(results.ToArray());
                }
                return __drawableText;
            }
        }

        public TextFlowView(ViewModel vmodel, String text) :
			base (vmodel.viewPane, vmodel, __textComposer, __textLineComposer, __displayer, null) 
        {
            this.text = Text.trimNewLine(text, true);
        }

        //
        // Text processing utilities 
        //

        string trimSpace(string str)
        {
            // Collapses each run of spaces to one space. For example, "a   b" becomes "a b".
            // lastChar starts as a non-space, so a single leading space is kept.
            List<Char> results = new List<Char>();
            Char lastChar = 'a';
            foreach (var c in str.ToCharArray())
            {
                if (c != ' ' || lastChar != ' ')
                {
                    results.Add(c);
                }
                lastChar = c;
            }
            return new String(results.ToArray());
        }

        //
        // scanString -> (String, String)?
        // 
        // String = <word> <nonbreak-space>? ->word
        // words: first word with an immediate following extra-char is connected to preceding word.
        //
        // e.g.
        // "apple" -> ("apple", "")
        // "apple $\n$ banana" -> ("apple ", banana")
        // "$\n$ banana orange" -> ("", "banana orange")
        //
        (string, string)? __scanString(string str)
        {
            // Takes one word from the front of the string. A space that follows word content is
            // kept at the end of the word and stops the scan. A '@' after word content also stops
            // the scan, while leading '@'s are skipped. Each '@' seen is counted in extraCount, so
            // the rest starts after every character consumed. For example, "ab cd" gives ("ab ",
            // "cd"), and "@ab@cd" gives ("ab", Substring(2 + 2) = "cd"). A string of only '@'s
            // gives an empty word with an empty rest.
            if (str != "")
            {
                var word = new List<Char>();
                int extraCount = 0;
                foreach (var c in str.ToCharArray())
                {
                    if (c == '@')
                    {
                        extraCount++;
                        if (word.NonEmpty()) break;
                        continue; // first empty xchars are discared 
                    }

                    if (c != ' ' || word.IsEmpty())
                    {
                        word.Add(c);
                    }
                    else
                    {
                        word.Add(c);
                        break;
                    }
                }
                // The offset adds the '@' count to the word length because '@'s are consumed but
                // never stored in the word.
                return (new String(word.ToArray()), str.Substring(word.Count + extraCount));
            }
            else return null;
        }

        //
        // Words
        //
        List<string> __words = null;
        public List<String> words 
        {
            get
            {
                // The words are built once, on first read. The string is scanned repeatedly until
                // the rest is empty and __scanString returns null. For example, "ab cd" gives ["ab
                // ", "cd"].
                if (__words == null)
                {
                    __words = new List<String>();
                    var str = trimSpace(text);
                    var wordScan = __scanString(str);
                    while(wordScan.HasValue)
                    {
                        var (word, restString) = wordScan.Value;
                        __words.Add(word);
                        str = restString;
                        wordScan = __scanString(str);
                    }
                }
                return __words;
            }
        }

        //
        // Line Text Elements
        //
        List<LineLayout.TextElement> __textElements = null; 

        /// <summary>
        /// A TextDisplay is created for each element only once and reused on later calls. The
        /// layoutable's font must be set by then. The list stays empty until line layout has
        /// produced both the info and the elements.
        /// </summary>
        override public List<Display> childDisplays(Display.Context dcontext) 
        {
            if (lineLayoutInfo != null && __textElements != null)
            {
                foreach (var te in __textElements)
                {
                    if (te.textDisplay == null)
                    {
                        te.textDisplay = new TextDisplay(dcontext.displayPane, te.text, layoutable.font.Value, textColor);
                    }
                }
                return __textElements.Map<LineLayout.TextElement, Display>(te => te.textDisplay);
            }
            else 
            {
                return new List<Display>(); 
            }
        }

        static readonly __TextComposer __textComposer = new __TextComposer(); 
        static readonly __TextLineComposer __textLineComposer = new __TextLineComposer(); 
        static readonly __Displayer __displayer = new __Displayer(); 

        class __TextComposer : TextComposer
        {
            override public string composerText(Layoutable target)
            {
                if (target.source is TextFlowView)
                {
                    // Measures the drawable text, so '@' characters take no space in layout.
                    return (target.source as TextFlowView).drawableText;
                }
                Assert.DebugFalse();
                return "";
            }

            public __TextComposer() : base (false) { }
        }

        class __TextLineComposer : TextLineComposer 
        {
            public override List<String> words(Layoutable target) 
            {
                if (target.source is TextFlowView)
                {
                    return (target.source as TextFlowView).words;
                }
                Assert.DebugFalse();
                return null;
            }

            public override List<LineLayout.TextElement> textElements(Layoutable target)
            {
                if (target.source is TextFlowView)
                {
                    return (target.source as TextFlowView).__textElements;
                }
                Assert.DebugFalse();
                return null;
            }

            /// <summary>
            /// The composer stores its line split on the view itself. childDisplays and the
            /// displayer's updateDisplay read it back from there.
            /// </summary>
            public override void setTextElements(Layoutable target, List<LineLayout.TextElement> textElements)
            {
                if (target.source is TextFlowView)
                {
                    (target.source as TextFlowView).__textElements = textElements;
                    return ;
                }
                Assert.DebugFalse();
            }
        }

        class __Displayer : Displayer
        {
            public override Display createDisplay(Display.Context dcontext, Displayable target)
            {
                if (target is TextFlowView)
                {
                    var tview = target as TextFlowView; 
                    // Without line layout, or with no elements, the whole text goes into one
                    // TextDisplay. Otherwise an empty container is created, and its children come
                    // from childDisplays.
                    if (tview.lineLayoutInfo == null || tview.__textElements == null || tview.__textElements.IsEmpty())
                    {
                        return new TextDisplay(dcontext.displayPane, tview.drawableText, tview.layoutable.font.Value, tview.textColor);
                    }
                    else 
                    {
                        return new ContainerDisplay(dcontext.displayPane);
                    }
                }
                Assert.DebugFalse();
                return null;
            }

            public override void updateDisplay(Display.Context dcontext, Displayable target)
            {
                if (target is TextFlowView)
                {
                    var tview = target as TextFlowView; 
                    LineLayout.Info linfo = tview.lineLayoutInfo;
                    List<LineLayout.TextElement> textElements = tview.__textElements; 
                    if (linfo != null && textElements != null)
                    {
                        Assert.Debug(tview.display != null);
                        // The container gets the view's bounds first, and each element is then
                        // placed relative to it.
                        dcontext.setBound(tview.display, tview.boundRect);
                        var lineContainer = linfo.lineContainer;
                        var linePosition = linfo.position; // layout动作应该产生Rect, 不必再读setup产生的boundRect

                        foreach (var te in textElements)
                        {
                            var td = te.textDisplay; 
                            if (td != null)
                            {
                                Assert.Debug(tview.display.hasChild(td));
                                // An element's position inside the line container, minus the
                                // line's own position, gives its offset. For example, an element
                                // at (120, 40) in a line at (100, 40) is placed at (20, 0).
                                var textPosition = lineContainer.layoutable.positionOf(te.layoutable) - linePosition;
                                dcontext.setBound(td, new Rect(textPosition, te.layoutable.size));
                            }
                            else Assert.DebugFalse();
                        }
                        tview.applyStyle(dcontext);
                    }
                    else
                    {
                        // Without line layout the base behaviour positions the single TextDisplay.
                        base.updateDisplay(dcontext, target);
                    }
                    return;
                }
                Assert.DebugFalse();
            }
        }
    }
} // namespace FXCore
