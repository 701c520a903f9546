/*
 * Creates and refreshes the display tree that mirrors displayable views, and defines the font
 * attributes and symbol tables those displays use. Displayer.createDisplay makes a target's
 * display, and updateDisplay keeps it current. On the first invalid pass, updateDisplayInitial
 * places the display and, in a play context, may hand placement to a copy or merge transition from
 * earlier drawn displays. Later passes reset only the bounds, rebuild the child list, recurse into
 * the children and apply style. Drawable reroutes display creation to a drawable subtype. Font and
 * its nested Style combine fields so that an unspecified value lets the other side's value
 * through.
 */
using System;
using System.Collections.Generic;

using CSExtension;
using Xamarin.Forms;

namespace FXCore {
    /// <summary>
    /// Base display strategy: it makes a plain container display for a target and drives the
    /// per-pass update of that target and its children. It has no instance fields, so the single
    /// defaultDisplayer can serve any number of views. Subclasses override createDisplay and
    /// updateDisplay to add content.
    /// </summary>
    public class Displayer {

        public static readonly Displayer defaultDisplayer = new Displayer();

        /// <summary>
        /// The target is ignored here: the result is an empty ContainerDisplay on the context's
        /// pane, and its children are filled in later by updateDisplay.
        /// </summary>
        public virtual Display createDisplay(Display.Context dcontext, Displayable target) {
            return new ContainerDisplay(dcontext.displayPane);
        }

        /// <summary>
        /// Requires that target.display was already created. An invalid target takes the full path:
        /// initial placement on its first pass or a bound reset afterwards, then a fresh child
        /// display list, a recursive update of each child displayable, and finally clearing of the
        /// invalid flag. A valid target only gets its bounds reset. In both cases style is applied
        /// last.
        /// </summary>
        public virtual void updateDisplay(Display.Context dcontext, Displayable target) {
            Assert.Debug(target.display != null);
            if (target.invalidDisplay) {
                if (target.display.index == 256) {
                    Assert.Break();
                }
                // initialUpdateDone is set only after updateDisplayInitial returns. So the first
                // invalid pass places the display, possibly through a transition, and every later
                // invalid pass of this target takes the plain setBound branch.
                if (!target.initialUpdateDone) {
                    updateDisplayInitial(dcontext, target);
                    target.initialUpdateDone = true;
                } else {
                    dcontext.setBound(target.display, target.displayableView.boundRect);
                }
                // The child list is installed on this display before the children are updated, so
                // each child's own update runs while its display is already in this display's
                // child list.
                List<Display> childDisplays = target.childDisplays(dcontext);
                target.display.setChildren(childDisplays);
                foreach (Displayable display in target.childDisplayables) {
                    display.updateDisplay(dcontext);
                }
                // The flag is cleared only after the whole subtree has been updated. If a child
                // update throws, this target stays invalid and is redone on the next pass.
                target.clearInvalidDisplay();
            } else {
                dcontext.setBound(target.display, target.displayableView.boundRect);
            }
            target.displayableView.applyStyle(dcontext);
        }

