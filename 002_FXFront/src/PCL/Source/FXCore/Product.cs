/*
 * Loads a product specification from JSON once, on first use of the static class, and exposes it
 * both as the deserialized object graph and as derived values such as the theme color, scaled font
 * sizes and keyboard lookups. The static constructor reads Platform.resources.productInfoStream
 * and deserializes it into Data with Json.NET, where each attributed class maps snake_case JSON
 * names onto its properties. It then computes themeColor and the scaled font sizes from that data.
 * Values that differ between phone and tablet are held in DataPerDevice and resolved with
 * Device.isPhone. Keyboard entries name keys with the KeyCode enum, and keyForKeycode turns them
 * into Key objects through keyCodeTable, with null standing for an empty slot or a code with no
 * key.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using CSExtension;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;


namespace FXCore
{
    public static class Product
    {
        //----+----+----+-----+----+----+----+----+
        public class DataPerDevice<T>
        {
            /// <summary>
            /// Both branches come from JSON, so one file can describe both form factors; value
            /// picks one at read time.
            /// </summary>
            public T phone { get; set; }
            public T tablet { get; set; }

            /// <summary>
            /// Evaluates Device.isPhone on every read instead of caching, returning phone when it
            /// is true and tablet otherwise; it has no setter, so only phone and tablet are filled
            /// from JSON.
            /// </summary>
            public T value
            {
                get
                {
                    if (Device.isPhone)
                        return phone;
                    else
                        return tablet;
                }
            }
        }

        /// <summary>
        /// Root of the product JSON; each nested section is read from the key of the same name,
        /// such as "keyboard" or "words".
        /// </summary>
        [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
        public class Data
        {
            public Info info { get; set; }
            public Style style { get; set; }
            public KeyboardInfo keyboard { get; set; }
            public IList<Word> words { get; set; }
        }

        /// <summary>
        /// Product identity, purchase and limit settings; the snake-case strategy maps each
        /// multiword property to a lower-case underscored key, so totalFreeSolutionLimit is read
        /// from "total_free_solution_limit".
        /// </summary>
        [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
        public class Info
        {
            public int productId { get; set; }
            public string name { get; set; }
            public Type type { get; set; }
            public Version version { get; set; }
            public Language language { get; set; }
            public bool prePurchased { get; set; }
            public string mainTitle { get; set; }
            public string titleForDialog { get; set; }
            public string productIdString { get; set; }
            public string paidServiceProductIdString { get; set; }
            public SolverUrl solverUrl { get; set; }
            public IList<PurchaseItemInfo> purchaseItems { get; set; }
            public string appStoreId { get; set; }
            public string versionServerUrl { get; set; }
            public string userRegisterUrl { get; set; }
            public int totalMaxFreeSolutionLimit { get; set; }
            public int totalFreeSolutionLimit { get; set; }
            public IList<int> sessionFreeSolutionLimit { get; set; }
        }

        [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
        public class Version
        {
            public int major { get; set; }
            public int minor { get; set; }
            /// <summary>
            /// Packs the version into one comparable integer: version 2.3 gives 256 * 2 + 3 = 515,
            /// which sorts above 2.2 (514) and below 3.0 (768), as long as minor stays below 256.
            /// </summary>
            public int majorMinorNumber
            {
                get { return 256 * major + minor; }
            }
        }

        [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
        public class SolverUrl
        {
            public string premium { get; set; }
            public string free { get; set; }
        }

        /// <summary>
        /// Purchase option built from PurchaseItemInfo; the constructor is protected and the
        /// subclasses in this class are private, so outside code tells the kinds apart with
        /// isOneTime and isSubscription rather than by type.
        /// </summary>
        public class PurchaseItem
        {
            public string productIdentifier { get; }
            public string description { get; }

            protected PurchaseItem(string productIdentifier, string description)
            {
                this.productIdentifier = productIdentifier;
                this.description = description;
            }

            public bool isOneTime => this is OneTime;
            public bool isSubscription => this is Subscription;
        }

        private class OneTime : PurchaseItem
        {
            public OneTime(string productIdentifier, string description)
                : base(productIdentifier, description)
            { }
        }

        private class Subscription : PurchaseItem
        {
            /// <summary>
            /// Subscription length as given by PurchaseItemInfo.months, which becomes 0 when that
            /// field is absent from the JSON.
            /// </summary>
            public int months { get; }

            public Subscription(string productIdentifier, string description, int months)
                : base(productIdentifier, description)
            {
                this.months = months;
            }
        }

        [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
        public class PurchaseItemInfo
        {
            /// <summary>
            /// With StringEnumConverter the type field is read as a string: "one-time" maps to
            /// oneTime through its EnumMember value, while subscription uses its member name
            /// unchanged.
            /// </summary>
            [JsonConverter(typeof(StringEnumConverter))]
            public enum PurchaseType
            {
                [EnumMember(Value = "one-time")] 
                oneTime,
                subscription
            }

            public PurchaseType type { get; set; }
            public string identifier { get; set; }
            public string description { get; set; }
            public int? months { get; set; }

            /// <summary>
            /// Builds a new PurchaseItem on every read from the flat JSON fields. A missing
            /// description becomes an empty string and a missing months becomes 0, so a
            /// subscription entry without months yields a zero-month subscription; months is
            /// ignored for one-time items. Any type value outside the two named cases yields null.
            /// </summary>
            public PurchaseItem purchaseItem
            {
                get
                {
                    switch (type)
                    {
                        case PurchaseType.oneTime:
                            return new OneTime(identifier, description ?? "");
                        case PurchaseType.subscription:
                            return new Subscription(identifier, description ?? "", months ?? 0);
                        default:
                            return null;
                    }
                }
            }
        }

        [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
        public class Color
        {
            public int red { get; set; }
            public int green { get; set; }
            public int blue { get; set; }

            /// <summary>
            /// Converts to the renderer's color type at full opacity; the components are passed
            /// through as read, with no clamping to the 0 to 255 range.
            /// </summary>
            public StyleSpec.Color styleSpecColor
            {
                get
                {
                    const int maxColorIntensity = 255;
                    const int maxAlpha = maxColorIntensity;

                    return new StyleSpec.Color(red, green, blue, maxAlpha);
                }
            }
        }

        [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
        public class Style
        {
            /// <summary>
            /// Base sizes from JSON; the static constructor multiplies each by fontScale to produce
            /// the matching static FontSizeR properties, and editor is the only one with separate
            /// phone and tablet values.
            /// </summary>
            [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
            public class FontSize
            {
                public double normal { get; set; }
                public double problemSet { get; set; }
                public double solutionView { get; set; }
                public double solutionViewLarge { get; set; }
                public double solutionPlay { get; set; }
                public double solutionPlayLarge { get; set; }
                public double solutionPlayXLarge { get; set; }
                public DataPerDevice<double> editor { get; set; }
                public double templateView { get; set; }
            }

            public Color themeColor { get; set; }
            public FontSize fontSize { get; set; }
            public DataPerDevice<int> fontScaleRefScreenWidth { get; set; }
        }

        [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
        public class Size
        {
            public double width { get; set; }
            public double height { get; set; }
        }

        /// <summary>
        /// JSON names for keyboard keys. Members with an EnumMember value are read and written by
        /// that string, such as "new-line" for newLine or "0" for number_0; the rest use their
        /// member name, so "sin" maps to sin.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum KeyCode
        {
            [EnumMember(Value = "abc")] 
            keyPane_abc,
            [EnumMember(Value = "ABC")] 
            keyPane_ABC,
            [EnumMember(Value = "symbols")] 
            keyPane_symbols,
            [EnumMember(Value = "functs")] 
            keyPane_functs,
            [EnumMember(Value = "main")] 
            keyPane_main,
            solve,
            backspace,
            undo,
            redo,
            dot, cdot, comma, prime,
            [EnumMember(Value = "new-line")] 
            newLine,
            [EnumMember(Value = "shift-left")] 
            shiftLeft,
            [EnumMember(Value = "shift-right")] 
            shiftRight,
            [EnumMember(Value = "open-bullet")] 
            openBullet,
            [EnumMember(Value = "double-prime")] 
            doublePrime,
            multiply, divide, plus, minus, power, fraction, sqrt,
            [EnumMember(Value = "left-parenthesis")] 
            leftParenthesis,
            [EnumMember(Value = "right-parenthesis")] 
            rightParenthesis,
            [EnumMember(Value = "abs-left")] 
            absLeft,
            [EnumMember(Value = "abs-right")] 
            absRight,
            less,
            equal,
            greater,
            [EnumMember(Value = "less-equal")] 
            lessEqual,
            [EnumMember(Value = "greater-equal")] 
            greaterEqual,
            log, ln, lim, approach, differential, dx, integral, infinity, 
            sin, cos, tan, csc, sec, cot, 
            matrix1x2, matrix1x3, 
            matrix2x1, matrix2x2, matrix2x3, 
            matrix3x1, matrix3x2, matrix3x3, 
            alpha, beta, gamma, delta, epsilon, theta, lambda, mu, nu, pi, rho, phi, omega, 
            [EnumMember(Value = "0")] 
            number_0,
            [EnumMember(Value = "1")] 
            number_1,
            [EnumMember(Value = "2")] 
            number_2,
            [EnumMember(Value = "3")] 
            number_3,
            [EnumMember(Value = "4")] 
            number_4,
            [EnumMember(Value = "5")] 
            number_5,
            [EnumMember(Value = "6")] 
            number_6,
            [EnumMember(Value = "7")] 
            number_7,
            [EnumMember(Value = "8")] 
            number_8,
            [EnumMember(Value = "9")] 
            number_9,
            a, b, c, d, e, f, g, h, i, j, k, l, m, n, o, p, q, r, s, t, u, v, w, x, y, z,
            A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        }

        /// <summary>
        /// Font choice for a key label or comment; KeyInfo falls back to math for the label and
        /// boldText for the comment when the JSON omits them.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum KeyFont
        {
            math,
            [EnumMember(Value = "regular-math")] 
            regularMath,
            text,
            [EnumMember(Value = "italic-text")] 
            italicText,
            [EnumMember(Value = "bold-text")] 
            boldText,
            [EnumMember(Value = "bold-italic-text")] 
            boldItalicText,
            symbol,
            icon,
        }

        /// <summary>
        /// Per-key appearance entry from the keyboard's key_infos list; the nullable fields are
        /// optional in JSON and the key-prefixed properties below supply the defaults.
        /// </summary>
        [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
        public class KeyInfo
        {
            public KeyCode key { get; set; }
            public KeyFont? font { get; set; }
            public double? fontSize { get; set; }
            public string text { get; set; }
            public Color textColor { get; set; }
            public string comment { get; set; }
            public double? commentFontSize { get; set; }
            public KeyFont? commentFont { get; set; }
            public IList<string> codes { get; set; }
            public Size size { get; set; }
            public string image { get; set; }
            public Color background { get; set; }

            /// <summary>
            /// Label for the key: an explicit text wins; otherwise each string in codes is parsed
            /// as a hexadecimal Unicode code point and the characters are joined, so codes ["41",
            /// "42"] give "AB" and an empty list gives "". Returns null when neither text nor codes
            /// is present. A non-hex entry makes Convert.ToInt32 throw, and a number that is not a
            /// valid code point makes ConvertFromUtf32 throw.
            /// </summary>
            public string keyText
            {
                get
                {
                    if (text != null)
                        return text;
                    else if (codes != null)
                    {
                        var code = "";
                        foreach (var c in codes)
                            code += Char.ConvertFromUtf32(Convert.ToInt32(c, 16));
                        return code;
                    }
                    else
                        return null;
                }
            }

            /// <summary>
            /// Null when the JSON gives no text_color, leaving the color choice to the caller;
            /// backgroundColor follows the same rule.
            /// </summary>
            public StyleSpec.Color? keyTextColor => textColor?.styleSpecColor;

            public StyleSpec.Color? backgroundColor => background?.styleSpecColor;

            /// <summary>
            /// Label defaults when unset: math font and a size of 1.0.
            /// </summary>
            public KeyFont keyFont => font ?? KeyFont.math;

            public double keyFontSize => fontSize ?? 1.0;

            /// <summary>
            /// Comment defaults when unset: boldText font and a size of 1.0.
            /// </summary>
            public KeyFont keyCommentFont => commentFont ?? KeyFont.boldText;

            public double keyCommentFontSize => commentFontSize ?? 1.0;
        }

        [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
        public class KeyboardInfo
        {
            /// <summary>
            /// One switchable keyboard page: key names the pane-switch KeyCode and rows lists
            /// KeyCodes row by row, with null entries for empty slots.
            /// </summary>
            [JsonObject(NamingStrategyType = typeof(SnakeCaseNamingStrategy))]
            public class KeyPane
            {
                public KeyCode key { get; set; }
                public IList<IList<KeyCode?>> rows { get; set; }

                /// <summary>
                /// Resolves through keyForKeycode, so a code absent from keyCodeTable gives null.
                /// </summary>
                public Key switchTargetKey => keyForKeycode(key);

                /// <summary>
                /// Turns rows into Key rows on every read, keeping null entries as null in place so
                /// column positions line up. The as-casts rely on the deserializer having produced
                /// List instances for the IList properties, which Json.NET does by default; any
                /// other IList type would make the cast yield null.
                /// </summary>
                public List<List<Key>> keyRows =>
                    (rows as List<IList<KeyCode?>>)
                    .Map((keyCodes) =>
                         (keyCodes as List<KeyCode?>).Map((kcode) => 
                                    (kcode == null) ? null : keyForKeycode(kcode.Value)));
            }

            /// <summary>
            /// Per-device keyboard lists; the row and pane properties below pick the current
            /// device's list through DataPerDevice.value.
            /// </summary>
            public DataPerDevice<IList<KeyCode?>> controlKeys { get; set; }
            public DataPerDevice<IList<KeyCode?>> activeKeys { get; set; }
            public DataPerDevice<IList<KeyPane>> keyPanes { get; set; }
            public IList<KeyInfo> keyInfos { get; set; }
            public DataPerDevice<int> maxButtonCountPerRow { get; set; }

            /// <summary>
            /// Recomputed on every read: each KeyCode maps through keyForKeycode and null entries
            /// stay null as gaps, with the same List cast assumption as keyRows.
            /// </summary>
            public List<Key> controlKeyRow => 
                        (controlKeys.value as List<KeyCode?>)
                        .Map( (kcode) => (kcode == null) ? null : keyForKeycode(kcode.Value));
            public List<Key> activeKeyRow =>
                        (activeKeys.value as List<KeyCode?>)
                        .Map( (kcode) => (kcode == null) ? null : keyForKeycode(kcode.Value));
            /// <summary>
            /// Returns the device's deserialized pane list itself, not a copy, through the same
            /// List cast.
            /// </summary>
            public List<KeyPane> keyboradPanes => keyPanes.value as List<KeyPane>;
            public int maxButtonPerRow => maxButtonCountPerRow.value;

            /// <summary>
            /// Builds a fresh Key to (width, height) map on each read from keyInfos. When two
            /// entries resolve to the same Key the later one overwrites the earlier; every KeyInfo
            /// must carry a size, since size.width is read without a null check.
            /// </summary>
            public Dictionary<Key, (double, double)> keySizeSpec
               {
                  get
                  {
                      var spec = new Dictionary<Key, (double, double)>();
                      foreach (var key in keyInfos)
                      {
                          var k = keyForKeycode(key.key);
                          spec[k] = (key.size.width, key.size.height);
                      }
                      return spec;
                  }
               }

            /// <summary>
            /// Same walk as keySizeSpec but keeps the whole KeyInfo; later duplicates win here too,
            /// and a new dictionary is built per read.
            /// </summary>
            public Dictionary<Key, KeyInfo> keySpecs
            {
                get
                {
                    var specs = new Dictionary<Key, KeyInfo>();
                    foreach (var key in keyInfos)
                    {
                        var k = keyForKeycode(key.key);
                        specs[k] = key;
                    }
                    return specs;
                }
            }
        }

        /// <summary>
        /// Maps each JSON KeyCode onto the program's Key objects: pane switches and editing
        /// commands go to ControlKey members, matrix templates to MathKey, letters to AlphabetKey
        /// and the rest to Key. As a static field initializer it is set before the static
        /// constructor body runs.
        /// </summary>
        public static readonly Dictionary<KeyCode, Key> keyCodeTable = new Dictionary<KeyCode, Key>()
        {
            {KeyCode.keyPane_abc, ControlKey.SwitchKeyPane_abc},
            {KeyCode.keyPane_ABC, ControlKey.SwitchKeyPane_ABC},
            {KeyCode.keyPane_symbols, ControlKey.SwitchKeyPane_symbols},
            {KeyCode.keyPane_functs, ControlKey.SwitchKeyPane_functions},
            {KeyCode.keyPane_main, ControlKey.SwitchKeyPane_main},
            {KeyCode.solve, ControlKey.RequestSolveKey},
            {KeyCode.newLine, ControlKey.NewLineKey},
            {KeyCode.backspace, ControlKey.BackspaceKey},
            {KeyCode.undo, ControlKey.UndoKey},
            {KeyCode.redo, ControlKey.RedoKey},
            {KeyCode.shiftLeft, ControlKey.ShiftLeftKey},
            {KeyCode.shiftRight, ControlKey.ShiftRightKey},
                                                
            {KeyCode.dot, Key.dot}, {KeyCode.cdot, Key.cdot}, {KeyCode.comma, Key.comma},
            {KeyCode.openBullet, Key.openBullet}, {KeyCode.prime, Key.prime}, {KeyCode.doublePrime, Key.doublePrime},
            {KeyCode.multiply, Key.multiply}, {KeyCode.divide, Key.divide}, {KeyCode.plus, Key.plus},
            {KeyCode.minus, Key.minus}, {KeyCode.power, Key.power}, {KeyCode.fraction, Key.fraction}, 
            {KeyCode.sqrt, Key.sqrt},
            {KeyCode.leftParenthesis, Key.leftParenthesis}, {KeyCode.rightParenthesis, Key.rightParenthesis},
            {KeyCode.absLeft, Key.absLeft}, {KeyCode.absRight, Key.absRight},
            {KeyCode.less, Key.less}, {KeyCode.lessEqual, Key.lessEqual}, {KeyCode.equal, Key.equal},
            {KeyCode.greaterEqual, Key.greaterEqual}, {KeyCode.greater, Key.greater},
            {KeyCode.log, Key.log}, {KeyCode.ln, Key.ln}, {KeyCode.lim, Key.lim}, {KeyCode.approach, Key.approach},
            {KeyCode.differential, Key.differential}, {KeyCode.dx, Key.dx}, {KeyCode.integral, Key.integral},
            {KeyCode.infinity, Key.infinity},
            {KeyCode.sin, Key.sin}, {KeyCode.cos, Key.cos}, {KeyCode.tan, Key.tan}, {KeyCode.csc, Key.csc},
            {KeyCode.sec, Key.sec}, {KeyCode.cot, Key.cot},
            {KeyCode.matrix1x2, MathKey.Matrix1x2Key}, {KeyCode.matrix1x3, MathKey.Matrix1x3Key}, 
            {KeyCode.matrix2x1, MathKey.Matrix2x1Key}, {KeyCode.matrix2x2, MathKey.Matrix2x2Key}, 
            {KeyCode.matrix2x3, MathKey.Matrix2x3Key}, {KeyCode.matrix3x1, MathKey.Matrix3x1Key}, 
            {KeyCode.matrix3x2, MathKey.Matrix3x2Key}, {KeyCode.matrix3x3, MathKey.Matrix3x3Key}, 
            {KeyCode.alpha, Key.alpha}, {KeyCode.beta, Key.beta}, {KeyCode.gamma, Key.gamma}, {KeyCode.delta, Key.delta}, 
            {KeyCode.epsilon, Key.epsilon}, {KeyCode.theta, Key.theta}, {KeyCode.lambda, Key.lambda}, 
            {KeyCode.mu, Key.mu}, {KeyCode.nu, Key.nu}, {KeyCode.pi, Key.pi}, {KeyCode.rho, Key.rho}, {KeyCode.phi, Key.phi},
            {KeyCode.omega, Key.omega}, 
            {KeyCode.number_0, Key.zero}, {KeyCode.number_1, Key.one}, {KeyCode.number_2, Key.two}, {KeyCode.number_3, Key.three}, 
            {KeyCode.number_4, Key.four}, {KeyCode.number_5, Key.five}, {KeyCode.number_6, Key.six}, {KeyCode.number_7, Key.seven}, 
            {KeyCode.number_8, Key.eight}, {KeyCode.number_9, Key.nine}, 
            {KeyCode.a, AlphabetKey.a}, {KeyCode.A, AlphabetKey.A}, {KeyCode.b, AlphabetKey.b}, {KeyCode.B, AlphabetKey.B}, 
            {KeyCode.c, AlphabetKey.c}, {KeyCode.C, AlphabetKey.C}, {KeyCode.d, AlphabetKey.d}, {KeyCode.D, AlphabetKey.D}, 
            {KeyCode.e, AlphabetKey.e}, {KeyCode.E, AlphabetKey.E}, {KeyCode.f, AlphabetKey.f}, {KeyCode.F, AlphabetKey.F}, 
            {KeyCode.g, AlphabetKey.g}, {KeyCode.G, AlphabetKey.G}, {KeyCode.h, AlphabetKey.h}, {KeyCode.H, AlphabetKey.H}, 
            {KeyCode.i, AlphabetKey.i}, {KeyCode.I, AlphabetKey.I}, {KeyCode.j, AlphabetKey.j}, {KeyCode.J, AlphabetKey.J}, 
            {KeyCode.k, AlphabetKey.k}, {KeyCode.K, AlphabetKey.K}, {KeyCode.l, AlphabetKey.l}, {KeyCode.L, AlphabetKey.L}, 
            {KeyCode.m, AlphabetKey.m}, {KeyCode.M, AlphabetKey.M}, {KeyCode.n, AlphabetKey.n}, {KeyCode.N, AlphabetKey.N}, 
            {KeyCode.o, AlphabetKey.o}, {KeyCode.O, AlphabetKey.O}, {KeyCode.p, AlphabetKey.p}, {KeyCode.P, AlphabetKey.P}, 
            {KeyCode.q, AlphabetKey.q}, {KeyCode.Q, AlphabetKey.Q}, {KeyCode.r, AlphabetKey.r}, {KeyCode.R, AlphabetKey.R}, 
            {KeyCode.s, AlphabetKey.s}, {KeyCode.S, AlphabetKey.S}, {KeyCode.t, AlphabetKey.t}, {KeyCode.T, AlphabetKey.T}, 
            {KeyCode.u, AlphabetKey.u}, {KeyCode.U, AlphabetKey.U}, {KeyCode.v, AlphabetKey.v}, {KeyCode.V, AlphabetKey.V}, 
            {KeyCode.w, AlphabetKey.w}, {KeyCode.W, AlphabetKey.W}, {KeyCode.x, AlphabetKey.x}, {KeyCode.X, AlphabetKey.X}, 
            {KeyCode.y, AlphabetKey.y}, {KeyCode.Y, AlphabetKey.Y}, {KeyCode.z, AlphabetKey.z}, {KeyCode.Z, AlphabetKey.Z}, 
        };

        //----+----+----+-----+----+----+----+----+
        [JsonConverter(typeof(StringEnumConverter))]
        public enum Type
        {
            /// <summary>
            /// Read and written as the hyphenated EnumMember strings, so "fx-math-solver" in JSON
            /// reads as fxMathSolver.
            /// </summary>
            [EnumMember(Value = "fx-math-junior-solver")] fxMathJuniorSolver,
            [EnumMember(Value = "fx-algebra-solver")] fxAlgebraSolver,
            [EnumMember(Value = "fx-math-solver")] fxMathSolver,
            [EnumMember(Value = "fx-calculus-solver")] fxCalculusSolver,
        }

        [JsonConverter(typeof(StringEnumConverter))]
        public enum Language
        {
            /// <summary>
            /// Without EnumMember values, JSON uses the member names, such as "english".
            /// </summary>
            english,
            japanese,
            chinese,
            korean,
        }
        
        /// <summary>
        /// Version of the loaded product as one integer; version 1.2 gives 256 * 1 + 2 = 258.
        /// </summary>
        public static int activeVersionNumber => data.info.version.majorMinorNumber;

        
        /// <summary>
        /// Reference screen width divided by the actual screen width, set once in the static
        /// constructor.
        /// </summary>
        public static double fontScale { get; }

        //----+----+----+-----+----+----+----+----+
        public static Data data { get; }

        //----+----+----+-----+----+----+----+----+
        public static StyleSpec.Color themeColor { get; }
        /// <summary>
        /// Theme color passed to withTransparency with 128, 64 and 32 for these three variants;
        /// each read calls it anew.
        /// </summary>
        public static StyleSpec.Color lightThemeColor => themeColorWithAlpha(128);
        public static StyleSpec.Color lighterThemeColor => themeColorWithAlpha( 64);
        public static StyleSpec.Color tintThemeColor => themeColorWithAlpha(32);

        public static StyleSpec.Color themeColorWithAlpha(int alpha) => themeColor.withTransparency(alpha);

        //----+----+----+-----+----+----+----+----+
        public static Dictionary<Key, (double, double)> keySizeSpec => data.keyboard.keySizeSpec;
        /// <summary>
        /// Both delegate to KeyboardInfo, which rebuilds its dictionary on every access, so a
        /// caller doing repeated lookups gains from holding one result.
        /// </summary>
        public static Dictionary<Key, KeyInfo> keySpecs => data.keyboard.keySpecs;

        //----+----+----+-----+----+----+----+----+
        public static double normalFontSizeR { get; }
        /// <summary>
        /// These and normalFontSizeR are the JSON base sizes multiplied by fontScale, fixed once in
        /// the static constructor.
        /// </summary>
        public static double problemSetFontSizeR { get; }
        public static double solutionViewFontSizeR { get; }
        public static double solutionViewLargeFontSizeR { get; }
        public static double solutionPlayFontSizeR { get; }
        public static double solutionPlayLargeFontSizeR { get; }
        public static double solutionPlayXLargeFontSizeR { get; }
        public static double editorFontSizeR { get; }
        public static double templateViewFontSizeR { get; }

        /// <summary>
        /// Runs once, before the first access to any static member; the using blocks dispose the
        /// reader and stream after ReadToEnd. The steps must stay in this order, since the theme
        /// color and font sizes read data. Any exception here, such as a missing resource,
        /// malformed JSON or an absent style section, surfaces as TypeInitializationException, and
        /// later accesses to Product fail the same way.
        /// </summary>
        static Product()
        {
            // Loading product spec in JSON format
            using (var stream = Platform.resources.productInfoStream)
            using (var reader = new System.IO.StreamReader(stream))
                data = JsonConvert.DeserializeObject<Product.Data>(reader.ReadToEnd());

            // Theme color
            {
                // Same conversion as Color.styleSpecColor: components as read, alpha fixed at 255.
                var c = data.style.themeColor;
                const int maxAlpha = 255;
                themeColor = new StyleSpec.Color(c.red, c.green, c.blue, maxAlpha);
            }
            // Calculate various font sizes scaled with refScreenWidth
            {
                var s = data.style;
                var screenWidth = Platform.formFactor.width;
                // scale is reference width divided by actual width. With a phone reference of 375
                // on a screen 750 wide, scale is 0.5, so a normal size of 16 becomes 8. A screen
                // width of 0 makes this double division give infinity instead of throwing.
                var scale = ((Device.isPhone) ? s.fontScaleRefScreenWidth.phone
                                              : s.fontScaleRefScreenWidth.tablet) / (double)screenWidth;
                fontScale = scale;
                normalFontSizeR = scale * s.fontSize.normal;
                problemSetFontSizeR = scale * s.fontSize.problemSet;
                solutionViewFontSizeR = scale * s.fontSize.solutionView;
                solutionViewLargeFontSizeR = scale * s.fontSize.solutionViewLarge;
                solutionPlayFontSizeR = scale * s.fontSize.solutionPlay;
                solutionPlayLargeFontSizeR = scale * s.fontSize.solutionPlayLarge;
                solutionPlayXLargeFontSizeR = scale * s.fontSize.solutionPlayXLarge;
                // editor is the one font size with phone and tablet values, chosen the same way as
                // the reference width.
                editorFontSizeR = scale * ((Device.isPhone) ? s.fontSize.editor.phone : s.fontSize.editor.tablet);
                templateViewFontSizeR = scale * s.fontSize.templateView;
            }
        }

        //----+----+----+-----+----+----+----+----+
        public static string problemSolverAddress(bool premium)
        {
            // premium selects solver_url.premium, otherwise solver_url.free; either comes back
            // null if the JSON omits it.
            var urls = data.info.solverUrl;
            return (premium) ? urls.premium : urls.free;
        }

        /// <summary>
        /// Fixed at 5, whatever the loaded data holds.
        /// </summary>
        public static int totalMaxFreeSolutionLimit => 5;
        public static int totalFreeSolutionLimit => data.info.totalFreeSolutionLimit;
        /// <summary>
        /// The as-cast yields null if the deserialized list is not a List&lt;int&gt;, and the
        /// result is also null when the JSON omits the field.
        /// </summary>
        public static List<int> sessionFreeSolutionLimit => data.info.sessionFreeSolutionLimit as List<int>;

        //----+----+----+-----+----+----+----+----+
        //----+----+----+-----+----+----+----+----+

        public static Key keyForKeycode(KeyCode keyCode)
        {
            // Returns null for any code absent from keyCodeTable; the KeyPane and row properties
            // keep that null as an empty slot.
            if (!keyCodeTable.ContainsKey(keyCode))
                return null;
            else
                return keyCodeTable[keyCode];
        }
    }
}
