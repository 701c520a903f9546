/*
 * Builds a keyboard model from a product keyboard description and lays it out inside a given
 * bound. The constructor wraps the control row, the option row and each pane description in view
 * objects. layout then derives one shared Config from the bound and hands it to every child before
 * stacking them: control row, then option row, then the panes. The Config is rebuilt only when the
 * bound changes, but the children are laid out again on every call.
 */
using System.Collections.Generic;

namespace FXCore { 

    public class KeyBoard {
        readonly Product.KeyboardInfo keyboardInfo;

        public readonly KeyRow controlKeyRow;
        public readonly OptionKeyRow optionKeyRow;
        public readonly List<KeyPane> keyPanes;
        public Dictionary<Key, (double, double)> keySizeSpec { get { return keyboardInfo.keySizeSpec; } }
        public Dictionary<Key, Product.KeyInfo> keySpecs { get { return keyboardInfo.keySpecs; } }
        public int maxRowButtonCount { get { return keyboardInfo.maxButtonPerRow; } }

        /// <summary>
        /// Takes the row count from the first pane only, so at least one pane must exist and the
        /// panes are expected to share a row count.
        /// </summary>
        public int rowCount {
            // number of key button rows + 1 (for control row) + 1 (for option row)
            get { return 2 + keyPanes[0].rowCount; }
        }

        public KeyBoard(Product.KeyboardInfo keyboardInfo) {
            this.keyboardInfo = keyboardInfo;
            controlKeyRow = new KeyRow(null, keyboardInfo.controlKeyRow);
            optionKeyRow = new OptionKeyRow(keyboardInfo.activeKeyRow);
            keyPanes = new List<KeyPane>();
            foreach (var pane in keyboardInfo.keyboradPanes) {
                keyPanes.Add(new KeyPane(this, pane));
            }
        }

        public Config config { get; private set; }
        public Size? size { get { return config?.size; } }

        /// <summary>
        /// True before the first layout, when there is no Config yet, or when the bound differs
        /// from the one the current Config was built for.
        /// </summary>
        public bool isLayoutInvalid(Size bound) {
            return config == null || config.bound != bound;
        }

        /// <summary>
        /// Forwards invalidation to each child only; the Config is kept, so isLayoutInvalid gives
        /// the same answer afterwards.
        /// </summary>
        public void invalidateBoardLayout(){
            controlKeyRow.invalidateLayout();
            optionKeyRow.invalidateLayout();
            foreach(var pane in keyPanes){ pane.invalidateLayout(); }
        }

        public void layout(Size bound) {
            if (isLayoutInvalid(bound)) {
                // Cell width splits the full width over the widest row, e.g. a width of 300 with
                // 10 buttons per row gives 30.
                var w = bound.width / maxRowButtonCount;
                // With a positive height the rows share it evenly, e.g. 400 over 6 rows is about
                // 66.7; otherwise the height is 1.4 times the width, 42 for a 30-wide cell.
                var h = bound.height > 0 ? bound.height / rowCount : w * 1.4;
                // Padding is 10% of cell width left and right and 8% of cell height top and
                // bottom, e.g. 3 and 3.36 for a 30 by 42 cell.
                var pad = new Padding(w * 0.1, h * 0.08, w * 0.1, h * 0.08);
                config = new Config(bound, new Size(bound.width, bound.height), new Size(w, h), pad, keySizeSpec, keySpecs);
            }
            
            controlKeyRow.layout(config);
            controlKeyRow.position = new Position(0, 0);
            
            optionKeyRow.layout(config);
            optionKeyRow.position = new Position(0, config.keyRowHeight);
            
            foreach(var pane in keyPanes) {
                pane.layout(config);
                // Every pane gets the same origin, two row heights down, below both fixed rows.
                pane.position = new Position(0, config.keyRowHeight * 2);
            }
        }

        public class Config {
            public readonly Size bound;
            private Size __size;
            public Size size { get { return __size; } set { __size = value; } }
            public readonly Size cellSize;
            public readonly Padding cellPadding;
            readonly Dictionary<Key, (double, double)> sizeSpec;
            readonly Dictionary<Key, Product.KeyInfo> keyInfos;
            public Config(
                Size bound, Size size, Size cellSize, Padding cellPadding, 
                Dictionary<Key, (double, double)> sizeSpec, Dictionary<Key, Product.KeyInfo> keyInfos
            ) {
                this.bound = bound;
                this.__size = size;
                this.cellSize = cellSize;
                this.cellPadding = cellPadding;
                this.sizeSpec = sizeSpec;
                this.keyInfos = keyInfos;
            }
            public double keyRowHeight { get { return cellSize.height; } }
            public double keyPaneTopMargin { get { return 0; } }
            public double keyPaneBottomMargin { get { return 0; } }
            /// <summary>
            /// Scales the key's (a, b) multipliers by cell width, e.g. (1.5, 2) on a 30-wide cell
            /// gives (45, 60); null when the key has no size spec.
            /// </summary>
            public (double, double)? widthBound(Key key) {
                if (sizeSpec.ContainsKey(key)) {
                    var (a, b) = sizeSpec[key];
                    return (cellSize.width * a, cellSize.width * b);
                }
                return null;
            }
            /// <summary>
            /// Falls back to exactly one cell width for both ends when the key has no spec.
            /// </summary>
            public (double, double) getWidthBound(Key key) {
                var b = widthBound(key);
                if (b == null) {
                    return (cellSize.width, cellSize.width);
                }
                return (b.Value.Item1, b.Value.Item2); 
            }
        }
    }
}