        /// <summary>
        /// Places a newly created display at the view's bound rectangle. Outside a play context
        /// this is a single setBound. In a play context with source views, placement may instead
        /// come from transitions off earlier drawn displays. defaultSet records whether any
        /// transition took over; if none did, the plain setBound runs at the end. A null display is
        /// only reported through Assert.DebugFalse, and nothing is placed.
        /// </summary>
        public void updateDisplayInitial(Display.Context dcontext, Displayable target) {
            if (target.display != null) {
                Display display = target.display;
                Rect boundRect = target.displayableView.boundRect;
                bool defaultSet = true;
                if (dcontext is Display.PlayContext playContext) {
                    var sourceViews = target.displayableView.sourceViews;
                    // The code handles two shapes of the pair: a single view with an empty source
                    // list (the copy case), or no single view with a non-empty list (the merge
                    // case). A pair with both a view and sources matches neither branch and falls
                    // through to the default setBound.
                    if (sourceViews.HasValue) {
                        (View unionTarget, List<View> unionSpurces) = sourceViews.Value;
                        if (unionSpurces.IsEmpty()) {
                            Assert.Debug(unionTarget != null);
                            Display srcDisplay = unionTarget.display;
                            // Only a source display that exists and has already been drawn can be
                            // copied from; otherwise the new display is placed by the default
                            // setBound.
                            if (srcDisplay != null && srcDisplay.drawn) {
                                // addCopyTransition reports whether it took over placement. When
                                // it returns false, defaultSet stays true and the bound is still
                                // set below.
                                if (playContext.addCopyTransition(display, boundRect, srcDisplay)) { // case  merge = false 
                                    defaultSet = false;
                                }
                            }
                        } else if (unionTarget == null) { // case  merge = true
                            // In the merge case the bound is set up front, and each drawn source
                            // display then gets its own merge transition into this display.
                            // Example: with two sources, one drawn and one not, one merge
                            // transition is added and defaultSet turns false, so the final
                            // setBound is skipped. With no drawn source, setBound runs a second
                            // time at the end.
                            playContext.setBound(display, boundRect);  // target is new view 
                            foreach (View sourceView in unionSpurces) {
                                Display srcDisplay = sourceView.display;
                                if (srcDisplay != null && srcDisplay.drawn) {
                                    playContext.addMergeTransition(display, srcDisplay);
                                    defaultSet = false;
                                }
                            }
                        }
                    }
                }
                if (defaultSet) {
                    dcontext.setBound(display, boundRect);
                }
            } else {
                Assert.DebugFalse();
            }
        }

    }


    /// <summary>
    /// Base for displayers whose display draws its own content. createDisplay forwards to
    /// createDrawableDisplay, so subclasses supply a DrawableDisplay while the update path stays
    /// that of Displayer.
    /// </summary>
    public class Drawable : Displayer {

        public override Display createDisplay(Display.Context dcontext, Displayable target) {
            return createDrawableDisplay(dcontext, target);
        }

        /// <summary>
        /// Subclasses must override this. The base body fails Assert.AbstractMethod and then
        /// returns a DrawableDisplay at default(Position) on the context's pane.
        /// </summary>
        public virtual DrawableDisplay createDrawableDisplay(Display.Context dcontext, Displayable target) {
            Assert.AbstractMethod();
            return new DrawableDisplay(dcontext.displayPane, default(Position));
        }

    }

    
    /// <summary>
    /// Bundles a Style with the font enums, size rules and symbol tables used when drawing text and
    /// math glyphs. Apart from the constructor, style and the properties read from it, every member
    /// is static.
    /// </summary>
    public struct Font {

        /// <summary>
        /// The unspecified member of TypeFace and of TypeStyle marks that field as not set. add and
        /// Style's + keep the left value when the right one is unspecified, and isExplicit is false
        /// while either field is unspecified.
        /// </summary>
        public enum TypeFace {
            unspecifiedFace,
            textWithSerif,
            textNonSerif,
            textStroke,
            textSymbol,
            expressionSerif,
            expressionNonSerif,
            icon
        };

        public enum TypeStyle {
            unspecifiedStyle,
            normal,
            italic,
            bold,
            boldItalic
        };

        public enum TypeSize {
            typeSizePixel,
            normalTypeSize,
            problemTextTypeSize,
            solutionTypeSize,
            editorTypeSize,
            canvasTypeSize
        };

        /// <summary>
        /// symbolF is pinned to 1, and the following members count up from it, reaching 44 at
        /// symbolAbsRight. symbolNone is pinned to 45, so inserting a member before it would give
        /// two names the same value. The members from dingBatsCdot on continue from 46.
        /// </summary>
        public enum Symbol {
            symbolUndefined = 0,
            symbolF = 1,
            symbolPlus,
            symbolMinus,
            symbolMultiply,
            symbolDivide,
            symbolIntegral,
            symbolIntegralTop,
            symbolIntegralBottom,
            symbolComma,
            symbolDot,
            symbolCdot,
            symbolOpenBullet,
            symbolPrime,
            symbolDoublePrime,
            symbolEqual,
            symbolNotEqual,
            symbolLess,
            symbolLessEqual,
            symbolGreater,
            symbolGreaterEqual,
            symbolEquivDeriveTo,
            symbolApproximate,
            symbolApproach,
            symbolDeriveTo,
            symbolDeriveFrom,
            symbolEquivalent,
            symbolAlpha,
            symbolBeta,
            symbolGamma,
            symbolDelta,
            symbolEpsilon,
            symbolTheta,
            symbolPhi,
            symbolOmega,
            symbolPi,
            symbolLambda,
            symbolMu,
            symbolNu,
            symbolRho,
            symbolPlusminus,
            symbolEmptySet,
            symbolInfinity,
            symbolAbsLeft,
            symbolAbsRight,
            symbolNone = 45,
            dingBatsCdot,
            dingBatsPencil,
            dingBatsPencilLowerRight,
            dingBatsNewLine,
            dingBatsStar,
            dingBatsRoundArrow,
            bullet,
            smallSquare,
            thickBox,
            rightHeadTriangle,
            hollowBox,
            hollowRoundBox,
            hollowBoxContainBox,
            filledMediumBox,
            hollowMediumBox,
            filledMediumSmallBox,
            hollowMediumSmallBox,
            filledSmallBox,
            hollowSmallBox
        };

