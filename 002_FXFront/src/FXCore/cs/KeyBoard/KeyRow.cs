/*
 * Lays out keyboard rows and panes. A KeyRow turns keys into buttons, with null keys becoming
 * SpaceFiller. Its layout sizes fixed, flexible and filler buttons to fit config.bound.width and
 * centres the row. OptionKeyRow keeps option buttons between two fillers and drops options from
 * the end until minimum widths fit. KeyPane stacks rows vertically between top and bottom margins.
 * A row recomputes only after invalidateLayout or while it has no size.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CSExtension;

namespace FXCore{
	public class KeyRow : KeyBoardObject{
        public readonly KeyPane     keyPane;
        public List<KeyButton>      buttons{
            get;
            private set;
        }
        
        public int buttonCount{
            get{
                return buttons.Count;
            }
        }

		private bool      __invalidLayout  = true;

        /// <summary>
        /// Null keys become SpaceFiller placeholders. Keys that make cannot turn into a button are
        /// skipped, so buttons can be shorter than buttonKeys.
        /// </summary>
        public KeyRow(KeyPane keyPane, List<Key> buttonKeys){
            this.keyPane = keyPane;
            buttons = new List<KeyButton>(); 
            foreach(Key key in buttonKeys){
                if(key != null){
                    KeyButton btn = KeyButton.make(key);
                    if(btn != null){
                        buttons.Add(btn);
                    } else {
                        Assert.DebugFalse();
                    }
                } else {
                    // The nil key is translated to space-filler instance.
                    buttons.Add(new SpaceFiller());
                }
            }
        }
        
		public KeyButton button(int i){
			if(i < buttons.Count){
			    return buttons[i];
			} else {
			    Assert.False();
			    return null;
			}
		}
		
		/// <summary>
		/// at may equal Count to append. Inserting invalidates the layout so the next pass
		/// recomputes every position.
		/// </summary>
		public bool insertButton(KeyButton btn, int at){
			if(at >= 0 && at <= buttons.Count){
				buttons.Insert(at, btn);
				invalidateLayout();
				return true;
			} else {
			    Assert.False();
			    return false;
			}
		}
		
		/// <summary>
		/// Does not invalidate the layout. OptionKeyRow.layout calls it while the row is already
		/// invalid and lays the row out right afterwards.
		/// </summary>
		public void removeButton(KeyButton btn){
			if(buttons.Contains(btn)){
				buttons.Remove(btn);
			} else {
				Assert.False();
			}
		}
		
		// KeyRow == orderd set of buttons
		public List<Key> keys{
			// Keys in button order, skipping keyless buttons such as SpaceFiller.
			get{
				return buttons.Filter((KeyButton btn) => btn.key != null).Map((KeyButton btn) => btn.key);
			}
		}
		
		public void invalidateLayout(){
		    __invalidLayout = true;
		    size = null;
		}
		
		public bool invalidLayout{
		    get{
		        return __invalidLayout || size == null;
		    }
		}
		
		/// <summary>
		/// Skipped while the current layout is valid. Every button is laid out first. Buttons with
		/// a size count as fixed width, SpaceFillers wait for leftover width, and the rest are
		/// flexible, with their width bounds summed into vmin and vmax.
		/// </summary>
		public override void layout(KeyBoard.Config config){
			if(!invalidLayout){
				return;
			}
			List<SpaceFiller>           sButtons = new List<SpaceFiller>();
			List<KeyButton>             vButtons = new List<KeyButton>();
			
			double     width      = 0;
			double     vmin       = 0;
			double     vmax       = 0;
		
			foreach(KeyButton button in buttons){
				button.layout(config);
				if(button.size is Size tsize){
				    width += tsize.width; 
				} else {
				    if(button is SpaceFiller trow){
				        sButtons.Add(trow);
				    } else {
    					if(button.widthBound(config) is (double xvmin, double xvmax)){
    						vmin += xvmin;
    						vmax += xvmax;
    					} else {
    					    Assert.DebugFalse();
    					}
    					vButtons.Add(button);
    				}
    			}
			}
			
			double boundWidth = config.bound.width;

			// All flexible buttons get their maximum if it fits. Otherwise, if the minimums fit,
			// each minimum is scaled by one ratio so the row fills the bound exactly. With bound
			// 400, fixed width 200 and two buttons of range 50..150, the maxima give 500 and the
			// minima 300; the ratio is 200 / 100 = 2, so each button becomes 100. If even the
			// minimums overflow, each button gets its minimum and the row stays wider than the
			// bound.
			if(vButtons.NonEmpty()){
				if(width + vmax <= boundWidth){
					foreach(KeyButton vButton in vButtons){
						if(vButton.widthBound(config) is (double vvmin, double vvmax)){
						    vButton.size = new Size(vvmax, config.cellSize.height);
						    width += vvmax;
						} else {
						    Assert.DebugFalse();
						}
					}
				} else {
					if(width + vmin <= boundWidth){
						double ratio = (boundWidth - width) / vmin;
						foreach(KeyButton vButton in vButtons){
							if(vButton.widthBound(config) is (double vvmin, double vvmax)){
								vButton.size = new Size(vvmin * ratio, config.cellSize.height);
								width += vvmin * ratio;
							} else {
							    Assert.DebugFalse();
							}
						}
					} else {
						Logger.displayLayout("KeyRow::layout: overflow");
						foreach(KeyButton vButton in vButtons){
							if(vButton.widthBound(config) is (double vvmin, double vvmax)){
								vButton.size = new Size(vvmin, config.cellSize.height);
								width += vvmin;
							} else {
								Assert.DebugFalse();
							}
						}
					}
				}
			}

			// Fillers split the remaining width evenly, e.g. 80 spare pixels and two fillers give
			// 40 each. They get zero width when nothing is left.
			if(sButtons.NonEmpty()){
				double cellWidth = 0;
				if(width < boundWidth){
					cellWidth = (boundWidth - width) / sButtons.Count;
				}
				foreach(SpaceFiller trow in sButtons){
					trow.size = new Size(cellWidth, config.cellSize.height);
					width += cellWidth;
				}
			}
		
			// Centres the buttons: bound 400 and total width 360 place the first button at x = 20.
			// An overflowing row starts at a negative x.
			double loc = boundWidth * 0.5  - width * 0.5;
			foreach(KeyButton button in buttons){
				button.position = new Position(loc, 0);
			    if(button.size is Size tsize){
    				loc += tsize.width;
    			} else {
    			    Assert.DebugFalse();
    			}
			}
			// An empty row still takes cellPadding.topBottom of height.
			size = new Size(boundWidth, buttonCount > 0 ? config.cellSize.height : config.cellPadding.topBottom);
			__invalidLayout = false;
		}
	}
	
	/// <summary>
	/// Row with fixed head and tail buttons around option buttons. headButtonCount is the index of
	/// the first null key, and tailButtonCount is the number of buttons after the last one; keys
	/// [A, B, null, C, D, null, E] give 2 and 1.
	/// </summary>
	public class OptionKeyRow : KeyRow{
	    public int headButtonCount{
	        get;
	        private set;
	    }

	    public int tailButtonCount{
	        get;
	        private set;
	    }
        
        public OptionKeyRow(List<Key> buttonKeys) : base(null, buttonKeys){
            headButtonCount = 0;
            for(int i = 0; i < buttonKeys.Count; i ++){
                if(buttonKeys[i] == null){
                    headButtonCount = i;
                    break;
                }
            }
	        tailButtonCount = 0;
            for(int i = buttonKeys.Count - 1; i >= 0; i --){
                if(buttonKeys[i] == null){
                    tailButtonCount = buttonCount - i - 1;
                    break;
                }
            }
        }

   		/// <summary>
   		/// While the summed minimum widths exceed the bound, this removes the button just before
   		/// the tail filler, so options go from the last one backwards; in the example above D and
   		/// then C are removed. The loop stops with a debug assertion once the candidate is a filler
   		/// or no longer past headButtonCount. base.layout then lays out what remains.
   		/// </summary>
   		public override void layout(KeyBoard.Config config){
			if(invalidLayout){
				double widthBound      = config.bound.width;
				double minWidth        = 0;
				foreach(KeyButton btn in buttons){
					btn.layout(config);
					minWidth += btn.minWidth;
				}
				while(minWidth > widthBound){
					int at = buttonCount - tailButtonCount - 1;
					if(button(at) is SpaceFiller) at -= 1;
					if(at > headButtonCount && button(at) is KeyButton btn && !(btn is SpaceFiller)){
						minWidth -= btn.minWidth;
						removeButton(btn);
					} else {
						Assert.DebugFalse();
						break;
					}
				}
    			base.layout(config);
			}
		}
		
		/// <summary>
		/// Inserts just after the head filler, at headButtonCount + 1, ahead of existing options.
		/// Returns false for keyless buttons or for keys already in the row.
		/// </summary>
		public bool addOptionKeyButton(KeyButton btn){
			if(btn.key is Key key){
				if(!keys.Contains(key)){
					return insertButton(btn, headButtonCount + 1);
				}
			} else {
			    Assert.DebugFalse();
			}
			return false;
		}
    }
    
	/// <summary>
	/// One keyboard pane built from keyPaneInfo, with one KeyRow for each key row.
	/// </summary>
	public class KeyPane : KeyBoardObject{
		
		public readonly KeyBoard        keyboard;
		public readonly Product.KeyboardInfo.KeyPane keyPaneInfo;
		
		public Key switchTargetKey{
		    get{
		        return keyPaneInfo.switchTargetKey;
		    }
		}
		
		public int rowCount{
			get{
				return rows.Count;
			}
		}

		public List<KeyRow>     rows{
			get;
			private set;
		}
		
		public int maxRowButtonCount{
			get{
				return keyboard.maxRowButtonCount;
			}
		}

		public KeyPane(KeyBoard keyboard, Product.KeyboardInfo.KeyPane keyPaneInfo){
			this.keyboard = keyboard;
			this.keyPaneInfo = keyPaneInfo;
			rows = new List<KeyRow>(); 
			foreach(var keys in keyPaneInfo.keyRows){
				rows.Add(new KeyRow(this, keys));
			}
			Assert.Debug(rows.TrueForAll((KeyRow row) => row.keys.Count <= maxRowButtonCount));
		}
		
		/// <summary>
		/// Unlike KeyRow.button, an out-of-range index simply returns null.
		/// </summary>
		public KeyRow row(int i){
			if(i < rows.Count){
				return rows[i];
			} else {
			    return null;
			}
		}
		
		public OptionKeyRow optionKeyRow{
			get{
				return keyboard.optionKeyRow;
			}
		}
		
		// layout
		
		public bool isLayoutInvalid(Size bound){
			// True while no config is stored in __config, the stored config's bound differs from
			// bound, or the pane has no size yet.
			return __config == null || __config.bound != bound || size == null;
		}

		public void invalidateLayout(){
			foreach(KeyRow row in rows){
				row.invalidateLayout();
			}
		}

		private KeyBoard.Config __config;

		/// <summary>
		/// Stacks rows top to bottom. Top margin 8, two rows of height 40 and bottom margin 8 put
		/// the rows at y = 8 and y = 48 and make the pane 96 high. Rows whose layout is still valid
		/// keep their sizes and only get new positions.
		/// </summary>
		public override void layout(KeyBoard.Config config){
			double currentY = config.keyPaneTopMargin;
			
			foreach(KeyRow row in rows){
				row.layout(config);
				row.position = new Position(0, currentY);
				if(row.size is Size tsize){
				    currentY += tsize.height;
				} else {
				    Assert.DebugFalse();
				}
			}
			currentY += config.keyPaneBottomMargin;
			size = new Size(config.bound.width, currentY);
		}
    }
}
