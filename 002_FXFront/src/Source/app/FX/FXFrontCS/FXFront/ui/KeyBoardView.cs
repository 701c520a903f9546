/*
 * Builds the on-screen keyboard from nested absolute layouts: a control key row, an option key row
 * and one key pane view per KeyPane, with only the active pane attached as a child. Taps go from
 * buttons to dispatchKeyClick. It either swaps the visible pane or passes the key to the edit page
 * and then offers keys that are not control keys to the option row. OptionKeyRowView adds keys
 * missing from the main pane, lays its row out again and matches its child button views to the
 * row's buttons. Static sizes come from the product spec and the platform form factor.
 */
using System;
using System.Collections.Generic;

using CSExtension;

using FXCore;

using Xamarin.Forms;


using Size = FXCore.Size;
using View = Xamarin.Forms.View;

namespace FXFront
{
    public class KeyBoardView : AbsoluteLayout
    {
        static KeyBoardView()
        {
            keySizeSpec = Product.keySizeSpec;
            keyInfos = Product.keySpecs;
            FormFactor ff = Platform.formFactor;
            // The board is as wide as the form factor and 0.84 times as tall; a width of 375 gives
            // a height of 315.
            keyBoardSizeSpec = new Size(ff.width, 0.84 * ff.width);
        }
        public static readonly Dictionary<Key, (double w, double h)> keySizeSpec;
        public static readonly Dictionary<Key, Product.KeyInfo> keyInfos;
        public static readonly Size keyBoardSizeSpec;

        /// Referring objects
        public readonly ProblemEditPage editPage;

        public readonly KeyBoard keyBoard;
        public readonly ControlKeyRowView controlKeyRowView;
        public readonly OptionKeyRowView optionKeyRowView;
        public readonly Dictionary<Key, KeyPaneView> keyPaneViews;

        public KeyPaneView activeKeyPane { get; private set; }
        public readonly KeyPaneView mainKeyPane;

        public KeyBoardView(ProblemEditPage editPage)
        {
            this.editPage = editPage;

            Product.KeyboardInfo data = Product.data.keyboard;
            keyBoard = new KeyBoard(data);

            // Layout on default form factor
            FormFactor ff = Platform.formFactor;
            Size size = keyBoardSizeSpec;
            // The pane and row views built below read the bounds this layout computes, so it has
            // to run before they are constructed.
            keyBoard.layout(size);
            Assert.Debug(keyBoard.size.HasValue && keyBoard.size.Value == size);

            // Set the size of the key board view based on spec
            // WidthRequest and HeightRequest are used for measuring parent layout 
            this.WidthRequest = size.width;
            this.HeightRequest = size.height;

            this.controlKeyRowView = new ControlKeyRowView(this, keyBoard.controlKeyRow);
            this.Children.Add(controlKeyRowView);

            this.optionKeyRowView = new OptionKeyRowView(this, keyBoard.optionKeyRow);
            this.Children.Add(optionKeyRowView);

            this.keyPaneViews = new Dictionary<Key, KeyPaneView>();

            // Every pane gets a view and a dictionary entry keyed by its switch key, but only the
            // first becomes active and is added to Children.
            foreach (KeyPane kp in keyBoard.keyPanes)
            {
                KeyPaneView kpv = new KeyPaneView(this, kp);
                if (this.activeKeyPane == null)
                {
                    this.activeKeyPane = kpv;
                    this.Children.Add(kpv);
                }
                Assert.Debug(!this.keyPaneViews.ContainsKey(kpv.switchTargetKey));
                // If two panes share a switch key, the later one replaces the earlier entry once
                // debug assertions are off.
                this.keyPaneViews[kpv.switchTargetKey] = kpv;
            }

            // mainKeyPane stays null when there is no main pane, and addOptionKeys then returns
            // without adding anything.
            if (this.keyPaneViews.ContainsKey(ControlKey.SwitchKeyPane_main))
            {
                this.mainKeyPane = this.keyPaneViews[ControlKey.SwitchKeyPane_main];
            }
            else
            {
                Assert.DebugFalse();
            }
        }

        public void dispatchKeyClick(KeyButtonView button)
        {
            Console.WriteLine("Button clicked: " + button.key.ToString());

            if (button.key is ControlKey controlKey)
            {
                // Only these five pane-switch keys are handled locally; any other control key goes
                // to the edit page like an ordinary key.
                if (controlKey == ControlKey.SwitchKeyPane_main
                    || controlKey == ControlKey.SwitchKeyPane_abc
                    || controlKey == ControlKey.SwitchKeyPane_ABC
                    || controlKey == ControlKey.SwitchKeyPane_symbols
                    || controlKey == ControlKey.SwitchKeyPane_functions)
                {
                    switchKeyPane(controlKey);
                    return;
                }
            }

            this.editPage.dispatchKey(button.key);

            // Each dispatched key that is not a control key is offered to the option row, which
            // then drops phrase keys and keys already on the main pane.
            if (!(button.key is ControlKey))
            {
                this.optionKeyRowView.addOptionKeys(new List<Key> { button.key }, false);
            }
        }
        void switchKeyPane(ControlKey controlKey)
        {
            // An unknown target, a switch to the already active pane, or a missing active pane all
            // leave the board unchanged.
            if (!this.keyPaneViews.ContainsKey(controlKey))
            {
                Assert.DebugFalse();
                return;
            }
            KeyPaneView kpv = this.keyPaneViews[controlKey];
            if (kpv == this.activeKeyPane || this.activeKeyPane == null)
            {
                Assert.DebugFalse();
                return;
            }

            // Removing the old pane before adding the new one keeps exactly one key pane attached
            // at a time.
            this.Children.Remove(this.activeKeyPane);
            this.Children.Add(kpv);
            this.activeKeyPane = kpv;
        }

