/*
 * Command animator that only waits. It has no visual effect and does nothing on start, execute or
 * cancel. schedule gives it context.pauseFrameCount frames when scheduleChidren succeeds and
 * returns null otherwise.
 */
namespace FXCore{
    public class PauseAnimator : CommandAnimator{
        public PauseAnimator(){
        }
        
        public override bool execute(Context context, bool toEnd){
            return true;
        }
        
        public override void cancel(Context context){
            // empty
        }
        
        public override bool explicitVisual{
            get{
                return false;
            }
        }
        
        public override void start(Context context){
            // empty.
        }
		
        public override int? schedule(Context context){
            if(scheduleChidren(context)){
                int delay = context.pauseFrameCount;
                setDuration(context.pauseFrameCount);
                return delay;
            }
            return null;
        }
    }
    
}