        /// <summary>
        /// Overlay rule: the right face wins unless it is unspecified. Example: add(textWithSerif,
        /// unspecifiedFace) is textWithSerif, while add(textWithSerif, icon) is icon.
        /// </summary>
        public static TypeFace @add(TypeFace left, TypeFace right) {
            return right == TypeFace.unspecifiedFace ? left : right;
        }

        /// <summary>
        /// Same overlay rule for styles: add(bold, unspecifiedStyle) is bold, and add(bold, italic)
        /// is italic.
        /// </summary>
        public static TypeStyle @add(TypeStyle left, TypeStyle right) {
            return right == TypeStyle.unspecifiedStyle ? left : right;
        }

        public const double centerlineSizeRatio = 0.6;
        public const double centerlineBottomSizeRatio = 0.4;
        public const double emptyWidthRatio = 0.2;

        public readonly Style style;

        /// <summary>
        /// Turns a size kind plus fsize into an absolute size. For typeSizePixel, fsize is already
        /// absolute, and any negative value collapses to -1. Every other kind adds fsize to its own
        /// base, so fsize acts as an offset. Example: normalTypeSize with fsize 2 gives 22 + 2 =
        /// 24, and canvasTypeSize with fsize -2 gives 14 - 2 = 12. An unknown kind fails
        /// Assert.False and yields -1.
        /// </summary>
        public static int measure(TypeSize typeSize, int fsize) {
            switch (typeSize) {
                case TypeSize.typeSizePixel:
                    return fsize < 0 ? -1 : fsize;
                case TypeSize.normalTypeSize:
                    return 22 + fsize;
                case TypeSize.problemTextTypeSize:
                    return 22 + fsize;
                case TypeSize.solutionTypeSize:
                    return 24 + fsize;
                case TypeSize.editorTypeSize:
                    return 24 + fsize;
                case TypeSize.canvasTypeSize:
                    return 14 + fsize; 
                default:
                    Assert.False();
                    return -1;
            }
        }

        public Font(Style style) {
            this.style = style;
        }

        /// <summary>
        /// Both properties read style.typeSize: size widens it to double for geometry, and typeSize
        /// keeps the int. With the Style constructor's default size, both give -1.
        /// </summary>
        public double size { get { return style.typeSize;  } }
        public int typeSize { get { return style.typeSize; } }

        /// <summary>
        /// Example: a size of 20 gives a centerline of 0.6 * 20 = 12.
        /// </summary>
        public double centerline { get { return centerlineSizeRatio * size; } }

        /// <summary>
        /// Expects a fully explicit style, with face, style and a positive size all set. The
        /// assertion checks this, and the style is then wrapped unchanged.
        /// </summary>
        public static Font apply(Style style) {
            Assert.Debug(style.isExplicit);
            return new Font(style);
        }

