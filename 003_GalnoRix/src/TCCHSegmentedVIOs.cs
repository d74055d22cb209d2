/*
 * Presents segments scattered through a host VIOs as one contiguous logical stream that starts at
 * logical offset 0. The used segment stack maps logical bytes to host ranges, in order. The class
 * caches the current segment's index and its logical [start, stop) range, and walks that cache
 * forward or back whenever the position moves. Before each host read or write it seeks the host to
 * the segment's start plus the offset into the segment. Growing Capacity draws room from the free
 * segment stack, or pushes a segment built from the host's Size when the host can resize.
 * Disposing trims the used segments back to the logical Size.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;

using ShineOn.Rtl;
using MelrilixNative;

namespace GalnoRix
   {
   /// <summary>
   /// Logical position, Size and cursor live here, and the host's own position only matches them
   /// right after SyncHostVIOs.
   /// </summary>
   public class TCCHSegmentedVIOs : TCCHVIOs, IDisposable
      {
      #region Properties

      // =================
      private TCCHVIOs FHostVIOs = null;
      protected TCCHVIOs HostVIOs
         {
         get {return FHostVIOs;}
         set {FHostVIOs = value;}
         }

      // -----------------
      private TCCHSegmentStack FUsedSegments = null;
      public   TCCHSegmentStack   UsedSegments { get {return FUsedSegments;} } // mimics MelrilixVIOs.Segments but no settter cuz you may want to make your own copy and then assign that
                                                // in case of issues with array bounds in middle of a foreach, in case someone is loading up the desktop/gui?
      // -----------------
      private TCCHSegmentStack FFreeSegments = null;
      public   TCCHSegmentStack   FreeSegments { get {return FFreeSegments;} }
      
      // =================
      private uint FLogPos = 0; // internal representation of unmanaged TCCHVIOs.LogPos
      protected uint LogPos {get{return FLogPos;} set{FLogPos = value;}} // differant casting

      // ------------------
      private int FSize = 0; // internal representation of unmanaged TCCHVIOs.Size
      /// <summary>
      /// Size is held as an int while the position is a uint. The setter goes through SetSize, so
      /// it has no effect unless the stream can resize.
      /// </summary>
      protected long LogSize {get {return FSize;} set{SetSize(value);}}

      // ---------------
      private int FCurSegmentIdx = 0; // internal representation of unmanaged TCCHVIOs.SegmentIdx
      /// <summary>
      /// Setting goes through ChangeCurSegmentIdx, which also recomputes the cached logical start
      /// and stop.
      /// </summary>
      protected int CurSegmentIdx {get {return FCurSegmentIdx;} set {ChangeCurSegmentIdx(value);}} // provides access the underlying value with overreaching set{} and overriding get{}
      /// <summary>
      /// Falls back to TCCHSegmentStack.NullSegment when no used stack was given.
      /// </summary>
      protected TCCHSegmentRec CurSegment {get{TCCHSegmentRec Result; if (FUsedSegments != null) Result = UsedSegments[FCurSegmentIdx]; else Result = TCCHSegmentStack.NullSegment(); return Result;} }

      // ---------------
      private uint FCurSegmentLogStart = 0; // Inclusive [Start, Stop)
      protected uint CurSegmentLogStart {get {return FCurSegmentLogStart;} }

      // ---------------
      private uint FCurSegmentLogStop = 0; // Exclusive [Start, Stop)
      protected uint CurSegmentLogStop {get {return FCurSegmentLogStop;} }

      // =================
      public uint Capacity
         {
         // Capacity is the summed size of the used segments and can exceed Size; it is 0 without a
         // used stack.
         get
            {
            uint Result = 0;
            if (FUsedSegments != null)
               Result = Math.Min(uint.MaxValue, Math.Max(0u, (uint)FUsedSegments.TotalSize));
            return Result;
            }
         set
            {
            // The set is ignored unless the reported Capability includes vioCanResize and a free
            // stack exists.
            if ((Capability & (TCCHVIOsCapabilities.vioCanResize)) != 0 && FFreeSegments != null)
               {
               uint oldCapacity = Capacity;
               uint newCapacity = value;
               if (newCapacity > oldCapacity)
                  {
                  // Growth first takes free segments covering the shortfall. When that fails and
                  // the host itself can resize, a segment made from the host's current Size is
                  // pushed instead.
                  if (FUsedSegments == null || !FUsedSegments.PushUpToSize(FFreeSegments, newCapacity - oldCapacity))
                     {
                     if ((HostVIOs.Capability & TCCHVIOsCapabilities.vioCanResize) == TCCHVIOsCapabilities.vioCanResize)
                        FUsedSegments.Push(TCCHSegmentStack.MakeLastSegment((uint)FHostVIOs.Size)); // HostVIOs is likely an FCHBox or MelrilixFileSystem
                     }
                  // The cursor's segment may have been the empty first range or have grown by a
                  // merge, so its stop is refreshed.
                  if (FCurSegmentIdx < FUsedSegments.Count)
                     FCurSegmentLogStop = FCurSegmentLogStart + TCCHSegmentStack.SizeOfSegment(UsedSegments[FCurSegmentIdx]);
                  }
               else
                  if (newCapacity<oldCapacity)
                     {
                     // Size is clamped before segments go back to the free stack, so the logical
                     // length never exceeds the remaining Capacity.
                     if (FSize > newCapacity) FSize = (int)newCapacity; // SetSize(newCapacity); but without the vioCanResize conditional
                     FUsedSegments.PopDownToSize(FFreeSegments, newCapacity);
                     }

               }
            }
         }

      // =================
      private TCCHVIOsCapabilities FCapabilityMask = 0;
      public override TCCHVIOsCapabilities Capability
         {
         get
            {
            TCCHVIOsCapabilities Result = (TCCHVIOsCapabilities)0;
            if (FHostVIOs != null)
               {
               // Host capabilities pass only where the mask allows them, but vioCanResize comes
               // from the mask alone, so the stream can grow or shrink by moving segments between
               // stacks even over a host that cannot. With no host the result is 0, which also
               // disables Capacity and SetSize changes.
               TCCHVIOsCapabilities HostCapability = FHostVIOs.Capability & FCapabilityMask;
               TCCHVIOsCapabilities Resizability = TCCHVIOsCapabilities.vioCanResize & FCapabilityMask;
               Result = HostCapability | Resizability;
               }
            return Result;
            }

         }

      private bool FIsChanged = false;
      public override bool Changed { get { bool Result = FIsChanged; return Result; } }

      #endregion Properties

      #region Segment Methods

      // TCCHSegmentedVIOs constructors, etc. are not in an eqivalent C++... they are NEW additions

      protected TCCHSegmentedVIOs() { }
      public    TCCHSegmentedVIOs(TCCHVIOs aHostVIOs, TCCHSegmentStack aUsedSegments, TCCHSegmentStack aFreeSegments, TCCHVIOsCapabilities aCapability)
         : this()
         {
         Init2(aHostVIOs, aUsedSegments, aFreeSegments, aCapability);
         }

      protected virtual void Init2(TCCHVIOs aHostVIOs, TCCHSegmentStack aUsedSegments,
                                                       TCCHSegmentStack aFreeSegments, TCCHVIOsCapabilities aCapability)
         {
         // Debug.Assert only fires in debug builds; in a release build a null host leaves the
         // object with no segments and zero Capability.
         Debug.Assert(aHostVIOs != null, "Error Creating a TCCHSegmentedVIOs without aHostVIOs");
         Debug.Assert(aUsedSegments != null, "Error Creating a TCCHSegmentedVIOs without aUsedSegments Stack");
         if (aHostVIOs != null)
            {
            FHostVIOs = aHostVIOs;
            FUsedSegments = aUsedSegments;
            FFreeSegments = aFreeSegments;
            // Seek and read are always granted; write and resize only when the caller includes
            // them.
            FCapabilityMask = aCapability | TCCHVIOsCapabilities.vioCanSeek | TCCHVIOsCapabilities.vioCanRead;
            // Puts the cursor on the first segment, whose logical stop is that segment's size.
            CurSegmentIdx = 0;
            // A freshly wrapped stream exposes all its used segments, clamped to int range.
            FSize = (int)Math.Min(int.MaxValue, Math.Max(0L, aUsedSegments.TotalSize));
            }
         }

      ~TCCHSegmentedVIOs()
         {
         Dispose(false);
         }

      #endregion Segment Methods

      #region Overridden VIO Methods

      /// <summary>
      /// Close does the same work as Dispose: it trims the segments and removes the object from
      /// finalization.
      /// </summary>
      public override void Close()
         {
         Dispose(true);
         GC.SuppressFinalize(this);
         }

      /// <summary>
      /// Detaches host and stacks without trimming segments, unlike Close; afterwards Capability is
      /// 0 and reads and writes find no segment.
      /// </summary>
      public virtual void Kill()
         {
         FHostVIOs      = null;
         FUsedSegments  = null;
         FFreeSegments  = null;
         FCapabilityMask = (TCCHVIOsCapabilities)0;
         FCurSegmentIdx = 0;
         FIsChanged     = false;
         FSize          = 0;
         FLogPos        = 0;
         FCurSegmentIdx = 0;
         FCurSegmentLogStart = 0;
         FCurSegmentLogStop = 0;
         }

      public override long Seek(long Offset, SeekOrigin Origin)
         {
         long Result;
         long NewLogPos = 0;
         switch (Origin)
            {
            case SeekOrigin.Begin:   NewLogPos = Offset; break;
            case SeekOrigin.Current: NewLogPos = FLogPos + Offset; break;
            case SeekOrigin.End:     NewLogPos = FSize + Offset; break;
            }
         // The position is clamped to [0, uint.MaxValue] but not to Size, so Seek(-10, Current) at
         // position 4 gives 0. A seek past Size is allowed, and Read then returns 0.
         FLogPos = (uint)Math.Min(uint.MaxValue, Math.Max(0L, NewLogPos));
         Result  = Math.Min(long.MaxValue, FLogPos);
         return Result;
         }

      public override int Read(byte[] Buffer, int Offset, int Count)
         {
         int Result = 0;
         uint LastReadCount = 0;
         uint ThisReadCount = 0;

         // Stops on the first short host read, once Count is reached, at Size, or when the
         // position lies past the last used segment.
         while (LastReadCount == ThisReadCount && (Result < Count && FLogPos < FSize && SyncHostVIOs()))
            {
            // Each host call is clipped to the end of the current segment and to Size, so one read
            // never runs across a segment boundary. With the segment ending at logical 100, FLogPos
            // 90 and Count 50, the first call reads 10 and the next pass moves on to the following
            // segment.
            ThisReadCount = (uint)Math.Max(0L, Math.Min(Math.Min((long)CurSegmentLogStop, FSize) - (long)FLogPos, (long)(Count - Result)));
            LastReadCount = (uint)Math.Max(0, FHostVIOs.Read(Buffer, Offset + Result, Convert.ToInt32(ThisReadCount)));
            Result = Math.Min(int.MaxValue, Result + (int)LastReadCount);
            FLogPos = (uint)Math.Min(uint.MaxValue, FLogPos + LastReadCount);
            }
         return Result;
         }

      /// <summary>
      /// Returns 0 when Count is not positive or the mask lacks vioCanWrite.
      /// </summary>
      public override int Write(byte[] Buffer, int Offset, int Count)
         {
         int Result = 0;
         if (Count > 0 && (FCapabilityMask & TCCHVIOsCapabilities.vioCanWrite) != 0)
            {
            // A write running past Size first asks to grow Size, and through it Capacity. Without
            // vioCanResize that request is ignored, and the next step trims Count to the bytes
            // left before Size.
            if (((long)FLogPos + Count) > FSize)
               Size = (int)Math.Min(int.MaxValue, FLogPos + Count);

            if ((FCapabilityMask & TCCHVIOsCapabilities.vioCanResize) == 0)
               Count = (int)Math.Min(Count, (FSize - FLogPos));

            uint LastWriteCount = 0;
            uint ThisWriteCount = 0;

            while ((LastWriteCount == ThisWriteCount) && (Result < Count && SyncHostVIOs()))
               {
               // As in Read, each host write stops at the current segment's end. SyncHostVIOs has
               // just placed the position inside that segment, so the unsigned subtraction stays
               // positive.
               ThisWriteCount = (uint)Math.Max(0, Math.Min((CurSegmentLogStop - LogPos), (Count - Result)));
               LastWriteCount = (uint)Math.Max(0, FHostVIOs.Write(Buffer, Offset + Result, (int)ThisWriteCount));
               Result += (int)LastWriteCount;
               FLogPos = (uint)Math.Min(uint.MaxValue, FLogPos + LastWriteCount);
               }
            }
         // Changed stays set once any byte has been written.
         FIsChanged = FIsChanged || (Result > 0);
         return Result;
         }

      protected virtual bool SyncCurSegment()
         {
         bool Result = FUsedSegments != null;
         if (Result)
            {
            // Position 0 is reset directly onto the first segment instead of walking back to it.
            if (FLogPos == 0)
               ChangeCurSegmentIdx(0);
               {
               // Walks forward while the position is at or past the cached stop.
               // ChangeCurSegmentIdx returns false at the last segment, which ends the loop.
               while ((FLogPos >= FCurSegmentLogStop) && FCurSegmentIdx < int.MaxValue && ChangeCurSegmentIdx(FCurSegmentIdx + 1))
                  ;//NoOp
               // Walks back while the position is before the cached start. Segment 0 starts at 0,
               // so an unsigned position never asks for index -1.
               while ((FLogPos < FCurSegmentLogStart) && FCurSegmentIdx > int.MinValue && ChangeCurSegmentIdx(FCurSegmentIdx - 1))
                  ;//NoOp
               }
            // False when the position lies past the last segment's stop, which ends the Read and
            // Write loops.
            Result = FLogPos >= FCurSegmentLogStart && FLogPos < FCurSegmentLogStop;
            }
         return Result;
         }

      protected virtual bool SyncHostVIOs()
         {
         bool Result = false;
         if (SyncCurSegment())
            {
            // The host offset is the segment's host Start plus the distance into the segment. For
            // a segment at host 4096 covering logical [100, 150), position 120 seeks the host to
            // 4116.
            long NewPos = Math.Min(long.MaxValue, Math.Max(0u, UsedSegments[FCurSegmentIdx].Start + FLogPos - FCurSegmentLogStart));
            // The seek counts only if the host lands exactly on that offset, so a host that cannot
            // reach it stops the transfer.
            Result = FHostVIOs.Seek(NewPos, SeekOrigin.Begin) == NewPos;
            }
         return Result;
         }

      /// <summary>
      /// Moves the cursor one segment at a time, adding or subtracting each segment's size to carry
      /// the logical start and stop along, and reports whether the requested index was reached.
      /// With sizes 100, 50 and 200, moving from 0 to 2 passes [100, 150) and ends on [150, 350);
      /// asking for 5 stops at 2 and returns false. An empty stack changes nothing.
      /// </summary>
      protected bool ChangeCurSegmentIdx(int NewSegmentIdx)
         {
         bool Result = false;
         if (FUsedSegments != null && FUsedSegments.Count > 0)
            {
            if (NewSegmentIdx == 0)
               {
               FCurSegmentIdx = 0;
               FCurSegmentLogStart = 0;
               FCurSegmentLogStop = TCCHSegmentStack.SizeOfSegment(UsedSegments[0]);
               }
            else
               if (NewSegmentIdx != FCurSegmentIdx)
                  {
                  // Forward movement is capped at the last segment.
                  int MinNewSegmentIdx = Math.Min(FUsedSegments.Count - 1, NewSegmentIdx);
                  while (FCurSegmentIdx < MinNewSegmentIdx)
                     {
                     FCurSegmentIdx++;
                     FCurSegmentLogStart = FCurSegmentLogStop;
                     FCurSegmentLogStop = Math.Min(uint.MaxValue, Math.Max(0u, FCurSegmentLogStop + TCCHSegmentStack.SizeOfSegment(UsedSegments[FCurSegmentIdx])));
                     }

                  while (FCurSegmentIdx > NewSegmentIdx) // FCurSegmentIdx > 0 shouldnt be necessary because we earlier ruled out NewSegmentIdx==0
                     {
                     FCurSegmentIdx--;
                     FCurSegmentLogStop = FCurSegmentLogStart;
                     FCurSegmentLogStart = Math.Max(0u, FCurSegmentLogStop - TCCHSegmentStack.SizeOfSegment(UsedSegments[FCurSegmentIdx]));
                     }
                  }
            Result = FCurSegmentIdx == NewSegmentIdx;
            }
         return Result;
         }

      #endregion Overridden VIO Methods

      #region IDisposable Members

      /// <summary>
      /// Only explicit disposal of a resizable stream trims the used stack to Size, passing the
      /// surplus to the free stack.
      /// </summary>
      protected override void Dispose(bool disposing)
         {
         // A finalizer call skips the trimming, because the segment stacks are managed objects.
         if (disposing && FHostVIOs != null && (Capability & TCCHVIOsCapabilities.vioCanResize) != 0)
            FUsedSegments.PopDownToExactSize(FFreeSegments, (uint)FSize);
         }

      public void Dispose()
         {
         Dispose(true);
         // Take yourself off the Finalization queue 
         // to prevent finalization code for this object
         // from executing a second time.
         GC.SuppressFinalize(this);
         }

      #endregion IDisposable Members

      protected override void SetSize(long NewSize)
         {
         // Negative sizes become 0. The change is dropped when it equals the current Size or the
         // stream lacks vioCanResize.
         NewSize = Math.Max(0L, NewSize);
         if (NewSize != FSize && ((Capability & TCCHVIOsCapabilities.vioCanResize) == TCCHVIOsCapabilities.vioCanResize))
            {
            // A position beyond the new end is pulled back to it, and the segment cursor is
            // resynced.
            if (FLogPos > NewSize)
               {
               FLogPos = (uint)NewSize;
               SyncCurSegment();
               }
            // Shrinking Size leaves Capacity unchanged; only growth beyond Capacity draws new
            // segments.
            if (Capacity < NewSize)
               Capacity = (uint)NewSize;
            FSize = (int)NewSize;
            FIsChanged = true;
            }
         }

      }
   }
