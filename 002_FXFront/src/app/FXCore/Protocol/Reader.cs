/*
 * Decodes a binary stream of 16-bit tags, 32-bit integers and 16-bit character codes into object
 * trees: whole documents, single sections, characters with their contents, or just the problem
 * text inside a character. Public static helpers create a fresh Reader with the right flags and
 * call one private top-level reader, which pushes the reader's content table onto Content's table
 * stack for the whole parse and pops it afterwards. Nearly every element is framed by an opening
 * tag and a closing tag, and each reader consumes its frame and fields in a fixed order, returning
 * null on any mismatch or early end so that failure travels up to the entry point. Loops over
 * children peek at the next tag and stop at the first one that does not start a child, leaving it
 * for the caller's closing-tag check. Most lengths and coordinates are stored as integers scaled
 * by 64, and expressions and models can refer back to earlier ones by id, so the order of elements
 * in the stream matters.
 */
using System;
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{
    /// <summary>
    /// Holds the per-parse state. The static tag and value readers need only a Stream, while the
    /// private instance readers also use the flags, the content table and the character stack; each
    /// static entry point builds a new instance for a single top-level read.
    /// </summary>
    internal class Reader
    {
        // ProblemText isn't Content object
        private ProblemText __extractProblem = null; // out

        /// <summary>
        /// Shared cursor for every instance reader: each read advances it, so the private readers
        /// have to be called in the same order as the elements appear in the stream.
        /// </summary>
        public Stream stream; // in, data stream
        /// <summary>
        /// Only consulted when a doc object of class 0x5042 is created: true builds a Section,
        /// which is what readSection expects, and false builds a DocSection.
        /// </summary>
        public bool buildSection = false; // in, true if only build target section
        /// <summary>
        /// When true, the ProblemText branch of readDocObject stores the ProblemText it has just
        /// read into __extractProblem and reports false (no further children) so parsing carries
        /// on; readProblemText then returns that stored object.
        /// </summary>
        public bool extractProblemText = false; // in, true if only extract problem text

        /// <summary>
        /// Created per Reader and pushed onto Content's table stack by each top-level reader, so
        /// Content lookups made during parsing go to this table; after a successful document,
        /// section or character read it is also attached to the result.
        /// </summary>
        private Content.Table contentTable = new Content.Table();
        /// <summary>
        /// Characters whose bodies are being read, innermost on top; findTargetExpression uses the
        /// top entry as a fallback scope for expression ids that the current content does not
        /// resolve.
        /// </summary>
        private Stack<Character> __contextCharacters = new Stack<Character>();

        /// <summary>
        /// Only stores its arguments; nothing is read until one of the top-level readers is called.
        /// </summary>
        public Reader(Stream stream, bool buildSection = false, bool extractProblemText = false)
        {
            this.stream = stream;
            this.buildSection = buildSection;
            this.extractProblemText = extractProblemText;
        }

        /// <summary>
        /// Reads one character element, opened by 0x5ac6, from the current position; the result is
        /// null when the element is malformed or the stream ends early.
        /// </summary>
        public static Character getCharacter(Stream stream)
        {
            var reader = new Reader(stream);
            return reader.readCharacter();
        }

        /// <summary>
        /// Wraps a System.IO stream in a BinaryReader and a BinaryStream, reads a complete
        /// MainDocument, then closes both wrappers. A malformed stream gives null after a debug
        /// assertion.
        /// </summary>
        public static MainDocument getDocument(System.IO.Stream stream)
        {
            var binaryReader = new System.IO.BinaryReader(stream);
            // The stream's total length is narrowed to int before it is handed to BinaryStream.
            var binaryStream = new BinaryStream(binaryReader, (int)stream.Length);
            var r = new Reader(binaryStream);
            var document = r.readDocument();
            Assert.Debug(document != null);
            binaryStream.close();
            binaryReader.Close();
            return document;
        }

        /// <summary>
        /// Reads a top-level doc object with buildSection set, so a class 0x5042 object becomes a
        /// Section; a top-level object of any other class yields null.
        /// </summary>
        public static Section getSection(Stream stream)
        {
            var reader = new Reader(stream, buildSection : true);
            return reader.readSection();
        }

        /// <summary>
        /// Parses a whole character only to pull out the ProblemText inside it; the returned value
        /// comes from __extractProblem and is null when no ProblemText body was reached.
        /// </summary>
        public static ProblemText getProblemText(Stream stream)
        {
            var reader = new Reader(stream, extractProblemText : true);
            return reader.readProblemText();
        }

        /// <summary>
        /// Optional-tag helper: consumes the next 16-bit tag only if it equals head. It returns
        /// false both when another tag follows and at end of stream, so callers cannot tell those
        /// two cases apart.
        /// </summary>
        public static bool eatTagIf(Stream stream, int head)
        {
            int? head2 = stream.peekShort();
            if (head2.HasValue && head2.Value == head)
            {
                stream.readShort();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Three-way variant of eatTagIf: true means the tag matched and was consumed, false means
        /// another tag is next and nothing was consumed, null means the stream has no more data.
        /// Optional sections treat false as absent and null as an error.
        /// </summary>
        public static bool? eatTag(Stream stream, int head)
        {
            int? head2 = stream.peekShort();
            if (head2.HasValue)
            {
                if (head2.Value == head)
                {
                    stream.readShort();
                }
                return head2.Value == head;
            }
            return null;
        }

        /// <summary>
        /// Required-tag check: consumes head and returns it when it is next; otherwise nothing is
        /// consumed and null is returned. With confirm true, the default, a mismatch or end of
        /// stream also trips a debug assertion, so pass false only where a missing tag is an
        /// expected case.
        /// </summary>
        public static int? readTag(Stream stream, int head, bool confirm = true)
        {
            if (stream.offset == 56)
            {
                Assert.Debug(true);
            }
            int? head2 = stream.peekShort();
            if (head2.HasValue)
            {
                if (head2.Value == head)
                {
                    stream.readShort();
                    return head2;
                }
                Assert.Debug(head2.Value != head);
                if (confirm)
                {
                    Assert.DebugFalse();
                }
                return null;
            }
            if (confirm)
            {
                Assert.DebugFalse();
            }
            return null;
        }

        /// <summary>
        /// Same as readTag with confirm set; used for closing tags, where a mismatch means the
        /// element is malformed.
        /// </summary>
        public static int? confirmReadTag(Stream stream, int head)
        {
            return readTag(stream, head, true);
        }

        /// <summary>
        /// Reads 16-bit character codes until the end code, which is consumed but not included. If
        /// the stream ends before the end code appears the result is null, so an unterminated
        /// string fails the enclosing element; an end code straight away gives an empty string.
        /// </summary>
        public static string readStringUntil(Stream stream, int end)
        {
            List<char> __readChars()
            {
                List<char> chars = new List<char>();
                while (true)
                {
                    int? ich = stream.readShort(); // read character
                    if (!ich.HasValue)
                    {
                        return null;
                    }
                    if (ich == end)
                    {
                        return chars;
                    }
                    chars.Add((char)ich.Value);
                }
            }
            var cs = __readChars();
            return cs != null ? Util.mkString(cs) : null;
        }

        /// <summary>
        /// Converts a stored fixed-point length to double by dividing by 64: a raw value of 96
        /// becomes 1.5, and -32 becomes -0.5.
        /// </summary>
        public static double convertToDouble(int i)
        {
            return i / (double)(0x40);
        }

        /// <summary>
        /// Reads one 32-bit integer scaled the same way as convertToDouble; the result is null only
        /// when the stream has no integer left.
        /// </summary>
        public static double? readFloatValue(Stream stream)
        {
            int? v = stream.readInt();
            return v.HasValue ? v.Value / (double)(0x40) : (double?)null;
        }

        /// <summary>
        /// Position wrapper used by the style reader; null whenever readPosition fails.
        /// </summary>
        public static PositionSpec? readPositionSpec(Stream stream)
        {
            Position? position = readPosition(stream);
            return position.HasValue ? new PositionSpec(position.Value) : (PositionSpec?)null;
        }

        /// <summary>
        /// Expects tag 0x6070 followed by x and y integers, each divided by 64; raw 128 and 320
        /// give (2.0, 5.0). The tag is read rather than peeked, so it is consumed even when the
        /// check fails.
        /// </summary>
        public static Position? readPosition(Stream stream)
        {
            Position? position = null;
            int? head = stream.readShort();
            if (head.HasValue && head == 0x6070)
            {
                int? x = stream.readInt();
                if (x.HasValue)
                {
                    int? y = stream.readInt();
                    if (y.HasValue)
                    {
                        position = new Position(x.Value / (double)(0x40), y.Value / (double)(0x40));
                    }
                }
            }
            return position;
        }

        /// <summary>
        /// Turns a stored size into a spec according to which dimensions are positive: both
        /// positive gives a fixed size, only width a fixed width, only height a fixed height. Raw
        /// width 0 and height 640 therefore give fixedHeightSpec(10). When neither dimension is
        /// positive, or readSize fails, the result is null and the style entry that asked for it
        /// fails.
        /// </summary>
        public static SizeSpec readSizeSpec(Stream stream)
        {
            SizeSpec ss = null;
            Size? size = readSize(stream);
            if (size.HasValue)
            {
                if (size.Value.width > 0 || size.Value.height > 0)
                {
                    if (size.Value.width > 0)
                    {
                        if (size.Value.height > 0)
                        {
                            ss = SizeSpec.fixedSizeSpec(size.Value);
                        }
                        else
                        {
                            ss = SizeSpec.fixedWidthSpec(size.Value.width);
                        }
                    }
                    else
                    {
                        Assert.Debug(size.Value.height > 0);
                        ss = SizeSpec.fixedHeightSpec(size.Value.height);
                    }
                }
            }
            return ss;
        }

        /// <summary>
        /// Tag 0x6300 followed by width and height integers scaled by 1/64; a different tag or a
        /// missing integer gives null, with the tag already consumed.
        /// </summary>
        public static Size? readSize(Stream stream)
        {
            Size? size = null;
            int? head = stream.readShort();
            if (head.HasValue && head == 0x6300)
            {
                int? width = stream.readInt();
                if (width.HasValue)
                {
                    int? height = stream.readInt();
                    if (height.HasValue)
                    {
                        size = new Size(width.Value / (double)(0x40), height.Value / (double)(0x40));
                    }
                }
            }
            return size;
        }

        /// <summary>
        /// Wraps readPadding for the style reader; null whenever readPadding fails.
        /// </summary>
        public static PaddingSpec? readPaddingSpec(Stream stream)
        {
            StyleSpec.Padding? padding = readPadding(stream);
            return padding.HasValue ? new PaddingSpec(padding.Value) : (PaddingSpec?)null;
        }

        /// <summary>
        /// Two tags precede the four sides: 0x6400, then 0x6401 or 0x6402, and the second one also
        /// sets the Padding flag, true only for 0x6402. Sides are read in left, top, right, bottom
        /// order and divided by 64; a missing integer at any point aborts with null.
        /// </summary>
        public static StyleSpec.Padding? readPadding(Stream stream)
        {
            int? head = stream.readShort();
            if (head == 0x6400)
            {
                int? head2 = stream.readShort();
                if (head2.HasValue && (head2 == 0x6401 || head2 == 0x6402))
                {
                    int? left = stream.readInt();
                    if (!left.HasValue) return null;
                    int? top = stream.readInt();
                    if (!top.HasValue) return null;
                    int? right = stream.readInt();
                    if (!right.HasValue) return null;
                    int? bottom = stream.readInt();
                    if (!bottom.HasValue) return null;
                    return new StyleSpec.Padding(
                        new StyleSpec.Sides(left.Value / (double)0x40, top.Value / (double)0x40, right.Value / (double)0x40, bottom.Value / (double)0x40),
                        head2 == 0x6402);
                }
            }
            return null;
        }

        /// <summary>
        /// Only a positive bound becomes a spec; a bound of 0 or below, like a failed read, yields
        /// null and so fails the style entry that asked for it.
        /// </summary>
        public static WidthBoundSpec? readWidthBoundSpec(Stream stream)
        {
            double? widthBound = readWidthBound(stream);
            return widthBound.HasValue && widthBound.Value > 0 ? new WidthBoundSpec(widthBound.Value) : (WidthBoundSpec?)null;
        }

        /// <summary>
        /// Tag 0x6500 then one integer scaled by 1/64; a raw 6400 gives a bound of 100.
        /// </summary>
        public static double? readWidthBound(Stream stream)
        {
            int? head = stream.readShort();
            if (head.HasValue && head == 0x6500)
            {
                int? len = stream.readInt();
                return len.HasValue ? convertToDouble(len.Value) : (double?)null;
            }
            return null;
        }

        /// <summary>
        /// Tag 0x6600 frames one required text style, an optional second one and the closing tag
        /// 0x66ff. The second style counts as missing when 0x6700 does not follow; readTextStyle
        /// then consumes nothing and the closing tag is checked next.
        /// </summary>
        public static TextSpec? readTextSpec(Stream stream)
        {
            int? head = stream.readShort();
            if (head == 0x6600)
            {
                TextStyle? style0 = readTextStyle(stream);
                if (!style0.HasValue)
                {
                    Assert.DebugFalse();
                    return null;
                }
                TextStyle? style1 = readTextStyle(stream);
                int? end = stream.readShort();
                if (!end.HasValue || end != 0x66ff)
                {
                    Assert.DebugFalse();
                    return null;
                }
                return new TextSpec(style0.Value, style1);
            }
            return null;
        }

        /// <summary>
        /// Reads a 0x6700 … 0x67ff block whose four parts come in a fixed order: type face, type
        /// style, font size and font color. Each part is optional and falls back to an unspecified
        /// value, zero or no color when its tag is absent, but an unknown code after a present tag
        /// makes the whole style null.
        /// </summary>
        public static TextStyle? readTextStyle(Stream stream)
        {
            // Tag 0x6710 followed by a face code; several codes map to the same face, and an
            // unknown code returns null, which readTextStyle treats as failure.
            Font.TypeFace? readTypeFace()
            {
                int? head2 = stream.peekShort();
                if (!head2.HasValue || head2 != 0x6710)
                {
                    return Font.TypeFace.unspecifiedFace;
                }
                stream.readShort();
                int? ch2 = stream.readShort();
                if (!ch2.HasValue)
                {
                    return null;
                }
                switch (ch2.Value)
                {
                    case 0x6711:
                    case 0x6712:
                    case 0x6714:
                        return Font.TypeFace.textWithSerif;
                    case 0x6713:
                    case 0x6716:
                        return Font.TypeFace.textNonSerif;
                    case 0x6715:
                        return Font.TypeFace.textStroke;
                    case 0x6717:
                        return Font.TypeFace.textSymbol;
                    default:
                        return null;
                }
            }

            // Same pattern as readTypeFace with tag 0x6720 and four style codes; an absent tag
            // means unspecifiedStyle.
            Font.TypeStyle? readTypeStyle()
            {
                int? head2 = stream.peekShort();
                if (!head2.HasValue || head2 != 0x6720)
                {
                    return Font.TypeStyle.unspecifiedStyle;
                }
                stream.readShort();
                int? ch2 = stream.readShort();
                if (!ch2.HasValue)
                {
                    return null;
                }
                switch (ch2.Value)
                {
                    case 0x6721:
                        return Font.TypeStyle.normal;
                    case 0x6723:
                        return Font.TypeStyle.italic;
                    case 0x6722:
                        return Font.TypeStyle.bold;
                    case 0x6724:
                        return Font.TypeStyle.boldItalic;
                    default:
                        return null;
                }
            }

            // flag maybe unsupported
            int? readFontSize()
            {
                // The size kind is chosen by the peeked tag itself rather than by a following
                // code; a tag outside 0x6730..0x6736 leaves the stream untouched and yields size
                // 0.
                int? head2 = stream.peekShort();
                if (!head2.HasValue)
                {
                    return null;
                }
                var sizeType = default(Font.TypeSize?);
                switch (head2.Value)
                {
                    case 0x6730:
                        sizeType = Font.TypeSize.typeSizePixel;
                        break;
                    case 0x6731:
                        sizeType = Font.TypeSize.normalTypeSize;
                        break;
                    case 0x6732:
                    case 0x6734:
                        sizeType = Font.TypeSize.problemTextTypeSize;
                        break;
                    case 0x6733:
                        sizeType = Font.TypeSize.editorTypeSize;
                        break;
                    case 0x6735:
                        sizeType = Font.TypeSize.solutionTypeSize;
                        break;
                    case 0x6736:
                        sizeType = Font.TypeSize.canvasTypeSize;
                        break;
                    default:
                        break;
                }
                // The stored size is divided by 64 and truncated before Font.measure converts it
                // for the size kind: a raw 800 gives 12.5, passed on as 12.
                if (sizeType.HasValue)
                {
                    stream.readShort();
                    int? dmx = stream.readInt();
                    if (!dmx.HasValue)
                    {
                        return null;
                    }
                    return Font.measure(sizeType.Value, (int)(dmx.Value / (double)0x40));
                }
                return 0;
            }

            // Color part introduced by tag 0x6001; an absent tag and a failed color value after
            // the tag both give Color.None rather than null.
            StyleSpec.Color? readFontColor()
            {
                int? head2 = stream.peekShort();
                if (!head2.HasValue || head2 != 0x6001)
                {
                    return StyleSpec.Color.None;
                }
                stream.readShort();
                StyleSpec.Color? c = readColorValue(stream);
                return c.HasValue ? c : StyleSpec.Color.None;
            }

            // A missing 0x6700 returns null without consuming anything, which readTextSpec relies
            // on for its optional second style.
            bool? hasStyle = eatTag(stream, 0x6700);
            if (!hasStyle.HasValue || !hasStyle.Value)
            {
                return null;
            }
            Font.TypeFace? tf = readTypeFace();
            if (!tf.HasValue)
            {
                Assert.DebugFalse();
                return null;
            }
            Font.TypeStyle? ts = readTypeStyle();
            if (!ts.HasValue)
            {
                Assert.DebugFalse();
                return null;
            }
            int? tz = readFontSize();
            if (!tz.HasValue)
            {
                Assert.DebugFalse();
                return null;
            }
            StyleSpec.Color? fc = readFontColor();
            if (!fc.HasValue)
            {
                Assert.DebugFalse();
                return null;
            }
            // All four parts have been consumed, so the only tag allowed here is the closer
            // 0x67ff.
            int? head = stream.readShort();
            if (!head.HasValue || head != 0x67ff)
            {
                Assert.DebugFalse();
                return null;
            }
            return TextStyle.make(tf.Value, ts.Value, tz.Value, fc.Value);
        }

        /// <summary>
        /// Background block: 0x6790, a color definition, then 0x679f. Any mismatch returns null
        /// with the preceding tags already consumed.
        /// </summary>
        public static StyleSpec.Color? readBackgroundStyle(Stream stream)
        {
            int? head = stream.readShort();
            if (!head.HasValue || head != 0x6790)
            {
                return null;
            }
            StyleSpec.Color? c = readColorDef(stream);
            if (!c.HasValue)
            {
                return null;
            }
            int? end = stream.readShort();
            if (!end.HasValue || end != 0x679f)
            {
                return null;
            }
            return c;
        }

        /// <summary>
        /// Border block with a fixed layout: 0x67a0, then 0x67a2 with a color, then 0x67a1 with a
        /// width scaled by 1/64, then 0x67af. The result pairs the color with the width, which the
        /// style reader stores as border color and border width.
        /// </summary>
        public static (StyleSpec.Color, double)? readBorderStyle(Stream stream)
        {
            int? head = stream.readShort();
            if (!head.HasValue || head != 0x67a0)
            {
                return null;
            }
            int? head2 = stream.readShort();
            if (!head2.HasValue || head2 != 0x67a2)
            {
                return null;
            }
            StyleSpec.Color? c = readColorDef(stream);
            if (!c.HasValue)
            {
                return null;
            }
            int? head3 = stream.readShort();
            if (!head3.HasValue || head3 != 0x67a1)
            {
                return null;
            }
            double? width = readFloatValue(stream);
            if (!width.HasValue)
            {
                return null;
            }
            int? end = stream.readShort();
            if (!end.HasValue || end != 0x67af)
            {
                return null;
            }
            return (c.Value, width.Value);
        }

        /// <summary>
        /// Corner block: 0x67b0, a 16-bit flag, a radius scaled by 1/64 and 0x67bf. Any non-zero
        /// flag becomes true; the style reader stores it as roundRadiusHeightProportional and the
        /// radius as roundRadius.
        /// </summary>
        public static (bool, double)? readCornerStyle(Stream stream)
        {
            int? head = stream.readShort();
            if (!head.HasValue || head != 0x67b0)
            {
                return null;
            }
            int? para = stream.readShort();
            if (!para.HasValue)
            {
                return null;
            }
            double? radius = readFloatValue(stream);
            if (!radius.HasValue)
            {
                return null;
            }
            int? end = stream.readShort();
            if (!end.HasValue || end != 0x67bf)
            {
                return null;
            }
            return (para.Value != 0, radius.Value);
        }

        /// <summary>
        /// Shadow block with a fixed field order: 0x67c1 and a radius, 0x67c2 and a point, 0x67c4
        /// and a value, 0x67c3 and a color, closed by 0x67cf. The tuple keeps that order, and the
        /// style reader unpacks it into shadow radius, offset, opacity and color.
        /// </summary>
        public static (double, (double, double), double, StyleSpec.Color)? readShadowStyle(Stream stream)
        {
            int? head = stream.readShort();
            if (!head.HasValue || head != 0x67c0)
            {
                return null;
            }
            int? head2 = stream.readShort();
            if (!head2.HasValue || head2 != 0x67c1)
            {
                return null;
            }
            double? len = readFloatValue(stream);
            if (!len.HasValue)
            {
                return null;
            }
            // After 0x67c2, readPoint still expects its own point tag 0x6100 before the two
            // coordinates.
            int? head5 = stream.readShort();
            if (!head5.HasValue || head5 != 0x67c2)
            {
                return null;
            }
            (double, double)? pt = readPoint(stream);
            if (!pt.HasValue)
            {
                return null;
            }
            int? head3 = stream.readShort();
            if (!head3.HasValue || head3 != 0x67c4)
            {
                return null;
            }
            double? point = readFloatValue(stream);
            if (!point.HasValue)
            {
                return null;
            }
            int? head4 = stream.readShort();
            if (!head4.HasValue || head4 != 0x67c3)
            {
                return null;
            }
            StyleSpec.Color? c = readColorDef(stream);
            if (!c.HasValue)
            {
                return null;
            }
            int? end = stream.readShort();
            if (!end.HasValue || end != 0x67cf)
            {
                return null;
            }
            return (len.Value, pt.Value, point.Value, c.Value);
        }

        /// <summary>
        /// Alignment block: 0x6770, one alignment code, then 0x677f. Code 0x6771 is left, 0x6772
        /// right and 0x6773 center; any other code returns null before the closer is read.
        /// </summary>
        public static Composer.AlignSpec? readComposerAlignSpec(Stream stream)
        {
            int? head = stream.readShort();
            if (!head.HasValue || head != 0x6770)
            {
                return null;
            }
            int? al = stream.readShort();
            if (!al.HasValue)
            {
                return null;
            }
            var align = default(Composer.AlignSpec.Align?);
            switch (al.Value)
            {
                case 0x6771:
                    align = Composer.AlignSpec.Align.alignLeft;
                    break;
                case 0x6773:
                    align = Composer.AlignSpec.Align.alignCenter;
                    break;
                case 0x6772:
                    align = Composer.AlignSpec.Align.alignRight;
                    break;
                default:
                    return null;
            }
            int? end = stream.readShort();
            if (!end.HasValue || end != 0x677f)
            {
                return null;
            }
            return new Composer.AlignSpec(align.Value);
        }

        /// <summary>
        /// Overflow alignment block: 0x6780, one of the four corner codes 0x6781..0x6784, then
        /// 0x678f; an unknown code returns null before the closer is read.
        /// </summary>
        public static Composer.OverflowAlignSpec? readComposerOverflowAlignSpec(Stream stream)
        {
            int? head = stream.readShort();
            if (!head.HasValue || head != 0x6780)
            {
                return null;
            }
            int? al = stream.readShort();
            if (!al.HasValue)
            {
                return null;
            }
            var align = default(Composer.OverflowAlignSpec.Align?);
            switch (al.Value)
            {
                case 0x6781:
                    align = Composer.OverflowAlignSpec.Align.alignLeftTop;
                    break;
                case 0x6782:
                    align = Composer.OverflowAlignSpec.Align.alignLeftBottom;
                    break;
                case 0x6783:
                    align = Composer.OverflowAlignSpec.Align.alignRightTop;
                    break;
                case 0x6784:
                    align = Composer.OverflowAlignSpec.Align.alignRightBottom;
                    break;
                default:
                    return null;
            }
            int? end = stream.readShort();
            if (!end.HasValue || end != 0x678f)
            {
                return null;
            }
            return new Composer.OverflowAlignSpec(align.Value);
        }

        /// <summary>
        /// Only peeks at 0x603f so that a different tag leaves the stream untouched; readLineStyle
        /// then reads the tag itself.
        /// </summary>
        public static LineSpec? readLineSpec(Stream stream)
        {
            int? head = stream.peekShort();
            if (!head.HasValue || head != 0x603f)
            {
                return null;
            }
            StyleSpec.LineStyle? line = readLineStyle(stream);
            if (!line.HasValue)
            {
                return null;
            }
            return new LineSpec(line.Value);
        }

        /// <summary>
        /// Line block: 0x603f, 0x6002, a 16-bit width, a color definition and a style code for
        /// solid, dot or dash. There is no separate closing tag; the style code ends the block.
        /// </summary>
        public static StyleSpec.LineStyle? readLineStyle(Stream stream)
        {
            int? head = stream.readShort();
            if (!head.HasValue || head != 0x603f)
            {
                return null;
            }
            int? head2 = stream.readShort();
            if (!head2.HasValue || head2 != 0x6002)
            {
                return null;
            }
            int? width = stream.readShort();
            if (!width.HasValue)
            {
                return null;
            }
            StyleSpec.Color? c = readColorDef(stream);
            if (!c.HasValue)
            {
                return null;
            }
            int? head3 = stream.readShort();
            if (!head3.HasValue)
            {
                return null;
            }
            var ls = default(StyleSpec.LineStyle.Style?);
            switch (head3.Value)
            {
                case 0x6030:
                    ls = StyleSpec.LineStyle.Style.solid;
                    break;
                case 0x6031:
                    ls = StyleSpec.LineStyle.Style.dot;
                    break;
                case 0x6032:
                    ls = StyleSpec.LineStyle.Style.dash;
                    break;
                default:
                    return null;
            }
            // The width is stored in sixteenths rather than the 1/64 used elsewhere: a raw 24
            // gives a line width of 1.5.
            return new StyleSpec.LineStyle(width.Value / 16.0, c.Value, ls.Value);
        }

        /// <summary>
        /// Reads a point tag and two coordinates scaled by 1/64. The tag may be 0x6100 or dmark;
        /// with the default dmark only 0x6100 is accepted.
        /// </summary>
        public static (double, double)? readPoint(Stream stream, int dmark = 0x6100)
        {
            int? head = stream.readShort();
            if (!head.HasValue || (head != 0x6100 && head != dmark))
            {
                return null;
            }
            double? x = readFloatValue(stream);
            if (!x.HasValue)
            {
                return null;
            }
            double? y = readFloatValue(stream);
            if (!y.HasValue)
            {
                return null;
            }
            return (x.Value, y.Value);
        }

        /// <summary>
        /// Color definition: tag 0x6001 followed by a packed color value; a different tag or a
        /// missing value gives null.
        /// </summary>
        public static StyleSpec.Color? readColorDef(Stream stream)
        {
            int? head = stream.readShort();
            if (!head.HasValue || head != 0x6001)
            {
                return null;
            }
            StyleSpec.Color? c = readColorValue(stream);
            if (!c.HasValue)
            {
                return null;
            }
            return c;
        }

        /// <summary>
        /// Unpacks one 32-bit integer into red, green, blue and alpha bytes from the most to the
        /// least significant, then scales each byte by 255/64 and truncates. A channel byte of 32
        /// becomes (int)(32 * 3.984375) = 127, and 64 becomes 255.
        /// </summary>
        public static StyleSpec.Color? readColorValue(Stream stream)
        {
            int? v = stream.readInt();
            if (!v.HasValue)
            {
                return null;
            }
            double rat = 0xff / 64.0;
            int r = (int)(((v.Value >> 0x18) & 0xff) * rat);
            int g = (int)(((v.Value >> 0x10) & 0xff) * rat);
            int b = (int)(((v.Value >> 8) & 0xff) * rat);
            int a = (int)((v.Value & 0xff) * rat);
            return new StyleSpec.Color(r, g, b, a);
        }

        // Path.PointType
        public static Path.PointType? readRenderPointType(Stream stream)
        {
            // The point tag doubles as the point type: 0x6100 is an on-path point and 0x6102 a
            // quadratic control point; any other tag is consumed and rejected.
            int? head = stream.readShort();
            if (!head.HasValue || (head.Value != 0x6100 && head.Value != 0x6102))
            {
                return null;
            }
            return head == 0x6100 ? Path.PointType.onPath : Path.PointType.quadControl;
        }

        // Path.Point
        public static Path.Point readRenderPoint(Stream stream)
        {
            // Point type tag followed by x and y, each scaled by 1/64; a missing part gives null.
            Path.PointType? ty = readRenderPointType(stream);
            if (!ty.HasValue)
            {
                return null;
            }
            int? x = stream.readInt();
            if (!x.HasValue)
            {
                return null;
            }
            int? y = stream.readInt();
            if (!y.HasValue)
            {
                return null;
            }
            return new Path.Point(new Position(convertToDouble(x.Value), convertToDouble(y.Value)), ty.Value);
        }

        /// <summary>
        /// Render path block: 0x6200, a run of points, then 0x62f0. The points become the single
        /// sub-path of a RenderPath.
        /// </summary>
        public static Path readRenderPath(Stream stream)
        {
            // Reads points while the next tag is a point tag and stops, without consuming it, at
            // the first other tag. Running out of data or a malformed point makes the whole list
            // null.
            List<Path.Point> __readPoints()
            {
                List<Path.Point> ps = new List<Path.Point>();
                bool next = true;
                bool err = false;
                while (!err && next)
                {
                    int? head = stream.peekShort();
                    if (head.HasValue)
                    {
                        if (head == 0x6100 || head == 0x6102)
                        {
                            Path.Point p = readRenderPoint(stream);
                            if (p != null)
                            {
                                ps.Add(p);
                            }
                            else
                            {
                                Assert.DebugFalse();
                                err = true;
                            }
                        }
                        else
                        {
                            next = false;
                        }
                    }
                    else
                    {
                        Assert.DebugFalse();
                        err = true;
                    }
                }
                return err ? null : ps;
            }

            int? begin = stream.readShort();
            if (!begin.HasValue || begin != 0x6200)
            {
                return null;
            }
            List<Path.Point> points = __readPoints();
            if (points == null)
            {
                return null;
            }
            int? end = stream.readShort();
            if (!end.HasValue || end != 0x62f0)
            {
                return null;
            }
            return new RenderPath(new List<List<Path.Point>>() { points });
        }

        // FlexPoint.PointType
        public static (FlexPoint.PositionRef, FlexPoint.SizeMeasure)? readFlexPointStyle(Stream stream)
        {
            // The high byte of the flag selects the reference corner: 0x000 left-top, 0x100
            // right-top, 0x200 left-bottom, 0x300 right-bottom; any other high byte gives null.
            FlexPoint.PositionRef getPositionRef(int _flag)
            {
                int posRefFlags = _flag & 0xff00;
                if (posRefFlags == 0)
                {
                    return FlexPoint.RefLeftTop;
                }
                else if (posRefFlags == 0x200)
                {
                    return FlexPoint.RefLeftBottom;
                }
                else if (posRefFlags == 0x100)
                {
                    return FlexPoint.RefRightTop;
                }
                else if (posRefFlags == 0x300)
                {
                    return FlexPoint.RefRightBottom;
                }
                else return null;
            }

            // The low byte selects how the coordinates are measured, values 0 to 3; any other
            // value gives null.
            FlexPoint.SizeMeasure getSizeMeasure(int _flag)
            {
                int sizeMeasureFlags = _flag & 0xff;
                if (sizeMeasureFlags == 0)
                {
                    return FlexPoint.MeasurePixel;
                }
                else if (sizeMeasureFlags == 0x1)
                {
                    return FlexPoint.MeasureWidthPixel;
                }
                else if (sizeMeasureFlags == 0x2)
                {
                    return FlexPoint.MeasurePixelHeight;
                }
                else if (sizeMeasureFlags == 0x3)
                {
                    return FlexPoint.MeasureWidthHeight;
                }
                else return null;
            }

            // One 16-bit flag carries both halves: 0x0201, for example, gives RefLeftBottom from
            // 0x0200 and MeasureWidthPixel from 0x01.
            int? flag = stream.readShort();
            if (!flag.HasValue)
            {
                return null;
            }
            FlexPoint.PositionRef posRef = getPositionRef(flag.Value);
            if (posRef == null)
            {
                return null;
            }
            FlexPoint.SizeMeasure sizMea = getSizeMeasure(flag.Value);
            if (sizMea == null)
            {
                return null;
            }
            return (posRef, sizMea);
        }

        /// <summary>
        /// Flex point: the same type tag and scaled x and y as a render point, followed by the
        /// 16-bit style flag decoded by readFlexPointStyle.
        /// </summary>
        public static FlexPoint readFlexPoint(Stream stream)
        {
            Path.PointType? ty = readRenderPointType(stream);
            if (!ty.HasValue)
            {
                return null;
            }
            int? x = stream.readInt();
            if (!x.HasValue)
            {
                return null;
            }
            int? y = stream.readInt();
            if (!y.HasValue)
            {
                return null;
            }
            (FlexPoint.PositionRef, FlexPoint.SizeMeasure)? style = readFlexPointStyle(stream);
            if (!style.HasValue)
            {
                return null;
            }
            var (posRef, measure) = style.Value;
            return new FlexPoint(new Position(convertToDouble(x.Value), convertToDouble(y.Value)), ty.Value, posRef, measure);
        }

        /// <summary>
        /// Flex path block: 0x6a00, a run of flex points, then 0x6af0. Each point is fully parsed,
        /// so a malformed one fails the path.
        /// </summary>
        public static FlexPath readFlexPath(Stream stream)
        {
            // Consumes flex points while the next tag is a point tag and returns a list when
            // another tag appears; end of stream or a point that fails to parse gives null.
            List<FlexPoint> __readFlexPoints()
            {
                int count = 0;
                while (true)
                {
                    int? head = stream.peekShort();
                    if (!head.HasValue)
                    {
                        return null;
                    }
                    if (head == 0x6100 || head == 0x6102)
                    {
                        if (readFlexPoint(stream) == null)
                        {
                            return null;
                        }
                        count++;
                    }
                    else
                    {
                        for (int i = 0; i < count; i++)
                        {
                            Assert.TBD(false);
                        }
                        return new List<FlexPoint>();
                    }
                }
            }

            int? begin = stream.readShort();
            if (!begin.HasValue || begin != 0x6a00)
            {
                return null;
            }
            List<FlexPoint> points = __readFlexPoints();
            if (points == null)
            {
                return null;
            }
            int? end = stream.readShort();
            if (end.HasValue && end == 0x6af0)
            {
                return new FlexPath(new List<List<FlexPoint>>() { points });
            }
            return null;
        }

        /// <summary>
        /// Opening tags readContent can handle: 0x5ac6 starts a character and 0x7346 starts model
        /// content.
        /// </summary>
        public static bool isContentBeginMark(int mark)
        {
            return mark == 0x7346 || mark == 0x5ac6;
        }

        /// <summary>
        /// Exactly the opening tags readModel dispatches on; any other tag ends a run of child
        /// models.
        /// </summary>
        public static bool isModelBeginMark(int mark)
        {
            return mark == 0x7a39 || mark == 0x369c || mark == 0x4d69 || mark == 0x5500 || mark == 0x1588 || mark == 0x3de5;
        }

        /// <summary>
        /// Opening tags of the style entries _readStyle understands, including the model tag block
        /// 0x6830; __readStyles fails on any other tag except the style closer.
        /// </summary>
        public static bool isStyleDefMark(int mark)
        {
            switch (mark)
            {
                case 0x6070:
                case 0x6300:
                case 0x6400:
                case 0x6500:
                case 0x6600:
                case 0x6770:
                case 0x6780:
                case 0x603f:
                case 0x6790:
                case 0x67a0:
                case 0x67b0:
                case 0x67c0:
                    return true;
                default:
                    return mark == 0x6830;
            }
        }

        /// <summary>
        /// Command element: 0x5ab8, then begin, track, immediate flag and command code as 16-bit
        /// values, a command-specific payload and the closer 0x7b37. CharacterCommand.apply builds
        /// the task for the code, and the task's parseCommand reads the payload against the
        /// character before the closer is checked.
        /// </summary>
        public static bool? readCommand(Character character, Stream stream)
        {
            if (readTag(stream, 0x5ab8) == null)
            {
                return null;
            }
            int? begin = stream.readShort();
            if (begin == null)
            {
                return null;
            }
            int? track = stream.readShort();
            if (track == null)
            {
                return null;
            }
            int? immediate = stream.readShort();
            if (immediate == null)
            {
                return null;
            }
            int? cmd = stream.readShort();
            if (cmd == null)
            {
                return null;
            }
            // Any non-zero immediate value counts as true.
            var task = CharacterCommand.apply(track.Value, immediate.Value != 0, character, cmd.Value, begin.Value);
            if (task == null)
            {
                Assert.DebugFalse();
                return null;
            }
            bool? parsed = task.parseCommand(character, stream);
            if (!parsed.HasValue || confirmReadTag(stream, 0x7b37) == null)
            {
                Assert.DebugFalse();
                return null;
            }
            return true;
        }

        /// <summary>
        /// Called before a character body is read, so contents nested in it see that character on
        /// top of the stack.
        /// </summary>
        private void pushCharacter(Character character)
        {
            __contextCharacters.Push(character);
        }

        /// <summary>
        /// Pops the top entry whatever the argument is.
        /// </summary>
        private void popCharacter(Character character)
        {
            Assert.Debug(__contextCharacters.Count > 0);
            __contextCharacters.Pop();
        }

        /// <summary>
        /// Innermost character being read, or null outside any character body.
        /// </summary>
        private Character contextChracter
        {
            get
            {
                return __contextCharacters.Count > 0 ? __contextCharacters.Peek() : null;
            }
        }

        // file mode
        private MainDocument readDocument()
        {
            // The content table stays pushed for the whole parse so that content lookups during
            // reading resolve against it, and it is popped on success and on failure alike.
            MainDocument doc = null;
            Content.pushContentTable(contentTable);
            // The top-level content is created with id 1; only a MainDocument result is accepted,
            // any other doc object class returns null.
            DocObject o = readDocObject(new ModelContentT<MainDocument>(1));
            if (o != null && o is MainDocument)
            {
                (o as MainDocument).contentTable = contentTable;
                doc = o as MainDocument;
            }
            Content.popContentTable(contentTable);
            return doc;
        }

        /// <summary>
        /// Same shape as readDocument but with no wrapping content, so expression lookups during
        /// this read have no current content to search; only a Section result is kept.
        /// </summary>
        private Section readSection()
        {
            Section section = null;
            Content.pushContentTable(contentTable);
            DocObject o = readDocObject(null);
            if (o != null && o is Section)
            {
                (o as Section).contentTable = contentTable;
                section = o as Section;
            }
            Content.popContentTable(contentTable);
            return section;
        }

        /// <summary>
        /// Runs the full character parse only for its side effect of filling __extractProblem;
        /// whether the character itself parsed is not checked, so a ProblemText completed before a
        /// later error is still returned.
        /// </summary>
        private ProblemText readProblemText()
        {
            Content.pushContentTable(contentTable);
            __readCharacter();
            Content.popContentTable(contentTable);
            return __extractProblem;
        }

        /// <summary>
        /// Parses one character and attaches this reader's content table to it; used both at top
        /// level and for characters nested inside other characters, each nested call pushing and
        /// popping the same table again.
        /// </summary>
        private Character readCharacter()
        {
            Character character = null;
            Content.pushContentTable(contentTable);
            Character charcter = __readCharacter();
            if (charcter != null)
            {
                charcter.contentTable = contentTable; // attach
                character = charcter;
            }
            else
            {
                Assert.DebugFalse();
            }
            Content.popContentTable(contentTable);
            return character;
        }

        /// <summary>
        /// Dispatches on the peeked opening tag without consuming it, so the chosen reader checks
        /// the tag itself; any other tag or end of stream is a debug failure.
        /// </summary>
        private Content readContent()
        {
            int? head = stream.peekShort();
            if (head.HasValue)
            {
                switch (head.Value)
                {
                    case 0x5ac6:
                        return readCharacter();
                    case 0x7346:
                        return readModelContent();
                    default:
                        Assert.DebugFalse();
                        return null;
                }
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }

        /// <summary>
        /// Optional tag block 0x68a0 … 0x68af whose tags are attached to a content. Returns true
        /// when read, false when absent and null on error, so callers test only against null.
        /// </summary>
        private bool? readContentTags(Content content_)
        {
            List<Content.Tag> __readTags()
            {
                List<Content.Tag> all = new List<Content.Tag>();
                while (true)
                {
                    int? head2 = stream.readShort();
                    if (!head2.HasValue)
                    {
                        return null;
                    }
                    if (head2 == 0x68af)
                    {
                        return all;
                    }
                    // One stored code can expand into several tags; an unknown code makes
                    // Content.buildTag return null and fails the block.
                    List<Content.Tag> ts = Content.buildTag(head2.Value);
                    if (ts == null)
                    {
                        return null;
                    }
                    all.AddRange(ts);
                }
            }
            var content = content_;
            if (eatTagIf(stream, 0x68a0))
            {
                List<Content.Tag> tags = __readTags();
                if (tags != null)
                {
                    foreach (var tag in tags)
                    {
                        content.attachTag(tag); // attach tag
                    }
                    return true;
                }
                else
                {
                    return null;
                }
            }
            return false;
        }

        /// <summary>
        /// Character element: 0x5ac6, a 16-bit class id and content id, a body of child contents
        /// and commands, an optional tag block and the closer 0x4b3d. The class id picks the
        /// concrete character type through createCharacter.
        /// </summary>
        private Character __readCharacter()
        {
            bool? __readBody(Character character)
            {
                // Reads one body item: true after a content or command, false when the next tag
                // begins neither and the body has ended, null on error or end of stream.
                bool? __read()
                {
                    int? head = stream.peekShort();
                    if (head.HasValue)
                    {
                        if (isContentBeginMark(head.Value))
                        {
                            var content = readContent();
                            if (content != null)
                            {
                                character.addChild(content);
                                return true;
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else if (head == 0x5ab8)
                        {
                            var cmd = readCommand(character, stream);
                            return cmd.HasValue ? true : (bool?)null;
                        }
                        else return false;
                    }
                    Assert.DebugFalse();
                    return null;
                }

                // read content one by one
                bool? res = null;
                bool next = true;
                // Repeats until __read reports the end of the body, which sets res to true, or an
                // error, which leaves res null.
                while (next)
                {
                    var ok = __read();
                    if (ok.HasValue)
                    {
                        if (ok.Value)
                        {
                            next = true;
                        }
                        else
                        {
                            next = false;
                            res = true;
                        }
                    }
                    else
                    {
                        next = false;
                    }
                }
                return res;
            }

            if (readTag(stream, 0x5ac6) != null)
            {
                int? clasz = stream.readShort(); // class id
                if (clasz == null)
                {
                    return null;
                }
                int? contentId = stream.readShort(); // content id
                if (contentId == null)
                {
                    return null;
                }

                // create character
                Character newCharacter = createCharacter(clasz.Value, contentId.Value);
                if (newCharacter == null)
                {
                    return null;
                }

                // read character body
                pushCharacter(newCharacter);
                // The character sits on the context stack while its body is read so that
                // expression references inside nested contents can fall back to it.
                var bodyRead = __readBody(newCharacter);
                if (bodyRead == null)
                {
                    return null;
                }
                popCharacter(newCharacter);

                // read character tags
                if (readContentTags(newCharacter) != null)
                {
                    // Tags are read after the body and after popCharacter; a missing tag block is
                    // accepted, but the closer 0x4b3d must follow.
                    if (confirmReadTag(stream, 0x4b3d) != null)
                    {
                        return newCharacter;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a character class id to a character type holding the matching content type; class
        /// 12 and unknown ids give null, which fails the character.
        /// </summary>
        private Character createCharacter(int classId, int contentId)
        {
            switch (classId)
            {
                case 10:
                    return new CharacterT<ModelContentT<Block>>(contentId);
                case 11:
                    return new CharacterT<ModelContentT<Derivation>>(contentId);
                case 12:
                    Assert.DebugFalse();
                    return null;
                case 13:
                    return new CharacterT<ModelContentT<Expression>>(contentId);
                case 30:
                    return new CharacterT<ModelContentT<Canvas>>(contentId);
                case 40:
                    return new CharacterT<ModelContentT<ShapeModel>>(contentId);
                case 14:
                    return new CharacterT<ModelContentT<BlockExpression>>(contentId);
                case 20:
                    return new CharacterT<ModelContentT<ExpressionFrame>>(contentId);
                case 16:
                    return new CharacterT<ModelContentT<Narration>>(contentId);
                default:
                    Assert.DebugFalse();
                    return null;
            }
        }

        /// <summary>
        /// Model content element: 0x7346, a 16-bit class id and content id, a class-specific body,
        /// an optional tag block and the closer 0x7ead.
        /// </summary>
        private ModelContent readModelContent()
        {
            // Reads the body for a content class: class 13, for example, reads an expression and
            // sets it as the content's model, while classes 10, 11, 12 and 16 read a doc object
            // through the typed wrappers. A null result means the body failed.
            ModelContent __createContent(int _classId, int _contentId)
            {
                ModelContent _content = null;
                switch (_classId)
                {
                    case 9: // model
                        var mc = new ModelContentT<Model>(_contentId);
                        // A plain model content needs an actual model: the empty-model result
                        // (true, null) from readModel is rejected here.
                        var (okay, _model) = readModel(mc);
                        if (okay && _model != null)
                        {
                            mc.setModel(_model);
                            _content = mc;
                        }
                        Assert.Debug(_content != null);
                        break;
                    case 10: // block
                        _content = readBlock(new ModelContentT<Block>(_contentId));
                        Assert.Debug(_content != null);
                        break;
                    case 11: // derivation
                        _content = readDerivation(new ModelContentT<Derivation>(_contentId));
                        Assert.Debug(_content != null);
                        break;
                    case 12: // derivation block
                        _content = readDerivationBlock(new ModelContentT<DerivationBlock>(_contentId));
                        Assert.Debug(_content != null);
                        break;
                    case 16: // narration
                        _content = readNarration(new ModelContentT<Narration>(_contentId));
                        Assert.Debug(_content != null);
                        break;
                    case 13: // expression
                        var mce = new ModelContentT<Expression>(_contentId);
                        var _expression = readExpression(mce);
                        if (_expression != null)
                        {
                            mce.setModel(_expression);
                            _content = mce;
                        }
                        Assert.Debug(_content != null);
                        break;
                    case 30: // canvas
                        var mca = new ModelContentT<Canvas>(_contentId);
                        var _canvas = readCanvas(mca);
                        if (_canvas != null)
                        {
                            mca.setModel(_canvas);
                            _content = mca;
                        }
                        Assert.Debug(_content != null);
                        break;
                    case 40: // shape
                        var mcs = new ModelContentT<ShapeModel>(_contentId);
                        var _shape = readShape(mcs);
                        if (_shape != null)
                        {
                            mcs.setModel(_shape);
                            _content = mcs;
                        }
                        Assert.Debug(_content != null);
                        break;
                    default:
                        Assert.DebugFalse();
                        break;
                }
                return _content;

            }

            if (readTag(stream, 0x7346) == null)
            {
                return null;
            }
            // read content class id & offset
            int? clasz = stream.readShort();
            if (clasz == null)
            {
                return null;
            }
            int? contentId = stream.readShort();
            if (contentId == null)
            {
                return null;
            }
            var content = __createContent(clasz.Value, contentId.Value);
            if (content == null)
            {
                return null;
            }
            // Tags follow the body; a missing tag block is accepted but the closer 0x7ead must
            // follow.
            if (readContentTags(content) != null)
            {
                if (confirmReadTag(stream, 0x7ead) != null)
                {
                    return content;
                }
            }
            return null;
        }

        /// <summary>
        /// Peeks at the next tag and reads the model it opens. (true, null) means no model starts
        /// here, which lets readModelChildren end a child list at the first other tag; (false,
        /// null) means the stream ended; otherwise the flag says whether the chosen reader produced
        /// a model.
        /// </summary>
        private (bool, Model) readModel(ModelContent content)
        {
            Model model = null;
            int? head = stream.peekShort();
            if (head.HasValue)
            {
                switch (head.Value)
                {
                    case 0x4d69:
                        model = readDocObject(content);
                        break;
                    case 0x7a39:
                        model = readExpressionModel(content);
                        break;
                    case 0x369c:
                        model = readExpression(content);
                        break;
                    case 0x3de5:
                        model = readShape(content);
                        break;
                    case 0x5500:
                        model = readGenericModel(content);
                        break;
                    case 0x1588:
                        model = readModelRef(content);
                        break;
                    default:
                        // an empty model is allowed
                        return (true, null);
                }
            }
            else
            {
                return (false, null);
            }
            return (model != null, model);
        }

        /// <summary>
        /// Generic model element: 0x5500, a 16-bit class, a 32-bit model id and a key, then style,
        /// class-specific body, child models and the closer 0x333a, read in that order.
        /// </summary>
        private Model readGenericModel(ModelContent content)
        {
            // Only static text (0x7010) and static symbol (0x7013) carry a body; other classes
            // return false, which counts as no body rather than failure because the caller rejects
            // only null.
            bool? readBody(Model _model, int _modelClass)
            {
                switch (_modelClass)
                {
                    case 0x7010:
                        if (!(_model is StaticText)) return null;
                        StaticText _text = _model as StaticText;
                        string txt = readText();
                        if (txt == null) return null;
                        _text.text = txt;
                        break;
                    case 0x7013:
                        if (!(_model is StaticSymbol)) return null;
                        StaticSymbol _symbol = _model as StaticSymbol;
                        var sym = readStaticSymbol();
                        if (!sym.HasValue) return null;
                        _symbol.code = sym;
                        break;
                    default:
                        return false;
                }
                return true;
            }

            if (readTag(stream, 0x5500) == null)
            {
                return null;
            }
            // read content class id & offset
            int? clasz = stream.readShort();
            if (clasz == null)
            {
                return null;
            }
            int? modelId = stream.readInt();
            if (modelId == null)
            {
                return null;
            }
            string keyString = readKey();
            if (keyString == null)
            {
                return null;
            }

            // An unknown class gives null from createGenericModel and fails the element before any
            // style is read.
            Model model = createGenericModel(clasz.Value, modelId.Value, keyString);
            if (model == null)
            {
                return null;
            }

            // Short-circuiting stops at the first part that fails, leaving the stream inside the
            // element.
            if (readModelStyle(content, model) != null &&
                readBody(model, clasz.Value) != null &&
                readModelChildren(content, model) != null)
            {
                if (confirmReadTag(stream, 0x333a) != null)
                {
                    return model;
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a class code to a model type and stores the key read earlier on the new model;
        /// unknown codes give null.
        /// </summary>
        private Model createGenericModel(int modelClass, int modelId, string keyString)
        {
            Model model = null;
            switch (modelClass)
            {
                case 0x7010:
                    model = new StaticText(modelId);
                    break;
                case 0x7013:
                    model = new StaticSymbol(modelId);
                    break;
                case 0x7011:
                    model = new DecorationBox(modelId);
                    break;
                case 0x7012:
                    model = new BackgroundDecoModel(modelId);
                    break;
                case 0x7040:
                    model = new HorizontalBoxModel(modelId);
                    break;
                case 0x7041:
                    model = new VerticalBoxModel(modelId);
                    break;
                case 0x7043:
                    model = new FlowBlock(modelId);
                    break;
                case 0x7070:
                    model = new Canvas(modelId);
                    break;
                default:
                    Assert.DebugFalse();
                    break;
            }
            if (model != null) model.keyString = keyString;
            return model;
        }

        /// <summary>
        /// Reads child models until readModel finds no model start; returns 0 on success and null
        /// on failure. Two child models followed by 0x333a, for example, add two children and stop
        /// with 0x333a still unread.
        /// </summary>
        private int? readModelChildren(ModelContent content, Model model)
        {
            int? __readChildren()
            {
                while (true)
                {
                    var (okay, m) = readModel(content);
                    if (!okay)
                    {
                        return null;
                    }
                    if (m == null)
                    {
                        return 0;
                    }
                    model.addChild(m);
                }
            }

            return __readChildren();
        }

        /// <summary>
        /// Model reference: 0x1588, a 32-bit model id resolved through Model.FindModel, then
        /// 0x5445. An id that FindModel does not resolve fails the reference, so the referenced
        /// model has to be resolvable by the time the reference is read.
        /// </summary>
        private Model readModelRef(ModelContent content)
        {
            if (readTag(stream, 0x1588) == null)
            {
                return null;
            }
            int? mid = stream.readInt();
            if (mid == null)
            {
                return null;
            }
            Model model = Model.FindModel(mid.Value);
            if (model == null)
            {
                return null;
            }
            if (confirmReadTag(stream, 0x5445) != null)
            {
                return model;
            }
            return null;
        }

        // all model tags are single
        private bool readModelTag(ModelContent content, Model model)
        {
            // Collects tag and data pairs until the closer 0x683f; Model.buildTagData may yield
            // several pairs for one code and null for an unknown one.
            List<(Model.Tag, Model.TagData)> __readTags()
            {
                List<(Model.Tag, Model.TagData)> all = new List<(Model.Tag, Model.TagData)>();
                while (true)
                {
                    int? head2 = stream.readShort();
                    if (!head2.HasValue)
                    {
                        return null;
                    }
                    if (head2.Value == 0x683f)
                    {
                        return all;
                    }
                    List<(Model.Tag, Model.TagData)> ts = Model.buildTagData(head2.Value);
                    if (ts == null)
                    {
                        return null;
                    }
                    all.AddRange(ts);
                }
            }

            // Returns true only when a complete 0x6830 block was read; false covers both a missing
            // opener and a malformed block, and _readStyle treats either as a failed style entry.
            if (readTag(stream, 0x6830) != null)
            {
                List<(Model.Tag, Model.TagData)> tags = __readTags();
                if (tags != null)
                {
                    // Pairs with no data are plain flags; the others carry a value object.
                    foreach (var (tag, data) in tags)
                    {
                        if (data == null)
                        {
                            model.attachTag(tag); // attach tag
                        }
                        else
                        {
                            model.attachTagObject(data); // attach tag data
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Optional style section: 0x6000, any number of style entries, then 0x60f0. Returns true
        /// when the section is absent or read in full, and null otherwise.
        /// </summary>
        private bool? readModelStyle(ModelContent content, Model model)
        {
            // Reads the one entry whose opening tag is mark and stores it on the model. A reader
            // that consumed its data but produced no usable value, such as a zero size or a
            // non-positive width bound, still ends in the debug assertion and false.
            bool _readStyle(int mark)
            {
                switch (mark)
                {
                    case 0x6070:
                        PositionSpec? position = readPositionSpec(stream);
                        if (position.HasValue)
                        {
                            model.positionSpec = position;
                            return true;
                        }
                        break;
                    case 0x6300:
                        SizeSpec size = readSizeSpec(stream);
                        if (size != null)
                        {
                            model.sizeSpec = size;
                            return true;
                        }
                        break;
                    case 0x6400:
                        PaddingSpec? padding = readPaddingSpec(stream);
                        if (padding.HasValue)
                        {
                            model.paddingSpec = padding;
                            return true;
                        }
                        break;
                    case 0x6500:
                        WidthBoundSpec? bound = readWidthBoundSpec(stream);
                        if (bound.HasValue)
                        {
                            model.widthBoundSpec = bound;
                            return true;
                        }
                        break;
                    case 0x6600:
                        TextSpec? ts = readTextSpec(stream);
                        if (ts.HasValue)
                        {
                            model.textSpec = ts;
                            return true;
                        }
                        break;
                    case 0x6790:
                        StyleSpec.Color? bg = readBackgroundStyle(stream);
                        if (bg.HasValue)
                        {
                            model.layerSpec.background = bg.Value;
                            return true;
                        }
                        break;
                    case 0x67a0:
                        (StyleSpec.Color, double)? br = readBorderStyle(stream);
                        if (br.HasValue)
                        {
                            var (brc, brw) = br.Value;
                            model.layerSpec.borderColor = brc;
                            model.layerSpec.borderWidth = brw;
                            return true;
                        }
                        break;
                    case 0x67b0:
                        (bool, double)? cr = readCornerStyle(stream);
                        if (cr.HasValue)
                        {
                            var (cra, crl) = cr.Value;
                            model.layerSpec.roundRadiusHeightProportional = cra;
                            model.layerSpec.roundRadius = crl;
                            return true;
                        }
                        break;
                    case 0x67c0:
                        (double, (double, double), double, StyleSpec.Color)? sr = readShadowStyle(stream);
                        if (sr.HasValue)
                        {
                            var (sad, (sax, say), sao, sac) = sr.Value;
                            model.layerSpec.shadowRadius = sad;
                            model.layerSpec.shadowOffset = new Position(sax, say);
                            model.layerSpec.shadowOpacity = sao;
                            model.layerSpec.shadowColor = sac;
                            return true;
                        }
                        break;
                    case 0x6770:
                        Composer.AlignSpec? ca = readComposerAlignSpec(stream);
                        if (ca.HasValue)
                        {
                            model.composerAlignSpec = ca;
                            return true;
                        }
                        break;
                    case 0x6780:
                        Composer.OverflowAlignSpec? cow = readComposerOverflowAlignSpec(stream);
                        if (cow.HasValue)
                        {
                            model.composerOverflowSpec = cow;
                            return true;
                        }
                        break;
                    case 0x603f:
                        LineSpec? ls = readLineSpec(stream);
                        if (ls.HasValue)
                        {
                            model.lineSpec = ls;
                            return true;
                        }
                        break;
                    case 0x6830:
                        return readModelTag(content, model);
                }
                Assert.DebugFalse();
                return false;
            }

            // Peeks each entry's tag: 0x60f0 ends the list successfully and is left for the
            // caller, a known entry that reads correctly continues the loop, and anything else
            // fails the section.
            bool __readStyles()
            {
                while (true)
                {
                    int? head = stream.peekShort();
                    if (!head.HasValue)
                    {
                        Assert.DebugFalse();
                        return false;
                    }
                    switch (head.Value)
                    {
                        case 0x60f0:
                            return true;
                        default:
                            // This break leaves only the switch, so the while loop goes on to the
                            // next entry.
                            if (isStyleDefMark(head.Value) && _readStyle(head.Value))
                            {
                                break;
                            }
                            return false;
                    }
                }
            }

            // read style header
            bool? res = null;
            // eatTag returning null means the stream has ended, which leaves res null.
            bool? hs = eatTag(stream, 0x6000); // confirm if a style section exists
            if (hs.HasValue)
            {
                if (hs.Value)
                {
                    if (__readStyles() &&
                        confirmReadTag(stream, 0x60f0) != null) // end of style section
                    {
                        res = true;
                    }
                }
                else // style section not exists
                {
                    res = true;
                }
            }
            // false is reported as null
            if (res != null && res.Value == false)
            {
                res = null;
            }
            return res;
        }

        // -- DocObject --
        private DocObject readDocObject(ModelContent content)
        {
            // Optional title: 0x678d, then text up to 0x753f. Without the tag the model's title is
            // left unchanged and a non-null result tells the caller the step succeeded; null comes
            // only from unterminated text.
            string __readTitle(ITitledModel block)
            {
                string s0 = null;
                if (eatTagIf(stream, 0x678d))
                {
                    string s1 = readStringUntil(stream, 0x753f);
                    if (s1 != null)
                    {
                        block.title = s1;
                        s0 = s1;
                    }
                }
                else
                {
                    s0 = ""; // empty title
                }
                return s0;
            }

            // Optional sequence index: 0x7000, a 32-bit index and 0x70f0. An absent tag yields 0
            // without touching model.index; a missing index or closer yields null.
            int? __readSequenceIndex(ISequencedModel model)
            {
                int? res = null;
                if (eatTagIf(stream, 0x7000))
                {
                    int? index = stream.readInt();
                    if (index.HasValue)
                    {
                        if (confirmReadTag(stream, 0x70f0) != null)
                        {
                            model.index = index.Value;
                            res = index.Value;
                        }
                    }
                }
                else
                {
                    res = 0; // no sequence number been set
                }
                return res;
            }

            // Reads the style part according to the model type: a Problem first reads its flags,
            // command, variables and editor text before the common style section, an
            // EquivalenceDerivation first reads a required equivalence code, and every other model
            // reads only the style section.
            bool? __readStyle(Model model)
            {
                bool? res = null;
                if (model is Problem)
                {
                    var problem = model as Problem;
                    if (readProblemFlag(problem) != null &&
                        readProblemCommand(problem) != null &&
                        readProblemVariables(problem) != null &&
                        readProblemEditorText(problem) != null &&
                        readModelStyle(content, model) != null)
                    {
                        res = true;
                    }
                }
                else if (model is EquivalenceDerivation)
                {
                    var ed = model as EquivalenceDerivation;
                    // Codes 0x7300..0x7302 replace the equivalence type given at construction; any
                    // other code fails the object.
                    int? eqt = stream.readShort();
                    if (eqt.HasValue)
                    {
                        switch (eqt.Value)
                        {
                            case 0x7300:
                                ed.equivType = EquivalenceDerivation.EquivType.expressionEquiv;
                                break;
                            case 0x7301:
                                ed.equivType = EquivalenceDerivation.EquivType.relationEquiv;
                                break;
                            case 0x7302:
                                ed.equivType = EquivalenceDerivation.EquivType.approachEquiv;
                                break;
                            default:
                                Assert.DebugFalse();
                                return null;
                        }
                        if (readModelStyle(content, model) != null)
                        {
                            res = true;
                        }
                    }
                }
                else
                {
                    if (readModelStyle(content, model) != null)
                    {
                        res = true;
                    }
                }
                return res;
            }

            // Reads whatever follows the style. A peeked closer 0x39f6 means there is nothing to
            // read, reported as false, which __createDocObject still accepts. The branch is chosen
            // by model type, and the first matching check wins.
            bool? __readChildren(Model model)
            {
                bool? res = null;
                int? head = stream.peekShort();
                if (head.HasValue)
                {
                    if (head.Value == 0x39f6)
                    {
                        res = false;
                    }
                    else if (model is InlineText)
                    {
                        InlineText ch = model as InlineText;
                        string text = readText(); // read text body
                        if (text != null)
                        {
                            ch.text = text;
                            res = true;
                        }
                    }
                    else if (model is IExpressionWrapper)
                    {
                        IExpressionWrapper ch = model as IExpressionWrapper;
                        Expression eval = readExpression(content);
                        if (eval != null)
                        {
                            ch.setExpression(eval);
                            res = true;
                        }
                    }
                    else if (model is ProblemText)
                    {
                        ProblemText ch = model as ProblemText;
                        // A problem text stores a required problem type, then the editing
                        // expressions, then ordinary child models, in that stream order.
                        if (readProblemType(ch) != null)
                        {
                            List<Expression> evals = readEditExpressions();
                            if (evals != null)
                            {
                                if (readModelChildren(content, model) != null)
                                {
                                    ch.editExpressions = evals;
                                    if (!extractProblemText) // normal view data reader
                                    {
                                        res = true;
                                    }
                                    else // extracting the problem text only
                                    {
                                        Assert.Debug(__extractProblem == null);
                                        // Only one ProblemText is expected per extracting read;
                                        // false keeps the parse going while the body is recorded.
                                        __extractProblem = ch;
                                        res = false;
                                    }
                                }
                            }
                        }
                    }
                    else if (model is IEditExpressionWrapper)
                    {
                        IEditExpressionWrapper ch = model as IEditExpressionWrapper;
                        List<Expression> evals = readEditExpressions();
                        if (evals != null)
                        {
                            if (readModelChildren(content, model) != null)
                            {
                                ch.editExpressions = evals;
                                res = true;
                            }
                        }
                    }
                    else if (model is DocSection)
                    {
                        DocSection ch = model as DocSection;
                        // A doc section is stored either as a body offset (0x7235, an int, 0x72ab
                        // and a marker int, handed to setBodyOffset without reading children) or
                        // as ordinary child models.
                        if (eatTagIf(stream, 0x7235))
                        {
                            int? offset = stream.readInt();
                            if (offset.HasValue)
                            {
                                if (confirmReadTag(stream, 0x72ab) != null)
                                {
                                    int? marker = stream.readInt();
                                    if (marker.HasValue)
                                    {
                                        ch.setBodyOffset(offset.Value, marker.Value);
                                        res = true;
                                    }
                                }
                            }
                        }
                        else if (readModelChildren(content, model) != null)
                        {
                            res = true;
                        }
                    }
                    else
                    {
                        if (readModelChildren(content, model) != null)
                        {
                            res = true;
                        }
                    }
                }
                else
                {
                    Assert.DebugFalse();
                }
                return res;
            }

            // Creates the object for a class code and reads its parts in stream order: title if
            // titled, sequence index if sequenced, then style, then children. Classes 0x5010,
            // 0x5011 and 0x5070 all build a Block; 0x5032 and unknown codes leave doc null, and
            // null is returned.
            DocObject __createDocObject(int docClass, int modelId, string keyString)
            {
                DocObject doc = null;
                switch (docClass)
                {
                    case 0x5010:
                    case 0x5011:
                        doc = new Block(modelId);
                        break;
                    case 0x5014:
                        doc = new DecoratedBlock(modelId);
                        break;
                    case 0x5040:
                        doc = new MainDocument(modelId);
                        break;
                    case 0x5041:
                        doc = new DocChapter(modelId);
                        break;
                    case 0x5042:
                        if (buildSection)
                        {
                            doc = new Section(modelId);
                        }
                        else
                        {
                            doc = new DocSection(modelId);
                        }
                        break;
                    case 0x5043:
                        doc = new ProblemSet(modelId);
                        break;
                    case 0x5044:
                        doc = new Problem(modelId);
                        break;
                    case 0x5060:
                        doc = new ProblemText(modelId);
                        break;
                    case 0x5061:
                        doc = new ProblemTemplate(modelId);
                        break;
                    case 0x5062:
                        doc = new ProblemEditTemplate(modelId);
                        break;
                    case 0x5070:
                        doc = new Block(modelId);
                        break;
                    case 0x5013:
                        doc = new Paragraph(modelId);
                        break;
                    case 0x5020:
                        doc = new InlineText(modelId);
                        break;
                    case 0x5021:
                        doc = new InlineExpression(modelId);
                        break;
                    case 0x5022:
                        doc = new BlockExpression(modelId);
                        break;
                    case 0x5024:
                        doc = new StaticExpression(modelId);
                        break;
                    case 0x5023:
                        doc = new ExpressionFrame(modelId);
                        break;
                    case 0x5030:
                        doc = new Derivation(modelId);
                        break;
                    case 0x5031:
                        doc = new EquivalenceDerivation(modelId, EquivalenceDerivation.EquivType.expressionEquiv);
                        break;
                    case 0x5032:
                        Assert.DebugFalse();
                        break;
                    case 0x5033:
                        doc = new MultiDerivation(modelId);
                        break;
                    case 0x5034:
                        doc = new Narration(modelId);
                        break;
                }
                if (doc != null)
                {
                    doc.keyString = keyString;
                    if (doc is ITitledModel) // recover corresponding title text
                    {
                        ITitledModel block = doc as ITitledModel;
                        string title = __readTitle(block);
                        if (title == null)
                        {
                            Assert.DebugFalse();
                            return null;
                        }
                    }
                    if (doc is ISequencedModel) // recover corresponding sequence index number
                    {
                        ISequencedModel model = doc as ISequencedModel;
                        if (__readSequenceIndex(model) == null)
                        {
                            Assert.DebugFalse();
                            return null;
                        }
                    }
                    // read styles, then children
                    if (__readStyle(doc) == null ||
                        __readChildren(doc) == null)
                    {
                        Assert.DebugFalse();
                        return null;
                    }
                }
                return doc;
            }

            // Doc object element: 0x4d69, a 16-bit class id, a 32-bit model id and a key, then the
            // class-specific parts read by __createDocObject, then the closer 0x39f6.
            if (readTag(stream, 0x4d69) == null)
            {
                return null;
            }
            int? docClassId = stream.readShort(); // <class id>
            if (docClassId == null)
            {
                return null;
            }
            int? docModelId = stream.readInt(); // <model id>
            if (docModelId == null)
            {
                return null;
            }
            string docKeyString = readKey();
            if (docKeyString == null)
            {
                return null;
            }

            DocObject docObject = __createDocObject(docClassId.Value, docModelId.Value, docKeyString);
            if (docObject == null)
            {
                return null;
            }

            // The closer is checked here, after the children loop has stopped in front of it.
            if (confirmReadTag(stream, 0x39f6) != null)
            {
                return docObject;
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }

        /// <summary>
        /// Reads a doc object into the given content and accepts it only when it is a Block; an
        /// object of any other type fails with a debug assertion.
        /// </summary>
        private ModelContentT<Block> readBlock(ModelContentT<Block> content)
        {
            DocObject doc = readDocObject(content);
            if (doc != null && doc is Block)
            {
                content.setModel(doc as Block);
                return content;
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }

        /// <summary>
        /// Same pattern as readBlock, accepting only a Derivation.
        /// </summary>
        private ModelContentT<Derivation> readDerivation(ModelContentT<Derivation> content)
        {
            DocObject doc = readDocObject(content);
            if (doc != null && doc is Derivation)
            {
                content.setModel(doc as Derivation);
                return content;
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }

        /// <summary>
        /// Same pattern as readBlock, accepting only a DerivationBlock.
        /// </summary>
        private ModelContentT<DerivationBlock> readDerivationBlock(ModelContentT<DerivationBlock> content)
        {
            DocObject doc = readDocObject(content);
            if (doc != null && doc is DerivationBlock)
            {
                content.setModel(doc as DerivationBlock);
                return content;
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }

        /// <summary>
        /// Same pattern as readBlock, accepting only a Narration.
        /// </summary>
        private ModelContentT<Narration> readNarration(ModelContentT<Narration> content)
        {
            DocObject doc = readDocObject(content);
            if (doc != null && doc is Narration)
            {
                content.setModel(doc as Narration);
                return content;
            }
            else
            {
                Assert.DebugFalse();
                return null;
            }
        }

        /// <summary>
        /// Optional key: 0x6993, then text up to 0x7804. A missing tag gives the empty key, while
        /// end of stream or an unterminated key gives null.
        /// </summary>
        private string readKey()
        {
            string s0 = null;
            bool? tag = eatTag(stream, 0x6993);
            if (tag.HasValue)
            {
                if (tag.Value)
                {
                    s0 = readStringUntil(stream, 0x7804);
                }
                else
                {
                    s0 = ""; // empty key
                }
            }
            return s0;
        }

        /// <summary>
        /// Text element: 0x66bd, then characters up to 0x777f; null when the opener is missing or
        /// the text is unterminated.
        /// </summary>
        private string readText()
        {
            if (readTag(stream, 0x66bd) != null)
            {
                string s0 = readStringUntil(stream, 0x777f);
                if (s0 != null)
                {
                    return s0;
                }
            }
            return null;
        }

        /// <summary>
        /// Symbol element: 0x66cd, a 16-bit code that Font.buildDecoratorSymbol must recognise,
        /// then 0x77cf.
        /// </summary>
        private Font.Symbol? readStaticSymbol()
        {
            if (readTag(stream, 0x66cd) == null)
            {
                return null;
            }
            int? sym = stream.readShort();
            if (sym == null)
            {
                return null;
            }
            Font.Symbol? symb = Font.buildDecoratorSymbol(sym.Value);
            if (symb == null)
            {
                return null;
            }
            if (confirmReadTag(stream, 0x77cf) != null)
            {
                return symb;
            }
            return null;
        }

        // problem

        // problem flag tag is optional
        private bool? readProblemFlag(Problem problem)
        {
            // The three flags are checked in this fixed order, and each is consumed only when it
            // is next, so they must appear in that order: if 0x7185 came before 0x7181, 0x7181
            // would be left unread for the next reader. Flags are only ever set, never cleared.
            if (eatTagIf(stream, 0x7181))
            {
                problem.paid = true;
            }
            if (eatTagIf(stream, 0x7185))
            {
                problem.solutionEmpty = true;
            }
            if (eatTagIf(stream, 0x7186))
            {
                problem.solutionError = true;
            }
            return true;
        }

        private bool? readProblemCommand(Problem problem)
        {
            return true;
        }

        // variables tag is optional
        private bool? readProblemVariables(Problem problem)
        {
            // Each variable is prefixed by 0x1100 and read by readVariable; the first other tag
            // ends the list and is left for the closer check.
            List<VariableExpression> __readVars()
            {
                List<VariableExpression> res = new List<VariableExpression>();
                while (true)
                {
                    bool? hs = eatTag(stream, 0x1100);
                    if (!hs.HasValue)
                    {
                        return null;
                    }
                    if (!hs.Value)
                    {
                        return res;
                    }
                    VariableExpression v = readVariable();
                    if (v == null)
                    {
                        return null;
                    }
                    res.Add(v);
                }
            }

            bool? result = null;
            // Optional variables block: 0x7190, the variables, then 0x7171. Returns false when
            // absent, which __readStyle still accepts, true when read, and null on error or end of
            // stream.
            bool? hasVars = eatTag(stream, 0x7190);
            if (hasVars.HasValue)
            {
                if (hasVars.Value)
                {
                    List<VariableExpression> vars = __readVars();
                    if (vars == null || confirmReadTag(stream, 0x7171) == null)
                    {
                        Assert.DebugFalse();
                        return null;
                    }
                    problem.variables = vars;
                }
                result = hasVars.Value;
            }
            return result;
        }

        // this title is optional
        private bool? readProblemEditorText(Problem problem)
        {
            return true;
        }

        // the problem text type is required
        private bool? readProblemType(ProblemText problem)
        {
            // Required 16-bit problem type mapped through Problem.commandApply; an unmapped value
            // fails the problem text.
            int? res = stream.readShort();
            if (!res.HasValue)
            {
                return null;
            }
            Problem.Command? cmd = Problem.commandApply(res.Value);
            if (!cmd.HasValue)
            {
                return null;
            }
            problem.command = cmd.Value; // assign
            return true;
        }

        // -- expressions --

        private bool isExpressionStartTag(int mark)
        {
            // Tags accepted by readExpression: a wrapped expression model or a bare expression
            // body.
            return mark == 0x7a39 || mark == 0x369c;
        }

        /// <summary>
        /// Chooses between the wrapped form (0x7a39, with its own style section) and a bare body
        /// (0x369c) by peeking; any other tag gives null after a debug assertion.
        /// </summary>
        private Expression readExpression(ModelContent content)
        {
            Expression res = null;
            int? head = stream.peekShort();
            if (head.HasValue)
            {
                if (head.Value == 0x7a39)
                {
                    res = readExpressionModel(content);
                }
                else if (head.Value == 0x369c)
                {
                    res = readExpressionBody(content);
                }
            }
            Assert.Debug(res != null);
            return res;
        }

        /// <summary>
        /// Wrapped expression: 0x7a39, an expression body, a style section stored on the
        /// expression, and the closer 0x7a80.
        /// </summary>
        private Expression readExpressionModel(ModelContent content)
        {
            bool? head = eatTag(stream, 0x7a39);
            if (!head.HasValue || !head.Value)
            {
                return null;
            }
            Expression ev = readExpressionBody(content);
            if (ev == null)
            {
                return null;
            }
            if (readModelStyle(null, ev) == null ||
                readTag(stream, 0x7a80) == null)
            {
                return null;
            }
            return ev;
        }

        /// <summary>
        /// Expression body: 0x369c, then either a reference (0x1400) or a full expression, then
        /// 0x6396. A reference that resolves to nothing gives null before the closer is read.
        /// </summary>
        private Expression readExpressionBody(ModelContent content)
        {
            if (readTag(stream, 0x369c) == null)
            {
                return null;
            }
            Expression ev = null;
            int? head = stream.peekShort();
            if (head.HasValue)
            {
                if (head.Value == 0x1400)
                {
                    ev = readExpressionRef(content);
                }
                else
                {
                    ev = __readExpression();
                }
            }

            if (ev != null)
            {
                if (confirmReadTag(stream, 0x6396) != null)
                {
                    return ev;
                }
                else
                {
                    Assert.DebugFalse();
                    return null;
                }
            }
            return null;

            // Full expression: a 32-bit model id, a create reason code, a dependency block, a tag
            // block, a 16-bit type and a type-specific payload. Id, reason, dependencies and tags
            // are read first but applied only once the typed expression exists.
            Expression __readExpression()
            {
                int? modelId = stream.readInt();
                if (modelId == null)
                {
                    return null;
                }
                int? cr = stream.readShort();
                if (!cr.HasValue)
                {
                    return null;
                }
                Expression.CreateReason? reason = Expression.createReasonApply(cr.Value);
                if (!reason.HasValue)
                {
                    return null;
                }
                List<Expression.Dependency> deps = readExpressionDependency(content);
                if (deps == null)
                {
                    return null;
                }
                // read tags
                List<(Model.Tag, Model.TagData)> tags = readExpressionTags();
                if (tags == null)
                {
                    return null;
                }
                // create expression
                int? ty = stream.readShort(); // type
                if (ty == null)
                {
                    return null;
                }
                // Known leaf types have fixed codes; every other code is treated as a functor code
                // and handed to readFunctional, which fails for functors it cannot map.
                switch (ty.Value)
                {
                    case 0x1100:
                        {
                            ev = readVariable();
                        }
                        break;
                    case 0x1101:
                        {
                            ev = readTextVariable();
                        }
                        break;
                    case 0x1200:
                        {
                            ev = readNumber();
                        }
                        break;
                    case 0x12f0:
                        {
                            ev = readDecimalNumber();
                        }
                        break;
                    case 0x1500:
                        {
                            ev = readFloat();
                        }
                        break;
                    case 0x1900:
                        {
                            ev = readWord();
                        }
                        break;
                    default:
                        {
                            ev = readFunctional(content, ty.Value);
                        }
                        break;
                }

                if (ev != null)
                {
                    ev.modelId = modelId.Value;
                    ev.createReason = reason.Value;
                    ev.addDependencies(deps);        // attach dependencies
                    foreach (var (tag, data) in tags)
                    {
                        if (data == null)
                        {
                            ev.attachTag(tag); // attach tag
                        }
                        else
                        {
                            ev.attachTagObject(data); // attach tag data
                        }
                    }
                    return ev; // return combined expression
                }
                else
                {
                    Assert.DebugFalse();
                    return null;
                }
            }
        }

        /// <summary>
        /// Resolves an expression id in scope order: a positive content id searches that content's
        /// model through Content.findContent; otherwise the current content is searched, then the
        /// innermost character. Anything still unresolved falls back to the global
        /// Expression.FindExpression, so a positive content id without a match also ends there.
        /// </summary>
        private Expression findTargetExpression(ModelContent content, int contentId, int evalId)
        {
            Expression target = null;
            if (contentId > 0)
            {
                Content cntx = Content.findContent(contentId);
                if (cntx != null)
                {
                    Model mdl = cntx.getModel();
                    if (mdl != null)
                    {
                        target = mdl.findExpression(evalId);
                    }
                }
            }
            else if (content != null)
            {
                Expression eval = content.findExpression(evalId);
                if (eval != null)
                {
                    target = eval;
                }
                else
                {
                    var _character = contextChracter;
                    if (_character != null)
                    {
                        target = _character.findExpression(evalId);
                    }
                }
            }
            if (target == null)
            {
                target = Expression.FindExpression(evalId);
            }
            return target;
        }

        // dependencies tag is optional
        private List<Expression.Dependency> readExpressionDependency(ModelContent content)
        {
            // Each entry is a dependency type code, a part code, a 16-bit content id and a 32-bit
            // model id, repeated until 0x584f. An entry whose target cannot be found is consumed
            // and skipped, while an unknown type or part code fails the whole list.
            List<Expression.Dependency> __readDeps()
            {
                List<Expression.Dependency> deps = new List<Expression.Dependency>();
                while (true)
                {
                    int? head2 = stream.readShort();
                    if (!head2.HasValue)
                    {
                        return null;
                    }
                    if (head2.Value == 0x584f)
                    {
                        return deps;
                    }
                    Expression.Dependency.Type? type = Expression.Dependency.typeApply(head2.Value);
                    if (!type.HasValue)
                    {
                        return null;
                    }
                    int? head3 = stream.readShort();
                    if (!head3.HasValue)
                    {
                        return null;
                    }
                    Expression.Dependency.Part? part = Expression.Dependency.partApply(head3.Value);
                    if (!part.HasValue)
                    {
                        return null;
                    }
                    int? contentId = stream.readShort(); // content id
                    if (contentId == null)
                    {
                        return null;
                    }
                    int? modelId = stream.readInt();
                    if (!modelId.HasValue)
                    {
                        return null;
                    }
                    Expression target = findTargetExpression(content, contentId.Value, modelId.Value);
                    if (target != null)
                    {
                        deps.Add(new Expression.Dependency(target, type.Value, part.Value));
                    }
                }
            }

            // An absent block gives an empty list and end of stream gives null, so callers reject
            // only null.
            bool? hs = eatTag(stream, 0x5aab);
            if (hs.HasValue)
            {
                if (hs.Value)
                {
                    return __readDeps();
                }
                else
                {
                    return new List<Expression.Dependency>(); // empty dependency list
                }
            }
            return null;
        }

        // tags are optional
        private List<(Model.Tag, Model.TagData)> readExpressionTags()
        {
            // Collects tags until 0x663f; each code is mapped by Expression.tagApply, and an
            // unknown one fails the list.
            List<(Model.Tag, Model.TagData)> __readTags()
            {
                List<(Model.Tag, Model.TagData)> tvvs = new List<(Model.Tag, Model.TagData)>();
                while (true)
                {
                    int? head2 = stream.readShort();
                    if (!head2.HasValue)
                    {
                        return null;
                    }
                    if (head2.Value == 0x663f)
                    {
                        return tvvs;
                    }
                    var tv = Expression.tagApply(head2.Value);
                    if (!tv.HasValue)
                    {
                        return null;
                    }
                    tvvs.Add(tv.Value);
                }
            }

            // Same optional pattern as the dependency block, opened by 0x663b.
            bool? hs = eatTag(stream, 0x663b);
            if (hs.HasValue)
            {
                if (hs.Value)
                {
                    return __readTags();
                }
                else
                {
                    return new List<(Model.Tag, Model.TagData)>(); // empty tag for expression
                }
            }
            return null;
        }

        /// <summary>
        /// Reference: 0x1400, a 16-bit content id and a 32-bit expression id, resolved through
        /// findTargetExpression; it has no closer of its own, the body's 0x6396 follows.
        /// </summary>
        private Expression readExpressionRef(ModelContent content)
        {
            if (readTag(stream, 0x1400, true) == null)
            {
                return null;
            }
            int? contentId = stream.readShort(); // content id
            if (contentId == null)
            {
                return null;
            }
            int? evalId = stream.readInt(); // read expression id
            if (evalId == null)
            {
                return null;
            }
            Expression target = findTargetExpression(content, contentId.Value, evalId.Value);
            return target; // may be null
        }

        /// <summary>
        /// Named variable built from a text element: the text becomes the name, with a blank
        /// character, no symbol and the number value type.
        /// </summary>
        private VariableExpression readTextVariable()
        {
            string text = readText();
            if (text != null)
            {
                return new VariableExpression(' ', Font.Symbol.symbolUndefined, text,
                    Expression.ValueType.typeNumberValue);
            }
            return null;
        }

        /// <summary>
        /// A value type code, then a 16-bit code that is either an ASCII letter or a symbol code
        /// for Font.symbolApply.
        /// </summary>
        private VariableExpression readVariable()
        {
            int? ty = stream.readShort(); // variable type
            if (ty == null)
            {
                return null;
            }
            Expression.ValueType? type = Expression.valueTypeApply(ty.Value);
            if (!type.HasValue)
            {
                return null;
            }
            int? head = stream.readShort(); // code a~z, A~Z or symbol
            if (head == null)
            {
                return null;
            }
            // Codes 97..122 and 65..90 are 'a'..'z' and 'A'..'Z'; 120, for example, gives the
            // variable 'x' with no symbol.
            if ((97 <= head.Value && head.Value <= 122) || (65 <= head.Value && head.Value <= 90))
            {
                // ascii letter
                return new VariableExpression((char)head.Value, Font.Symbol.symbolUndefined, "",
                    type.Value);
            }
            // Non-letter codes must be known to Font.symbolApply; otherwise the variable, and the
            // expression around it, fails.
            Font.Symbol? sym = Font.symbolApply(head.Value); // greeks or symbol
            if (sym.HasValue)
            {
                return new VariableExpression(' ', sym.Value, "", type.Value);
            }
            return null;
        }

        /// <summary>
        /// Integer literal: one 32-bit value, passed on with a second argument of 0.
        /// </summary>
        private NumberExpression readNumber()
        {
            int? ii = stream.readInt(); // number
            if (ii.HasValue)
            {
                return new NumberExpression(ii.Value, 0);
            }
            return null;
        }

        /// <summary>
        /// Two 32-bit values are read and passed to NumberExpression in stream order.
        /// </summary>
        private NumberExpression readDecimalNumber()
        {
            int? ii = stream.readInt(); // number
            if (ii == null)
            {
                return null;
            }
            int? km = stream.readInt();
            if (km == null)
            {
                return null;
            }
            return new NumberExpression(ii.Value, km.Value);
        }

        /// <summary>
        /// Real literal: a 16-bit marker whose non-zero value becomes the constructor's flag, the
        /// digits as a text element, then a 32-bit count.
        /// </summary>
        private RealExpression readFloat()
        {
            int? head = stream.readShort(); // negative marker
            if (head == null)
            {
                return null;
            }
            string v = readText();
            if (v == null)
            {
                return null;
            }
            int? km = stream.readInt(); // significant digits
            return km != null ? new RealExpression(head.Value != 0, v, km.Value) : null;
        }

        // variable length for different functor
        private Expression readFunctional(ModelContent content, int funct)
        {
            // Child expressions follow the functor while the next tag starts an expression; the
            // first other tag ends the list and is left for the body closer.
            List<Expression> __readChildExprs()
            {
                List<Expression> res = new List<Expression>();
                while (true)
                {
                    int? head = stream.peekShort();
                    if (!head.HasValue)
                    {
                        return null;
                    }
                    if (!isExpressionStartTag(head.Value))
                    {
                        return res;
                    }
                    Expression ch = readExpression(content);
                    if (ch == null)
                    {
                        return null;
                    }
                    res.Add(ch);
                }
            }

            // read functor parameter, and attach it to FunctionExpression
            FunctionExpression readFunctionParams(Functor f)
            {
                // Matrix functor: three 16-bit counts follow and are stored as tag values; the
                // side column count is attached only when above zero, so a 3x3 matrix with 0 side
                // columns carries two tags.
                if (f == MatrixComposerFunctor.instance)       // respect the singleton object
                {
                    int? rowCount = stream.readShort(); // rows of matrix
                    if (rowCount == null)
                    {
                        return null;
                    }
                    int? columCount = stream.readShort(); // columns of matrix
                    if (columCount == null)
                    {
                        return null;
                    }
                    int? sideColumnCount = stream.readShort(); // columns of side columns
                    if (sideColumnCount == null)
                    {
                        return null;
                    }
                    FunctionExpression fex = new FunctionExpression(f);
                    // attach matrix parameters
                    fex.attachTagObject(new Model.TagIntValue(Model.Tag.tagMatrixRowCount, rowCount.Value));
                    fex.attachTagObject(new Model.TagIntValue(Model.Tag.tagMatrixColumnCount, columCount.Value));
                    if (sideColumnCount.Value > 0)
                    {
                        fex.attachTagObject(new Model.TagIntValue(Model.Tag.tagMatrixSideColumnCount,
                            sideColumnCount.Value));
                    }
                    return fex;
                }
                else if (f == FunctionPhraseFunctor.instance)
                {
                    // Phrase functor: the phrase id is framed by 0x30ab and 0x30ac and must pass
                    // FunctionPhraseId.valid.
                    if (readTag(stream, 0x30ab, true) == null)
                    {
                        return null;
                    }
                    int? paraId = stream.readShort(); // phrase parameter
                    if (paraId == null || !Expression.FunctionPhraseId.valid(paraId.Value))
                    {
                        return null; // invalid phrase parameter
                    }
                    if (readTag(stream, 0x30ac, true) == null)
                    {
                        return null;
                    }
                    FunctionExpression fex = new FunctionExpression(f);
                    // attach phrase parameter
                    fex.attachTagObject(new Model.TagIntValue(Model.Tag.tagFunctionPhraseId, paraId.Value));
                    return fex;
                }
                else
                {
                    return new FunctionExpression(f); // all others functor
                }
            }

            // Functor.apply maps the type code; an unknown code gives null and fails the
            // expression.
            Functor f0 = Functor.apply(funct);
            if (f0 == null)
            {
                return null;
            }
            FunctionExpression fx = readFunctionParams(f0);
            if (fx == null)
            {
                return null; // invalid functional expression
            }
            List<Expression> childs = __readChildExprs();
            if (childs == null)
            {
                return null;
            }
            // Children are added after the parameters, matching the stream, where parameters come
            // before child expressions.
            fx.addChilds(new List<Model>(childs));
            return fx;
        }

        /// <summary>
        /// Word literal made from a text element; null when the text fails.
        /// </summary>
        private WordExpression readWord()
        {
            string v = readText();
            return v != null ? new WordExpression(v) : null;
        }

        /// <summary>
        /// Optional editing expression block: 0x675a, the expressions, then 0x7230. An absent block
        /// gives an empty list and end of stream gives null.
        /// </summary>
        private List<Expression> readEditExpressions()
        {
            List<Expression> __readExprs()
            {
                List<Expression> evvs = new List<Expression>();
                while (true)
                {
                    int? head = stream.peekShort();
                    if (!head.HasValue)
                    {
                        return null;
                    }
                    // The end tag is peeked here and then consumed; anything else must start an
                    // expression or the list fails.
                    if (head.Value == 0x7230)
                    {
                        stream.readShort();
                        return evvs;
                    }
                    Expression ev = readExpression(null); // editing expression never has content
                    if (ev == null)
                    {
                        return null;
                    }
                    evvs.Add(ev);
                }
            }

            bool? hs = eatTag(stream, 0x675a);
            if (hs.HasValue)
            {
                if (hs.Value)
                {
                    return __readExprs();
                }
                else
                {
                    return new List<Expression>(); // empty editing expression
                }
            }
            return null;
        }

        /// <summary>
        /// Canvas content goes through readModel, so it must be a model element that yields a
        /// Canvas, such as a generic model of class 0x7070; any other model type gives null.
        /// </summary>
        private Canvas readCanvas(ModelContent content)
        {
            var (okay, mdl) = readModel(content);
            return okay && mdl != null && mdl is Canvas ? (Canvas)mdl : null;
        }

        /// <summary>
        /// Shape element: 0x3de5, 0x6010, a 32-bit model id, the path shape, then 0x1705.
        /// </summary>
        private ShapeModel readShape(ModelContent content)
        {
            if (readTag(stream, 0x3de5) == null)
            {
                return null;
            }
            int? head = stream.readShort();
            if (!(head == 0x6010))
            {
                return null;
            }
            int? modelId = stream.readInt(); // model id
            if (modelId == null)
            {
                return null;
            }
            ShapeModel res = readPathShape(content, modelId.Value);
            if (res == null)
            {
                return null;
            }
            if (confirmReadTag(stream, 0x1705) != null)
            {
                return res;
            }
            return null;
        }

        /// <summary>
        /// Builds a ShapeModel around a new Shape, reads its style section and then its paths; the
        /// style has to come first in the stream.
        /// </summary>
        private ShapeModel readPathShape(ModelContent content, int modelId)
        {
            // Reads render paths (0x6200) and flex paths (0x6a00) in any mix until another tag
            // appears; one failed path or end of stream makes the list null.
            List<Path> __readPaths()
            {
                List<Path> paths = new List<Path>();
                while (true)
                {
                    int? head = stream.peekShort();
                    if (!head.HasValue)
                    {
                        return null;
                    }
                    if (head.Value == 0x6200)
                    {
                        Path path = readRenderPath(stream);
                        if (path == null)
                        {
                            return null;
                        }
                        paths.Add(path);
                    }
                    else if (head.Value == 0x6a00)
                    {
                        FlexPath path = readFlexPath(stream);
                        if (path == null)
                        {
                            return null;
                        }
                        paths.Add(path);
                    }
                    else
                    {
                        return paths;
                    }
                }
            }

            ShapeModel shape = new ShapeModel(new Shape(), modelId);
            if (readModelStyle(content, shape) == null)
            {
                return null;
            }
            // read paths in shape
            List<Path> allPaths = __readPaths();
            if (allPaths == null)
            {
                return null;
            }
            // The separate paths read from the stream are combined by Path.mergePaths before being
            // stored on the shape.
            shape.paths = Path.mergePaths(allPaths);
            return shape;
        }
    }
}
