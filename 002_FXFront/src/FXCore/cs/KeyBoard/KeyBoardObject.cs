/*
 * Base for keyboard layout nodes. Subclasses set size and position in layout(config); bound
 * combines them and stays null until both are set.
 */
namespace FXCore{
	public abstract class KeyBoardObject{
	    public abstract void layout(KeyBoard.Config config);
	    
	    public Size?     size{
	        get;
	        set;
	    }
	    
	    public Position? position{
	        get;
	        set;
	    }
	    
	    public Rect? bound{
	        get{
	            if(size != null){
	                if(position != null){
	                    return new Rect((Position)position, (Size)size);
	                }
	            }
	            return null;
	        }  
	    }
	}
}
