/*
 * Keeps segments as a stack ordered by descending Start, so the top (last) entry is the lowest;
 * pushing merges each new segment with any it intersects or inserts it in order, and FindPos
 * binary-searches that order to place it.
 */
using System;
using MelrilixNative;

namespace GalnoRix {
  public class TCCHSegmentHeap : TCCHSegmentStack
  {
#region Properties
    public new TCCHSegmentRec this[int Index] {
      get { return base[Index]; }
      // A negative Index counts back from the end; the old segment is removed and the new one is
      // pushed, so it lands at its sorted place rather than at Index.
      set {
        if (Index < 0)
          Index += FCount;
        if (Index >= 0 && Index < FCount)
          DeleteSegment(Index, 1);
        Push(value);
      }
    }
#endregion Properties
#region Methods
    public override void Pack() {
      // remove any trailing blanks
      while (FCount > 0 &&
             IsNullSegment((TCCHSegmentRec)(FSegments[Count-1])))
        Pop();
      // pack the stack
      base.Pack();
    }
    /// <summary>
    /// Binary search on descending Start; on a miss Index becomes the insertion point, e.g. for
    /// (20..30),(5..10) and aPos 12, Index ends at 1, before (5..10).
    /// </summary>
    public override bool FindPos(uint aPos, out int Index) {
      bool tRtn;
      int aLo, aHi;
      TCCHSegmentRec aSeg = default(TCCHSegmentRec);

      tRtn = false;
      Index = 0;
      aLo = FSegments.GetLowerBound(0);
      aHi = FCount - 1;
      while (aLo <= aHi)
      {
        Index = (aLo + aHi) / 2;
        aSeg = (TCCHSegmentRec)(FSegments[Index]);
        if (aPos < aSeg.Start) {
          aLo = Index + 1;
        }
        else {
          aHi = Index - 1;
          if (aPos <= aSeg.Stop) {
            tRtn = true;
            // Setting aLo past aHi ends the loop with Index on the hit.
            aLo = Index;
          }
        }
      }
      if (!tRtn && Index < FCount && aPos < aSeg.Start)
        Index++;
      return tRtn;
    }
    public override void Push(TCCHSegmentRec aSegment) {
      int i; bool PreHit; bool PostHit;
      int aPosP;int aPosQ;
      if (IsNullSegment((TCCHSegmentRec)(aSegment)))
        return;
      if (FCount==0) {
        Count = 1;
        FSegments[0] = aSegment;
      }
      else {
        TCCHSegmentRec aTop = TOS;
        // A segment ending at or below the top's Stop only needs comparing with the top.
        if (aSegment.Stop <= aTop.Stop) {
          if (IntersectSegment(aSegment,aTop))
            TOS = MakeSegmentUnion(aSegment,aTop);
          else
            InsertSegment(FCount,aSegment);
        }
        else {
          PreHit = FindPos(aSegment.Start, out aPosP);
          PostHit = FindPos(aSegment.Stop, out aPosQ);
          if (aPosP == aPosQ) {
            if (aPosQ < FCount && aPosQ >= 0 &&
              (PostHit || PreHit || IntersectSegment(
                (TCCHSegmentRec)(FSegments[aPosQ]), aSegment)))
            {
              FSegments[aPosQ] = MakeSegmentUnion(
                (TCCHSegmentRec)(FSegments[aPosQ]), aSegment);
            }
            else 
              InsertSegment(aPosQ,aSegment);
          }
          else {
            // Stop maps to the lower index, so aPosQ..aPosP covers every touched segment; all are
            // merged into aPosQ and the rest are deleted, keeping the unhit aPosP entry.
            i = aPosQ + 1;
            int N = aPosP - aPosQ;
            aSegment = MakeSegmentUnion(aSegment,
              (TCCHSegmentRec)(FSegments[aPosQ]));
            if (PreHit)
              aSegment = MakeSegmentUnion(aSegment,
                (TCCHSegmentRec)(FSegments[aPosP]));
            else N--;
            FSegments[aPosQ] = aSegment;
            if (N > 0)
              DeleteSegment(i,N);
          }
        } 
      }
    }
#endregion Methods
  }
} //end namespace GalnoRix
