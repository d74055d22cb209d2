/*
 * Tracks a compound's free space as a segment heap. GetBlock moves segments from the heap onto a
 * new stack until they cover the requested size, and the ReleaseBlock overloads push segments back
 * onto the heap.
 */
using System;
using System.Xml.Serialization;

using MelrilixNative;

namespace GalnoRix
{
    public class TBlockManager:TCCHSegmentHeap
    {
        private TCompound FCompound = null;

        public TCompound Compound { get { return FCompound; } }

        public long TotalFree 
        { 
            get 
            { return Math.Min(System.Int64.MaxValue, Math.Max(0, TotalSize)); } 
        }

        public TBlockManager(TCompound aCompound)
        {
            FCompound = aCompound;
        }

        public virtual TCCHSegmentStack GetBlock(uint aSize)
        {
            TCCHSegmentStack result = new TCCHSegmentStack();

            try
            {
                if (!result.PushUpToSize(this, aSize))
                {
                    if (!TCCHSegmentStack.IsLastSegment(result.TOS))
                    {
                        // If the heap could not cover aSize and the stack does not already end in
                        // a last segment, a last segment built from the host stream's size is
                        // pushed.
                        result.Push(TCCHSegmentStack.MakeLastSegment((uint)FCompound.HostVIOs.Size));
                    }
                }
            }
            catch (System.Exception e)
            {
                result = null;
                throw e;
            }
            return result;
        }

        public virtual void ReleaseBlock(TCCHSegmentStack aFreeStack)
        {
            // Int64.MaxValue sets no size limit, so every segment on aFreeStack goes back onto the
            // heap.
            PushUpToSize(aFreeStack, Int64.MaxValue);
        }

        public virtual void ReleaseBlock(int aPosition, int aLength)
        {
            // Negative values are rejected before the uint casts below, where -1 would otherwise
            // become 4294967295.
            if (aPosition < 0 || aLength < 0) { throw new ECompoundError("The Compound's BlockManager Can't Release a Block with negative Pos or Len"); }
            Push(TCCHSegmentStack.MakeSizedSegment((uint)aPosition, (uint)aLength));
        }

        public virtual void ReleaseBlock(TCCHSegmentRec aFreeBlock)
        {
            Push(aFreeBlock);
        }
    }
}
