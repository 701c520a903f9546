/*
 * Leaf model holding a string that a TextView displays. The styled constructor also builds a
 * TextSpec, and a null color there becomes Color.None.
 */
namespace FXCore
{
    public class StaticText : LeafModel
    {
        public string text { get; set; }

        public StaticText() : base()
        {
            // Text starts empty rather than null.
            text = "";
        }

        public StaticText(int modelId) : base(modelId)
        {
            text = "";
        }

        public StaticText(string text, Font.TypeFace typeFace = Font.TypeFace.unspecifiedFace, Font.TypeStyle typeStyle = Font.TypeStyle.unspecifiedStyle, int typeSize = -1, StyleSpec.Color? textColor = null) : base()
        {
            this.text = text;
            var face = typeFace;
            var style = typeStyle;
            var size = typeSize;
            var color = textColor;
            this.textSpec = new TextSpec(face, style, size, (color.HasValue ? color.GetValueOrDefault() : StyleSpec.Color.None));
        }

        public override View createView(ViewModel viewModel)
        {
            return new TextView(viewModel, text);
        }

        public override bool sameNode(Model other)
        {
            // Only the text is compared, not the text spec, so "a" in red and "a" in blue count as
            // the same node.
            return other is StaticText ot && text == ot.text;
        }
    }
}
