/*
 * DisplayAnimator for PathDisplay targets, chosen by DisplayAnimator.apply; it keeps the target
 * typed as PathDisplay for Stroker.
 */
using CSExtension;
namespace FXCore{
    public class PathAnimator : DisplayAnimator{

        public readonly PathDisplay targetPath;

        #region creation

        public PathAnimator(PathDisplay targetPath) : base(targetPath){
            this.targetPath = targetPath;
        }
        #endregion
    }
}
