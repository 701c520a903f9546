/*
 * Builds the on-screen view for one keyboard key: a rounded shadow box, a rounded background box,
 * and either a text label (optionally with a smaller comment label below it) or an image, all
 * placed in an absolute layout sized to the key's content bound. The constructor positions the
 * view, picks colours from the per-key info in KeyBoardView.keyInfos, then calls
 * updateButtonLabel, which fills labelView, commentView or imageView. A tap on the label, image or
 * comment passes this view to the keyboard's dispatchKeyClick. updateButton re-applies the current
 * content bound to the view and its existing children.
 */
using System;
using Xamarin.Forms;
using FXCore;
using Size = FXCore.Size;

namespace FXFront
{
    public class KeyButtonView : AbsoluteLayout
    {
        public readonly KeyRowView keyRowView;
        public readonly KeyButton keyButton;
        /// <summary>
        /// From one call to updateButtonLabel, at most one of labelView and imageView is set; text
        /// wins over an image.
        /// </summary>
        Xamarin.Forms.Image imageView;
        Label labelView;
        Label commentView;
        /// <summary>
        /// The two boxes are created only when key is non-null, which is why updateButton checks
        /// both for null.
        /// </summary>
        BoxView backgroundView;
        BoxView backgroundShadowView;
        public Key key { get { return keyButton.key; } }
        /// <summary>
        /// Width and height of the content bound, shared by child layouts and font sizing in
        /// updateButtonLabel; zero when the bound is missing.
        /// </summary>
        Size buttonSize;
        public KeyButtonView(KeyRowView keyRowView, KeyButton keyButton)
        {
            this.keyRowView = keyRowView;
            this.keyButton = keyButton;
            // The view takes its bounds from the button's content bound; a missing bound trips the
            // assert and leaves a zero size, so every child bound and font size derived from it is
            // zero.
            if (keyButton.contentBound != null)
            {
                SetLayoutBounds(this, keyButton.contentBound.Value.xfRectangle);
                buttonSize = keyButton.contentBound.Value.size;
            }
            else
            {
                Assert.False();
                buttonSize = new Size();
            }

            // keyInfo stays null when the key is null or has no entry, and the colour and label
            // helpers then fall back to their defaults.
            var keyInfo = (key != null) ? KeyBoardView.keyInfos.ContainsKey(key) ? KeyBoardView.keyInfos[key] : null : null;

            if (key != null)
            {
                {
                    backgroundShadowView = new BoxView();
                    backgroundShadowView.CornerRadius = 4.0;
                    Children.Add(backgroundShadowView);
                
                    backgroundView = new BoxView();
                    backgroundView.CornerRadius = 4.0;
                    // Control keys put the shadow under the whole button and inset the background
                    // half a point on each side, leaving an outline; other keys shift the shadow
                    // down one point and right half a point. For a 40x30 key: control gives shadow
                    // 0,0,40,30 and background 0.5,0.5,39,29; others give shadow 0.5,1,39.5,29 and
                    // background 0,0,39.5,29.
                    if (key is ControlKey)
                    {
                        SetLayoutBounds(backgroundShadowView, new Rectangle(0, 0, 
                            buttonSize.width, buttonSize.height));
                        SetLayoutBounds(backgroundView, new Rectangle(0.5, 0.5, 
                            buttonSize.width - 1, buttonSize.height - 1));
                    }
                    else
                    {
                        SetLayoutBounds(backgroundShadowView, new Rectangle(0.5, 1.0, 
                            buttonSize.width - 0.5, buttonSize.height - 1));
                        SetLayoutBounds(backgroundView, new Rectangle(0, 0, 
                            buttonSize.width - 0.5, buttonSize.height - 1));
                    }
                    // Default shadow is a dark translucent grey; it is replaced below when the
                    // background is dark.
                    backgroundShadowView.Color = new Color(0.2, 0.2, 0.2, 0.7);
                    var backgroundColor = buttonBackroundColor(keyInfo);
                    if (backgroundColor != null)
                    {
                        backgroundView.Color = Utility.xfColor(backgroundColor.Value);
                    
                        // Keys in the control-key row replace the looked-up colour with the light
                        // theme colour, but the luminance test below still uses the looked-up
                        // colour.
                        if (inControlKeyRow) {
                            backgroundView.Color = Utility.xfColor(StyleSpec.Color.littleLlightThemeColor);
                        }

                        // Backgrounds with luminance below 0.5 get a light translucent shadow so
                        // the edge stays visible.
                        if (backgroundColor.Value.luminance < 0.5)
                        {
                            backgroundShadowView.Color = new Xamarin.Forms.Color(0.9, 0.9, 0.9, 0.7);
                        }
                    }
                    else
                    {
                        Assert.False();
                    }
                    // Added after the shadow, so the background is drawn on top of it.
                    Children.Add(backgroundView);
                }
            }
            // Must run after buttonSize is set, because the label's font sizes and bounds are
            // derived from it.
            updateButtonLabel(keyInfo);
            // One recognizer is shared by the label or image and the comment, so a tap on any of
            // them dispatches the same key click; a key that yields neither label nor image gets
            // no tap handling and reaches Assert.Break.
            if (labelView != null || imageView != null)
            {
                var recognizer = new TapGestureRecognizer();
                recognizer.Tapped += (s, e) =>
                {
                    keyRowView.keyboardView.dispatchKeyClick(this);
                };

                if (labelView != null)
                {
                    labelView.GestureRecognizers.Add(recognizer);
                    Children.Add(labelView);
                }
                else
                { 
                    imageView.GestureRecognizers.Add(recognizer);
                    Children.Add(imageView);
                }

                if (commentView != null)
                {
                    commentView.GestureRecognizers.Add(recognizer);
                    Children.Add(commentView);
                }
            }
            else
            {
                Assert.Break();
            }
        }
        public bool inControlKeyRow
        {
            get
            {
                return keyRowView is ControlKeyRowView;
            }
        }

