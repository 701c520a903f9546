/*
 * One key cell in a keyboard row. layout gives a keyed button either a fixed size or, when its key
 * has a real width range, only a minimum width, leaving the final size to KeyRow.layout. Keyless
 * buttons get no size at all. make chooses the subclass from the key type, and SpaceFiller stands
 * in for an empty slot.
 */
using System.Linq;

namespace FXCore{
	public abstract class KeyButton : KeyBoardObject{
	    private Padding cellPadding;
	    
		public virtual Key key{
		    get{
		        return null;
		    }
		}
		
		private double? __minWidth;
		/// <summary>
		/// Zero for keyless buttons. Otherwise it is the fixed width if layout set one, else the
		/// minimum of the width range, so it is only meaningful after layout.
		/// </summary>
		public double minWidth{
			get{
				if(key != null){
					if(size is Size tsize){
						return tsize.width;
					} else if(__minWidth is double mw){
						return mw;
					} else {
						Assert.DebugFalse();
						return 0.0;
					}
				}
				return 0.0;
			}
		}
		
		// from layout
		
		public (double, double)? widthBound(KeyBoard.Config config){
			if(key != null){
				return config.getWidthBound(key); 
			} else {
				return null;
			}
		}
		
		public Rect? contentBound{
			get{
				if(bound != null){
				    return bound.Value - (Sides)cellPadding;
				} else {
				    return null;
				}
			}
		}
		
		/// <summary>
		/// Clears all earlier layout results first. A key with no width bound gets cellSize. A
		/// range with wmin &lt; wmax stays flexible with only __minWidth set. wmin &gt;= wmax fixes
		/// the width at wmin.
		/// </summary>
		public override void layout(KeyBoard.Config config){
		    size = null;
		    position = null;
		    __minWidth = null;
			if(key != null){
			    cellPadding = config.cellPadding;
				if(config.widthBound(key) is (double wmin, double wmax)){
					if(wmin < wmax){
						__minWidth = wmin;
					} else {
						size = new Size(wmin, config.cellSize.height);
					}
				} else {
					size = config.cellSize;
				}
			}
		}
		
		public static KeyButton make(Key key){ 
			if(key is TokenKey tkey){
				return new TokenKeyButton(tkey);
			} else if(key is ControlKey ckey){ 
				return new ControlKeyButton(ckey);
			}
			Assert.DebugFalse();
			return null;
		}
	}
    
    public class VirtualKeyButton : KeyButton{
        public VirtualKeyButton(){
        }
    }
    
    public class SpaceFiller : VirtualKeyButton{
        public SpaceFiller(){
        }
    }

    public class TokenKeyButton : KeyButton{
        public readonly TokenKey   tokenKey;
        
        public TokenKeyButton(TokenKey tokenKey){
            this.tokenKey = tokenKey;
        }
        
        public override Key key{
            get{
                return tokenKey;
            }
        }
    }
    
    public class ControlKeyButton : KeyButton{
        public readonly ControlKey controlKey;
        
        public ControlKeyButton(ControlKey controlKey){
            this.controlKey = controlKey;
        }
        
        public override Key key{
            get{
                return controlKey;
            }
        }
    }
}
