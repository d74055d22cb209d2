/*
 * Gives a compound entry a segmented virtual I/O view over its compound's host VIOs. The
 * constructor checks that the entry belongs to a compound that has host VIOs, then sets up the
 * segmented base with the entry's block list as its used segments. A resizable view also takes
 * free segments from the compound's block manager and registers with the compound as resizing.
 * Dispose undoes that registration and notifies the entry, while Kill only detaches from the
 * entry.
 */
using System;

namespace GalnoRix
{
    #region TCompoundEntryVIOs
    /// <summary>
    /// This Class is a model class for Compound.
    /// </summary>
    public class TCompoundEntryVIOs : TCCHSegmentedVIOs, IDisposable
    {

        /// <summary>
        /// Assigned only after Init2 returns; Dispose uses it to notify the entry and unregister
        /// from the compound, and Kill clears it so both of those steps are skipped.
        /// </summary>
        private TCompoundEntry FParentEntry = null;

        //######################################################################
        // Constructors and Destructor
        //######################################################################

        //----------------------------------------------------------------------
        //Special Init for Compound, with different implementations
        //----------------------------------------------------------------------
        protected override void Init2(TCCHVIOs aHostVIOs, TCCHSegmentStack aUsedSegments, TCCHSegmentStack aFreeSegments, TCCHVIOsCapabilities aCapability)
        {
            base.Init2(aHostVIOs, aUsedSegments, aFreeSegments, aCapability);
        }

        public TCompoundEntryVIOs(TCompoundEntry aParentEntry, TCCHVIOsCapabilities aCapability)
        {
            TCCHSegmentHeap anHeap = null;
            if (aParentEntry == null)
            {
                throw new ECompoundError("Trying to Creates a CompoundEntry's VIOs over a Nil Entry!!");
            }
            TCompound parent = aParentEntry.ParentCompound;
            if (parent == null)
            {
                throw new ECompoundError("Trying to Creates a CompoundEntry's VIOs over a Entry with no ParentCompound!!");
            }
            if (parent.HostVIOs == null)
            {
                throw new ECompoundError("Trying to Creates a CompoundEntry's VIOs over a Entry with a ParentCompound that have no HostVIOs!!");
            }
            //
            if ((aCapability & TCCHVIOsCapabilities.vioCanResize) == TCCHVIOsCapabilities.vioCanResize)
            {
                anHeap = parent.BlockManager;
                parent.SetReSizingVIOs(this, true);
            }
            //
            Init2(parent.HostVIOs, aParentEntry.ListOfBlock, anHeap, aCapability);
            FParentEntry = aParentEntry;
        }

        ~TCompoundEntryVIOs()
        {
            Dispose(false);
        }

        /// <summary>
        /// Only the disposing path does any work; the finalizer's call with false releases nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                base.Dispose(disposing);

                if (FParentEntry != null)
                {
                    FParentEntry.VIOsFreeNotification(this);
                    TCompound parent = FParentEntry.ParentCompound;
                    if (parent != null)
                    {
                        parent.SetReSizingVIOs(this, false);
                    }
                    FParentEntry = null;
                }

                UsedSegments.Dispose();
            }
        }

        /// <summary>
        /// Detaches from the entry without notifying it, so a later Dispose skips
        /// VIOsFreeNotification and SetReSizingVIOs.
        /// </summary>
        public override void Kill()
        {
            FParentEntry = null;
        }
    }
    #endregion TCompoundEntryVIOs
}
