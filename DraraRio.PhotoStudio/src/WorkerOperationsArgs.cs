/*
 * Bundles a source and a destination PSBitmap with a stepsCompleted flag so they travel as one
 * object. The two-argument constructor starts the flag false, and the three-argument one sets it
 * as given.
 */
using DraraRio.Media.Imaging;

namespace DraraRio.PhotoStudio
{
    public class WorkerOperationsArgs
    {
        public PSBitmap srcbmp;
        public PSBitmap dstbmp;
        public bool stepsCompleted;
        public WorkerOperationsArgs(PSBitmap srcbmp, PSBitmap dstbmp)
        {
            this.srcbmp = srcbmp;
            this.dstbmp = dstbmp;
            this.stepsCompleted = false;
        }
        public WorkerOperationsArgs(PSBitmap srcbmp, PSBitmap dstbmp,bool stepsCompleted)
        {
            this.srcbmp = srcbmp;
            this.dstbmp = dstbmp;
            this.stepsCompleted = stepsCompleted;
        }
    }
}