        public void addOptionKeys(List<Key> _keys, bool initial)
        {
            this.optionKeyRowView.addOptionKeys(_keys, initial);
        }
    }

    public class KeyPaneView : AbsoluteLayout
    {
        public readonly KeyBoardView keyboardView;
        public readonly KeyPane keyPane;
        public Key switchTargetKey => this.keyPane.switchTargetKey;
        public readonly List<KeyRowView> keyRows;

        public KeyPaneView(KeyBoardView keyboardView, KeyPane keyPane)
        {
            this.keyboardView = keyboardView;
            this.keyPane = keyPane;
            // The bound comes from the board layout done in the KeyBoardView constructor.
            if (keyPane.bound is Rect rect)
            {
                SetLayoutBounds(this, rect.xfRectangle);
            }
            else
            {
                Assert.False();
            }

            this.keyRows = new List<KeyRowView>();
            foreach (KeyRow row in keyPane.rows)
            {
                KeyRowView krv = new KeyRowView(this, row);
                this.keyRows.Add(krv);
                this.Children.Add(krv);
            }

            this.BackgroundColor = Color.Gray;
        }

        private List<Key> __keys = null;
        public List<Key> keys
        {
            get
            {
                // The flattened key list is built on first access and then cached, so later
                // changes to row children are not reflected.
                if (this.__keys == null)
                {
                    this.__keys = this.keyRows.FlatMap(row => row.keys);
                }
                return this.__keys;
            }
        }
    }

    public class KeyRowView : AbsoluteLayout
    {
        public readonly KeyPaneView keyPaneView;
        public readonly KeyRow keyRow;

        public KeyRowView(KeyPaneView keyPaneView, KeyRow keyRow)
        {
            this.keyPaneView = keyPaneView;
            this.keyRow = keyRow;

            if (keyRow.bound is Rect rect)
            {
                SetLayoutBounds(this, rect.xfRectangle);
            }
            else
            {
                Assert.False();
            }

            // Instantiate fixed buttons; keyButton.key != null
            for (int i = 0; i < keyRow.buttons.Count; i++)
            {
                KeyButton keyButton = keyRow.buttons[i];
                if (keyButton.key != null)
                {
                    KeyButtonView kbv = new KeyButtonView(this, keyButton);
                    this.Children.Add(kbv);
                }
            }
        }

        public List<Key> keys
        {
            get
            {
                List<Key> keys = new List<Key>();
                // Each child is cast to KeyButtonView, so a row may hold only button views as
                // children.
                foreach (KeyButtonView key in this.Children)
                {
                    keys.Add(key.key);
                }
                return keys;
            }
        }

        /// <summary>
        /// Pane rows reach the board through their pane; the control and option rows pass a null
        /// pane and override this getter.
        /// </summary>
        virtual public KeyBoardView keyboardView
        {
            get
            {
                Assert.Debug(this.keyPaneView != null);
                return this.keyPaneView?.keyboardView;
            }
        }
    }

    public class ControlKeyRowView : KeyRowView
    {
        private readonly KeyBoardView __keyboardView;

        public ControlKeyRowView(KeyBoardView keyboardView, KeyRow keyRow) : base(null, keyRow)
        {
            this.__keyboardView = keyboardView;
            this.BackgroundColor = Utility.xfColor(FXCore.StyleSpec.Color.littleLlightThemeColor);
        }

        override public KeyBoardView keyboardView => this.__keyboardView;
    }

    public class OptionKeyRowView : KeyRowView
    {
        private readonly KeyBoardView __keyboardView;
        private readonly OptionKeyRow optionKeyRow;

        public OptionKeyRowView(KeyBoardView keyboardView, OptionKeyRow keyRow) : base(null, keyRow)
        {
            this.__keyboardView = keyboardView;
            this.optionKeyRow = keyRow;
            this.BackgroundColor = Color.DarkGray;
        }

        override public KeyBoardView keyboardView => this.__keyboardView;

        public void addOptionKeys(List<Key> _keys, bool initial)
        {
            KeyPaneView mainKeyPane = this.keyboardView.mainKeyPane;
            if (mainKeyPane == null)
            {
                Assert.DebugFalse();
                return;
            }

            List<KeyButton> newButtons = new List<KeyButton>();
            // Keys already shown on the main pane are excluded so the option row never duplicates
            // them.
            List<Key> fixedKeys = mainKeyPane.keys;

            foreach (Key key in _keys.Filter<Key>(key => !(key is PhraseKey)))
            {
                if (!fixedKeys.Contains(key))
                {
                    KeyButton kb = KeyButton.make(key);
                    // A button is tracked as new only when KeyButton.make returns one and the row
                    // accepts it.
                    if (kb != null && optionKeyRow.addOptionKeyButton(kb)) newButtons.Add(kb);
                }
            }

            // Views change only when adding keys left the row layout invalid; the row is laid out
            // again first so its button list is current.
            if (optionKeyRow.invalidLayout)
            {
                optionKeyRow.layout(this.keyboardView.keyBoard.config);

                var bs = this.keyRow.buttons;
                // The loop runs over a copy of Children because views are removed inside it. Views
                // whose button left the row are dropped and the rest are updated.
                foreach (KeyButtonView kbv in new List<View>(this.Children))
                {
                    if (!bs.Contains(kbv.keyButton))
                    {
                        this.Children.Remove(kbv);
                    }
                    else
                    {
                        kbv.updateButton();
                    }
                }
                foreach (KeyButton kb in newButtons)
                {
                    // The layout may leave out some newly added buttons, so views are created only
                    // for those that remain in the row.
                    if (bs.Contains(kb))
                    {
                        this.Children.Add(new KeyButtonView(this, kb));
                    }
                }
            }
        }
    }
}