        public bool inOptionKeyRow
        {
            get
            {
                return keyRowView is OptionKeyRowView;
            }
        }
        /// <summary>
        /// Null only when there is no key; otherwise the info's background colour, or white when
        /// the info or its colour is absent.
        /// </summary>
        StyleSpec.Color? buttonBackroundColor(Product.KeyInfo keyInfo)
        {
            return (key != null)? keyInfo?.backgroundColor ?? StyleSpec.Color.White
               : null as StyleSpec.Color?;
        }
        /// <summary>
        /// Precedence: an explicit text colour in keyInfo, then the theme colour for control keys,
        /// then black; null when there is no key.
        /// </summary>
        StyleSpec.Color? keyTextColor(Product.KeyInfo keyInfo)
        {
            if (key != null)
            {
                if (keyInfo?.keyTextColor != null)
                {
                    return keyInfo.keyTextColor;
                }
                else
                {
                    if (key is ControlKey)
                    {
                        return StyleSpec.Color.themeColor;
                    }
                    else
                    {
                        return StyleSpec.Color.Black;
                    }
                }
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Re-reads the content bound and re-lays out the existing child views without recreating
        /// them, so fonts keep the sizes chosen at construction.
        /// </summary>
        public void updateButton()
        {
            if (keyButton.contentBound != null)
            {
                SetLayoutBounds(this, keyButton.contentBound.Value.xfRectangle);
                buttonSize = keyButton.contentBound.Value.size;
            }
            else
            {
                Assert.False();
                buttonSize = new Size();
            }
            if (backgroundView != null && backgroundShadowView != null)
            {
                if (key is ControlKey)
                {
                    SetLayoutBounds(backgroundShadowView, new Rectangle(0, 0, 
                        buttonSize.width, buttonSize.height));
                    SetLayoutBounds(backgroundView, new Rectangle(0.5, 0.5, 
                        buttonSize.width - 1, buttonSize.height - 1));
                }
                else
                {
                    SetLayoutBounds(backgroundShadowView, new Rectangle(0.5, 1.0, 
                        buttonSize.width - 0.5, buttonSize.height - 1));
                    SetLayoutBounds(backgroundView, new Rectangle(0, 0, 
                        buttonSize.width - 0.5, buttonSize.height - 1));
                }
            }
            // Label takes the top 80% and the comment the band from 60% to the bottom, so they
            // overlap by 20%; for a height of 50 the label spans 0 to 40 and the comment 30 to 50.
            if (commentView != null && labelView != null)
            {
                SetLayoutBounds(labelView,
                    new Rectangle(0, 0, buttonSize.width, buttonSize.height * 0.8));
                SetLayoutBounds(commentView,
                    new Rectangle(0, buttonSize.height * 0.6, buttonSize.width, buttonSize.height * 0.4));
            }
            else
            {
                if (labelView != null)
                {
                    SetLayoutBounds(labelView, new Rectangle(0, 0, buttonSize.width, buttonSize.height));
                }
                if (imageView != null)
                {
                    SetLayoutBounds(imageView, new Rectangle(0, 0, buttonSize.width, buttonSize.height));
                }
            }
        }
        /// <summary>
        /// Builds a new label, plus a comment or image where needed, and stores them in the fields;
        /// adding them to Children is left to the caller. Text from keyInfo takes priority over
        /// anything derived from the key's type.
        /// </summary>
        void updateButtonLabel(Product.KeyInfo keyInfo, bool updateOnly = false)
        {
            Xamarin.Forms.Image image = null;

            var label = new Label();
            label.Text = null;
            label.HorizontalTextAlignment = TextAlignment.Center;
            label.VerticalTextAlignment = TextAlignment.Center;
 
            // Base font size is half the button height, for example 30 for a 60-point key; the
            // branches below scale it.
            double unitFontSize = buttonSize.height * 0.5;
            label.FontSize = unitFontSize;
            var keyText = keyInfo?.keyText;
            if (keyText != null)
            {
                label.FontFamily = Font.FamilyName(Font.fontFile(keyInfo.keyFont));
                label.Text = keyText;
               
                Xamarin.Forms.Label ccomentLabel = null;
                if (keyInfo.comment != null)
                {
                    ccomentLabel = new Xamarin.Forms.Label();
                    ccomentLabel.FontFamily = Font.FamilyName(Font.fontFile(keyInfo.keyCommentFont));
                    ccomentLabel.HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center;
                    ccomentLabel.VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center;
                    ccomentLabel.Text = keyInfo.comment;
                    // With a comment, the main text uses 0.95 and the comment 0.4 of the base,
                    // each times the key's own size factor; a 60-point key with factors of 1 gives
                    // 28.5 and 12.
                    label.FontSize = unitFontSize * 0.95 * keyInfo.keyFontSize;
                    ccomentLabel.FontSize = unitFontSize * 0.4 * keyInfo.keyCommentFontSize;

                    Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(label,
                        new Xamarin.Forms.Rectangle(0, 0, buttonSize.width, buttonSize.height * 0.8));
                    Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(ccomentLabel,
                        new Xamarin.Forms.Rectangle(0, buttonSize.height * 0.6, buttonSize.width, buttonSize.height * 0.4));
                }
                else
                {
                    label.FontSize = unitFontSize * keyInfo.keyFontSize;

                    Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(label,
                        new Xamarin.Forms.Rectangle(0, 0, buttonSize.width, buttonSize.height));
                }

                // The same text colour is applied to the comment so both lines match.
                var keyTextColor = this.keyTextColor(keyInfo);
                if (keyTextColor != null)
                {
                    var color = Utility.xfColor(keyTextColor.Value);
                    label.TextColor = color;
                    if (ccomentLabel != null)
                    {
                        ccomentLabel.TextColor = color;
                    }
                }

                this.labelView = label;
                this.commentView = ccomentLabel;
                // Returns early so the key-type defaults below never override text supplied by
                // keyInfo.
                return;
            }
            // Without info text, the key's type decides text and font; a branch that has nothing
            // to show leaves label.Text null.
            switch (key)
            {
                case DigitKey digitKey:
                // With updateOnly set, text and images are not assigned and only the font choices
                // apply.
                if (!updateOnly)
                    {
                        label.Text = digitKey.digit.ToString();
                    }
                    label.FontFamily = Font.FamilyName(FontFile.freeSerifRegular);
                    break;

                case AlphabetKey alphaKey:
                    if (!updateOnly)
                    {
                        label.Text = alphaKey.character.ToString();
                    }
                    label.FontFamily = Font.FamilyName(FontFile.freeSerifItalic);
                    break;

                case SymbolKey symbolKey:
                    if (!updateOnly)
                    {
                        var unicode = FXCore.Font.unicode(symbolKey.symbol);
                        if (unicode != null)
                        {
                            label.Text = Char.ConvertFromUtf32((int)unicode);
                        }
                        else
                        {
                            Assert.False();
                        }
                    }
                    // The symbol named infinity uses the upright face; every other symbol is
                    // italic.
                    if (symbolKey.str != null && symbolKey.str.Equals("infinity"))
                    {
                        label.FontFamily = Font.FamilyName(FontFile.freeSerifRegular);
                    }
                    else
                    {
                        label.FontFamily = Font.FamilyName(FontFile.freeSerifItalic);
                    }
                    break;
                
                case PunctuatioKey puncKey:
                    if (!updateOnly)
                    {
                        label.Text = Char.ConvertFromUtf32(puncKey.code);
                    }
                    label.FontFamily = Font.FamilyName(FontFile.freeSerifRegular);
                    break;

                // Math keys use a code point first, then a non-empty string at 80% of the base
                // size, then an image if one is given.
                case MathKey mathkey:
                    {
                        var unicode = mathkey.unicode;
                        if (unicode != null)
                        {
                            if (!updateOnly)
                            {
                                label.Text = Char.ConvertFromUtf32((int)unicode);
                            }
                            label.FontFamily = Font.FamilyName(FontFile.freeSerifRegular);
                        }
                        else
                        {
                            if (mathkey.str != null && mathkey.str.Length > 0)
                            {
                                if (!updateOnly)
                                {
                                    label.Text = mathkey.str;
                                }
                                label.FontFamily = Font.FamilyName(FontFile.freeSerifRegular);
                                label.FontSize = unitFontSize * 0.8;
                            }
                            else
                            {
                                if (mathkey.imageId != null)
                                {
                                    if (!updateOnly)
                                    {
                                        var image_ = new Xamarin.Forms.Image();
                                        image_.Source = ImageResource.imageSource(mathkey.imageId.Value);
                                        image_.Aspect = Aspect.AspectFit;
                                        image = image_;
                                    }
                                }
                            }
                        }
                    }
                    break;

                // Control keys follow the same order as math keys (code point, string, image),
                // with text in the theme colour.
                case ControlKey ctrlKey:
                    if (ctrlKey.unicode != null)
                    {
                        if (!updateOnly)
                        {
                            label.Text = Char.ConvertFromUtf32((int)ctrlKey.unicode);
                        }
                        label.FontFamily = Font.FamilyName(FontFile.freeSerifRegular);
                        label.TextColor = Utility.xfColor(StyleSpec.Color.themeColor);
                    }
                    else
                    {
                        if (ctrlKey.str != null && ctrlKey.str.Length > 0)
                        {
                            if (!updateOnly)
                            {
                                label.Text = ctrlKey.str;
                            }
                            // Compared against localized strings, so the match follows the current
                            // language; UNDO and SOLVE get 0.7 of the base size, SOLVE in bold,
                            // and any other string 0.6.
                            if (ctrlKey.str.Equals(Localization.str("UNDO")))
                            {
                                label.FontFamily = Font.FamilyName(FontFile.robotoCondensedRegular);
                                label.FontSize = unitFontSize * 0.7;
                            }
                            else
                            if (ctrlKey.str.Equals(Localization.str("SOLVE")))
                            {
                                label.FontFamily = Font.FamilyName(FontFile.robotoCondensedBold);
                                label.FontSize = unitFontSize * 0.7;
                            }
                            else
                            {
                                label.FontFamily = Font.FamilyName(FontFile.robotoCondensedRegular);
                                label.FontSize = unitFontSize * 0.6;
                            }
                            label.TextColor = Utility.xfColor(StyleSpec.Color.themeColor);
                        }
                        else
                        {
                            if (ctrlKey.imageId != null)
                            {
                                if (!updateOnly)
                                {
                                    var image_ = new Xamarin.Forms.Image();
                                    image_.Source = ImageResource.imageSource(ctrlKey.imageId.Value);
                                    image_.Aspect = Aspect.AspectFit;
                                    image = image_;
                                }
                            }
                        }
                    }
                    break;

            }
            // Text wins over an image; with neither, no view field is set and the constructor
            // takes its Assert.Break branch. Font sizes reduced by a branch above are kept.
            if (label.Text != null)
            {
                Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(label,
                    new Xamarin.Forms.Rectangle(0, 0, buttonSize.width, buttonSize.height));
                this.labelView = label;
            }
            else
            {
                if (image != null)
                {
                    Xamarin.Forms.AbsoluteLayout.SetLayoutBounds(image,
                        new Xamarin.Forms.Rectangle(0, 0, buttonSize.width, buttonSize.height));
                    this.imageView = image;
                }
            }
        }
    }
}