        /// <summary>
        /// Maps an integer code to a Symbol. Only the listed codes match. Every other code returns
        /// null without any assertion, so callers must handle null.
        /// </summary>
        public static Symbol? symbolApply(int code) {
            switch (code) {
                case 14:
                    return Symbol.symbolPlus;
                case 177:
                    return Symbol.symbolMinus;
                case 238:
                    return Symbol.symbolMultiply;
                case 183:
                    return Symbol.symbolDivide;
                case 17:
                    return Symbol.symbolDot;
                case 194:
                    return Symbol.symbolCdot;
                case 302:
                    return Symbol.symbolAlpha;
                case 533:
                    return Symbol.symbolBeta;
                case 534:
                    return Symbol.symbolGamma;
                case 303:
                    return Symbol.symbolDelta;
                case 304:
                    return Symbol.symbolEpsilon;
                case 537:
                    return Symbol.symbolTheta;
                case 307:
                    return Symbol.symbolPhi;
                case 550:
                    return Symbol.symbolOmega;
                case 155:
                    return Symbol.symbolPi;
                case 540:
                    return Symbol.symbolLambda;
                case 541:
                    return Symbol.symbolMu;
                case 542:
                    return Symbol.symbolNu;
                case 545:
                    return Symbol.symbolRho;
                case 147:
                    return Symbol.symbolPlusminus;
                case 145:
                    return Symbol.symbolEmptySet;
                case 146:
                    return Symbol.symbolInfinity;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Renders a symbol as a one-character string by casting its Unicode value to Int16 and
        /// then to a char. A symbol with no Unicode value, such as symbolNone, gives the empty
        /// string.
        /// </summary>
        public static string ToString(Symbol symbol) {
            if (unicode(symbol) is Unicode code) {
                return Convert.ToChar((Int16)code).ToString();
            } else { return ""; }
        }



        /// <summary>
        /// Glyph table for drawing. symbolNone returns null with no assertion, while a value
        /// outside the listed cases asserts and also returns null. Some symbols share a glyph; for
        /// example, symbolApproach and symbolDeriveTo both give arrow_right.
        /// </summary>
        public static Unicode? unicode(Symbol symbol) {
            switch (symbol) {
                case Symbol.symbolUndefined: 
                    return Unicode.undefined;
                case Symbol.symbolF:
                    return Unicode.f;
                case Symbol.symbolPlus:
                    return Unicode.plus;
                case Symbol.symbolMinus:
                    return Unicode.minus;
                case Symbol.symbolMultiply:
                    return Unicode.multiply;
                case Symbol.symbolDivide:
                    return Unicode.divide;
                case Symbol.symbolIntegral:
                    return Unicode.integral;
                case Symbol.symbolIntegralTop:
                    return Unicode.integralTop;
                case Symbol.symbolIntegralBottom:
                    return Unicode.integralBottom;
                case Symbol.symbolComma:
                    return Unicode.comma;
                case Symbol.symbolDot:
                    return Unicode.dot;
                case Symbol.symbolCdot:
                    return Unicode.cdot;
                case Symbol.symbolOpenBullet:
                    return Unicode.openBullet;
                case Symbol.symbolPrime:
                    return Unicode.prime;
                case Symbol.symbolDoublePrime:
                    return Unicode.double_prime;
                case Symbol.symbolEqual:
                    return Unicode.equal;
                case Symbol.symbolNotEqual:
                    return Unicode.not_equal;
                case Symbol.symbolLess:
                    return Unicode.less;
                case Symbol.symbolLessEqual:
                    return Unicode.less_equal;
                case Symbol.symbolGreater:
                    return Unicode.greater;
                case Symbol.symbolGreaterEqual:
                    return Unicode.greater_equal;
                case Symbol.symbolEquivDeriveTo:
                    return Unicode.eqivDeriveTo;
                case Symbol.symbolApproximate:
                    return Unicode.approximate_equal;
                case Symbol.symbolApproach:
                    return Unicode.arrow_right;
                case Symbol.symbolDeriveTo:
                    return Unicode.arrow_right;
                case Symbol.symbolDeriveFrom:
                    return Unicode.arrow_left;
                case Symbol.symbolEquivalent:
                    return Unicode.arrow_left_right; 
                case Symbol.symbolAlpha:
                    return Unicode.alpha;
                case Symbol.symbolBeta:
                    return Unicode.beta;
                case Symbol.symbolGamma:
                    return Unicode.gamma;
                case Symbol.symbolDelta:
                    return Unicode.delta;
                case Symbol.symbolEpsilon:
                    return Unicode.epsilon;
                case Symbol.symbolTheta:
                    return Unicode.theta;
                case Symbol.symbolPhi:
                    return Unicode.phi;
                case Symbol.symbolOmega:
                    return Unicode.omega;
                case Symbol.symbolPi:
                    return Unicode.pi;
                case Symbol.symbolLambda:
                    return Unicode.lamda;
                case Symbol.symbolMu:
                    return Unicode.mu;
                case Symbol.symbolNu:
                    return Unicode.nu;
                case Symbol.symbolRho:
                    return Unicode.rho;
                case Symbol.symbolPlusminus:
                    return Unicode.plus_minus;
                case Symbol.symbolEmptySet:
                    return Unicode.empty_set;
                case Symbol.symbolInfinity:
                    return Unicode.infinity;
                case Symbol.symbolAbsLeft:
                    return Unicode.absLeft;
                case Symbol.symbolAbsRight:
                    return Unicode.absRight;
                case Symbol.dingBatsCdot:
                    return Unicode.dingBatsCdot;
                case Symbol.dingBatsPencil:
                    return Unicode.dingBatsPencil;
                case Symbol.dingBatsPencilLowerRight:
                    return Unicode.dingBatsPencilLowerRight;
                case Symbol.dingBatsNewLine:
                    return Unicode.dingBatsNewLine;
                case Symbol.dingBatsStar:
                    return Unicode.dingBatsStar;
                case Symbol.dingBatsRoundArrow:
                    return Unicode.eqivDeriveTo;
                case Symbol.bullet:
                    return Unicode.bullet;
                case Symbol.smallSquare:
                    return Unicode.smallSquare;
                case Symbol.thickBox:
                    return Unicode.thickBox;
                case Symbol.rightHeadTriangle:
                    return Unicode.rightHeadTriangle;
                case Symbol.hollowBox:
                    return Unicode.hollowBox;
                case Symbol.hollowRoundBox:
                    return Unicode.hollowRoundBox;
                case Symbol.hollowBoxContainBox:
                    return Unicode.hollowBoxContainBox;
                case Symbol.filledMediumBox:
                    return Unicode.filledMediumBox;
                case Symbol.hollowMediumBox:
                    return Unicode.hollowMediumBox;
                case Symbol.filledMediumSmallBox:
                    return Unicode.thickBox;
                case Symbol.hollowMediumSmallBox:
                    return Unicode.hollowMediumSmallBox;
                case Symbol.filledSmallBox:
                    return Unicode.smallSquare;
                case Symbol.hollowSmallBox:
                    return Unicode.hollowSmallBox; 
                case Symbol.symbolNone:
                    return null;
                default:
                    Assert.DebugFalse();
                    return null;
            }
        }

        /// <summary>
        /// Maps a symbol to the input key that produces it. The following assert and return null:
        /// symbolUndefined, symbolIntegralTop, symbolIntegralBottom, symbolEquivDeriveTo,
        /// symbolDeriveTo, symbolDeriveFrom, symbolEquivalent, symbolPlusminus, symbolEmptySet,
        /// symbolNone, and every dingbat or box member, which reach default. Callers therefore get
        /// null for any symbol not listed with a key.
        /// </summary>
        public static TokenKey key(Symbol symbol) {
            switch (symbol) {
                case Symbol.symbolUndefined:
                    Assert.DebugFalse();
                    return null;
                case Symbol.symbolF:
                    return FXCore.AlphabetKey.make('f');
                case Symbol.symbolPlus:
                    return MathKey.PlusKey;
                case Symbol.symbolMinus:
                    return MathKey.MinusKey;
                case Symbol.symbolMultiply:
                    return MathKey.MultiplyKey;
                case Symbol.symbolDivide:
                    return MathKey.DivideKey;
                case Symbol.symbolIntegral:
                    return MathKey.IntegralKey;
                case Symbol.symbolIntegralTop:
                    Assert.DebugFalse();
                    return null;
                case Symbol.symbolIntegralBottom:
                    Assert.DebugFalse();
                    return null;
                case Symbol.symbolComma:
                    return PunctuatioKey.CommaKey;
                case Symbol.symbolDot:
                    return PunctuatioKey.DotKey;
                case Symbol.symbolCdot:
                    return PunctuatioKey.CDotKey;
                case Symbol.symbolOpenBullet:
                    return MathKey.FunctionComposeKey;
                case Symbol.symbolPrime:
                    return Key.prime;
                case Symbol.symbolDoublePrime:
                    return Key.doublePrime;
                case Symbol.symbolEqual:
                    return MathKey.EqualKey;
                case Symbol.symbolNotEqual:
                    return MathKey.NotEqualKey;
                case Symbol.symbolLess:
                    return MathKey.LessThanKey;
                case Symbol.symbolLessEqual:
                    return MathKey.LessThanEqualKey;
                case Symbol.symbolGreater:
                    return MathKey.GreaterThanKey;
                case Symbol.symbolGreaterEqual:
                    return MathKey.GreaterThanEqualKey;
                case Symbol.symbolEquivDeriveTo:
                    Assert.DebugFalse();
                    return null;
                case Symbol.symbolApproximate:
                    return MathKey.ApproximateKey;
                case Symbol.symbolApproach:
                    return MathKey.ApproachKey;
                case Symbol.symbolDeriveTo:
                    Assert.DebugFalse();
                    return null;
                case Symbol.symbolDeriveFrom:
                    Assert.DebugFalse();

                    return null;
                case Symbol.symbolEquivalent:
                    Assert.DebugFalse();
                    return null;
                case Symbol.symbolAlpha:
                    return Key.alpha;
                case Symbol.symbolBeta:
                    return Key.beta;
                case Symbol.symbolGamma:
                    return Key.gamma;
                case Symbol.symbolDelta:
                    return Key.delta;
                case Symbol.symbolEpsilon:
                    return Key.epsilon;
                case Symbol.symbolTheta:
                    return Key.theta;
                case Symbol.symbolPhi:
                    return Key.phi;
                case Symbol.symbolOmega:
                    return Key.omega;
                case Symbol.symbolPi:
                    return Key.pi;
                case Symbol.symbolLambda:
                    return Key.lambda;
                case Symbol.symbolMu:
                    return Key.mu;
                case Symbol.symbolNu:
                    return Key.nu;
                case Symbol.symbolRho:
                    return Key.rho;
                case Symbol.symbolPlusminus:
                    Assert.DebugFalse();
                    return null;
                case Symbol.symbolEmptySet:
                    Assert.DebugFalse();
                    return null;
                case Symbol.symbolInfinity:
                    return Key.infinity;
                case Symbol.symbolAbsLeft:
                    return Key.absLeft;
                case Symbol.symbolAbsRight:
                    return Key.absRight;
                case Symbol.symbolNone:
                    Assert.DebugFalse();
                    return null;
                default:
                    Assert.DebugFalse();
                    return null;
            }
        }

        /// <summary>
        /// Exactly six symbols count as operators. symbolOpenBullet is among them, and it is also
        /// the symbol that key() maps to the function-compose key.
        /// </summary>
        public static bool isOperatorSymbol(Symbol symbol) {
            switch (symbol) {
                case Symbol.symbolPlus:
                case Symbol.symbolMinus:
                case Symbol.symbolMultiply:
                case Symbol.symbolDivide:
                case Symbol.symbolCdot:
                case Symbol.symbolOpenBullet:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Relators are the comparison symbols plus symbolApproach, symbolDeriveTo,
        /// symbolDeriveFrom and symbolEquivalent; symbolEquivDeriveTo is not in this set. This list
        /// shares no member with the operator list, so a symbol is at most one of the two.
        /// </summary>
        public static bool isRelatorSymbol(Symbol symbol) {
            switch (symbol) {
            case Symbol.symbolEqual:
            case Symbol.symbolNotEqual:
            case Symbol.symbolLess:
            case Symbol.symbolLessEqual:
            case Symbol.symbolGreater:
            case Symbol.symbolGreaterEqual:
            case Symbol.symbolApproximate:
            case Symbol.symbolApproach:
            case Symbol.symbolDeriveTo:
            case Symbol.symbolDeriveFrom:
            case Symbol.symbolEquivalent:
                return true;
            default:
                return false;
            }
        }

        /// <summary>
        /// Codes 16 to 21 map in order to the six dingbat symbols from dingBatsCdot to
        /// dingBatsRoundArrow. Any other code asserts and returns null.
        /// </summary>
        public static Symbol? buildDecoratorSymbol(int mark) {
            switch (mark) {
                case 16:
                    return Symbol.dingBatsCdot;
                case 17:
                    return Symbol.dingBatsPencil;
                case 18:
                    return Symbol.dingBatsPencilLowerRight;
                case 19:
                    return Symbol.dingBatsNewLine;
                case 20:
                    return Symbol.dingBatsStar;
                case 21:
                    return Symbol.dingBatsRoundArrow;
                default:
                    Assert.DebugFalse();
                    return null;
            }
        }

        /// <summary>
        /// Font attributes where any field may be left unset: an unspecified face or style, or a
        /// size of zero or less. Styles combine with +, the right side overriding only the fields
        /// it sets. They compare equal when face and style match and the sizes either match or are
        /// both unset.
        /// </summary>
        public struct Style : IEquatable<Style> {
            public const double nestingFontSizeRatio = 0.6;

            public readonly TypeFace typeFace;
            public readonly TypeStyle typeStyle;
            public readonly int typeSize;

            public static Style italic() { return new Style(FXCore.Font.TypeFace.unspecifiedFace, FXCore.Font.TypeStyle.italic); }
            public static Style bold() { return new Style(FXCore.Font.TypeFace.unspecifiedFace, FXCore.Font.TypeStyle.bold); }
            public static Style boldItalic() { return new Style(FXCore.Font.TypeFace.unspecifiedFace, FXCore.Font.TypeStyle.boldItalic); }
            /// <summary>
            /// Builds a size-only style that leaves face and style unspecified, so adding it onto
            /// another style changes only the size.
            /// </summary>
            public static Style typeSizeOf(int tsize) {
                Assert.Debug(tsize > 0);
                return new Style(FXCore.Font.TypeFace.unspecifiedFace, FXCore.Font.TypeStyle.unspecifiedStyle, tsize);
            }

            public Style(TypeFace typeFace = FXCore.Font.TypeFace.unspecifiedFace, TypeStyle typeStyle = FXCore.Font.TypeStyle.unspecifiedStyle, int typeSize = -1) {
                Assert.Debug(typeSize < 1000);  // Pixel type size only for here
                this.typeFace = typeFace;
                this.typeStyle = typeStyle;
                this.typeSize = typeSize;
            }

            /// <summary>
            /// True only when all three fields are set, so a style from italic() or typeSizeOf
            /// alone is never explicit.
            /// </summary>
            public bool isExplicit { get { return typeFace != TypeFace.unspecifiedFace &&  typeStyle != TypeStyle.unspecifiedStyle && typeSize > 0; } }

            /// <summary>
            /// The cast truncates the converted size toward zero; a converted value of 22.7 becomes
            /// 22.
            /// </summary>
            public Style convertToDevicePixelUnit() {
                return new Style(typeFace, typeStyle, (int)Measure.converToDevicePixelUnit(typeSize));
            }

            public override bool Equals(object obj) { return obj is Style && Equals((Style)obj); }
            public bool Equals(Style that) { return this == that; }
            /// <summary>
            /// typeSize is left out of the hash because == treats any two sizes of zero or less as
            /// equal. Hashing -1 and 0 differently would break the rule that equal values hash
            /// alike.
            /// </summary>
            public override int GetHashCode() { return typeFace.GetHashCode() ^ typeStyle.GetHashCode();  }

            public static bool operator== (Style left, Style right) {
                return left.typeFace == right.typeFace && left.typeStyle == right.typeStyle &&
                    (((left.typeSize <= 0) && (right.typeSize <= 0)) || left.typeSize == right.typeSize);  // right.typeSize must be same one during editing
            }
            public static bool operator!= (Style left, Style right) { return !(left == right);}

            /// <summary>
            /// Per-field overlay where the right side wins when set. Example: (textWithSerif, bold,
            /// 22) + italic() gives (textWithSerif, italic, 22), since italic() leaves the face
            /// unspecified and the size at -1.
            /// </summary>
            public static Style operator+ (Style left, Style right) {
                return new Style(FXCore.Font.@add(left.typeFace, right.typeFace), FXCore.Font.@add(left.typeStyle, right.typeStyle), right.typeSize <= 0 ? left.typeSize : right.typeSize);
            }
        }

    }

}
