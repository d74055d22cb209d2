/*
 * Keeps an ordered list of [Start, Stop) ranges of uint positions in a growable array and uses it
 * as a stack. Push joins a range to the top one when it begins exactly where the top ends. The
 * Pop-down and Push-up methods move whole ranges between two stacks to reach a byte total, and
 * PopDownToExactSize can split the top range. SaveToVIOs and LoadFromVIOs store the list as a
 * 16-bit count followed by a Start/Stop pair for each range. Static helpers build and test single
 * ranges. The integrity check rebuilds the list in a TCCHSegmentHeap and compares the results.
 */
using System;
using System.Linq;
using System.Text;
using ShineOn.Delphi;
using MelrilixVIOs = GalnoRix.TCCHVIOs;

namespace GalnoRix
{
    public class TCCHSegmentStack : IDisposable
    {
        /// <summary>
        /// Start and Stop are both 0, so SizeOfSegment gives 0. The getters return it for
        /// out-of-range reads, and the Make* helpers return it for empty input.
        /// </summary>
        public static readonly TCCHSegmentRec InternalNullSegment = new TCCHSegmentRec()
                                                                        {
                                                                            Start = 0,
                                                                            Stop = 0
                                                                        };

        /// <summary>
        /// Only the first FCount slots are live; slots from FCount up to FSegments.Length can hold
        /// stale ranges left by Pop.
        /// </summary>
        protected int FCount = 0;
        protected TCCHSegmentRec[] FSegments = new TCCHSegmentRec[0];


        public int Capacity
        {
            get
            {
                int result = FSegments.Length;
                return result;
            }
            // Resizing goes through Delphi.SetLength, and shrinking below FCount cuts the live
            // count too, so Capacity = 0 empties the stack.
            set
            {
                if (value != FSegments.Length)
                    Delphi.SetLength(ref FSegments, value);
                if (FCount > value)
                    FCount = value;
            }
        }

        public int Count
        {
            get { return FCount; }
            set
            {
                if (value != FCount)
                {
                    // Grows by half again to spread reallocations, e.g. asking for 4 with capacity
                    // 3 gives capacity 6; from 0, asking for 1 gives 1.
                    if (value > Capacity)
                        Capacity = value + (value >> 1);
                    // Newly exposed slots get the null segment rather than stale data; shrinking
                    // only lowers FCount.
                    while (FCount < value)
                    {
                        FSegments[FCount] = InternalNullSegment;
                        FCount++;
                    }
                    FCount = value;
                }
            }
        }

        public long TotalSize
        {
            get
            {
                // The sum is kept in long, so several ranges near the uint limit do not wrap.
                long result = 0;
                if (FCount > 0)
                    for (int i = 0; i < FCount; i++)
                        result += (long)SizeOfSegment(FSegments[i]);
                return result;
            }
        }

        public TCCHSegmentRec TOS
        {
            // This goes through the indexer with -1; on an empty stack the index stays -1 and the
            // write is ignored.
            set { this[-1] = value; }
            get
            {
                TCCHSegmentRec result;
                if (FCount > 0)
                    result = FSegments[FCount - 1];
                else
                    result = InternalNullSegment;
                return result;
            }
        }

        /// <summary>
        /// A negative index counts from the end, e.g. with 3 items -1 means 2. Writing at exactly
        /// FCount appends, while writes further out are dropped; reads out of range give the null
        /// segment.
        /// </summary>
        public TCCHSegmentRec this[int Index]
        {
            set
            {
                if (Index < 0)
                    Index += FCount;
                if (Index >= 0 && Index <= FCount)
                {
                    if (Index == FCount)
                        Count = FCount + 1;
                    FSegments[Index] = value;
                }
            }
            get
            {
                if (Index < 0)
                    Index += FCount;
                TCCHSegmentRec result;
                if (Index >= 0 && Index < FCount)
                    result = FSegments[Index];
                else
                    result = InternalNullSegment;
                return result;
            }
        }

        ~TCCHSegmentStack()
        {
            // Dispose(false) does no work, because the only cleanup is the managed Clear.
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // free managed resources here
                Clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Ranges are re-added through Push, so adjacent source ranges are merged in the copy.
        /// </summary>
        public void CopyFrom(TCCHSegmentStack aStack)
        {
            Capacity = aStack.Count;
            Clear();
            for (int i = 0; i < aStack.Count; i++)
                Push(aStack[i]);
        }

        public virtual void Clear()
        {
            // Dropping capacity to 0 frees the array and also zeroes FCount through the Capacity
            // setter.
            Capacity = 0;
        }

        public virtual void Pack()
        {
            // Trims the array to the live ranges, discarding stale slots left after Pop.
            Capacity = Count;
        }

        /// <summary>
        /// A negative FromIdx counts from the end, and a negative ForCount removes the items before
        /// FromIdx. E.g. with 5 items, (-1, -2) gives FromIdx 2 and ForCount 2: item 4 moves to 2
        /// and the count becomes 3. A start before 0 is clamped, and the count shrinks by the same
        /// amount.
        /// </summary>
        protected virtual void DeleteSegment(int FromIdx, int ForCount)
        {
            if (FCount > 0 && ForCount != 0)
            {
                if (FromIdx < 0)
                    FromIdx += FCount;
                if (ForCount < 0)
                {
                    ForCount = -ForCount;
                    FromIdx -= ForCount;
                }
                if (FromIdx < 0)
                {
                    ForCount += FromIdx;
                    FromIdx = 0;
                }
                if (ForCount > 0)
                {
                    int b = FromIdx + ForCount;
                    while (b < FCount)
                    {
                        FSegments[FromIdx] = FSegments[b];
                        FromIdx++;
                        b++;
                    }
                    FCount -= ForCount;
                }
            }
        }

        protected virtual void DeleteSegment(int FromIdx)
        {
            DeleteSegment(FromIdx, 1);
        }

        protected virtual void InsertSegment(int Index, TCCHSegmentRec aSegment)
        {
            // The index is clamped into 0..FCount, and Count grows before shifting so that slot
            // FCount exists.
            if (Index < 0)
            {
                Index = Math.Max(0, Index + FCount); // отрицательный отсчет от конца, ограниченный началом
            }
            if (Index > FCount)
            {
                Index = FCount;
            }
            int i = FCount;
            Count = FCount + 1;
            // перемещаем всё, что уже есть вперед с конца, пока не выйдем на нужную позицию
            while (i > Index)
            {
                FSegments[i] = FSegments[i - 1];
                i--;
            }
            // а теперь вставляем сзади сегмент
            FSegments[Index] = aSegment;
        }

        /// <summary>
        /// Returns the first range in array order whose Start..Stop holds aPos, with both ends
        /// inclusive. So with [10,20] and [20,30], position 20 gives index 0; no match gives -1 and
        /// false.
        /// </summary>
        public virtual bool FindPos(uint aPos, out int Index)
        {
            bool result;
            Index = 0;
            while (Index < FCount && !IntersectSegment(FSegments[Index], aPos))
                Index++;
            result = Index < FCount;
            if (!result)
                Index = -1;
            return result;
        }

        public virtual void Push(TCCHSegmentRec aSegment)
        {
            // Touching ranges merge, e.g. top [0,10) followed by [10,25) becomes one top [0,25)
            // with no change in Count.
            if (FCount > 0 && TOS.Stop == aSegment.Start)
                TOS = MakeSegment(TOS.Start, aSegment.Stop);
            else
            {
                Count = FCount + 1;
                FSegments[Count - 1] = aSegment;
            }
        }

        /// <summary>
        /// Takes whole ranges off aStack's top until at least aSize has moved, so the total can
        /// overshoot. Returns true once aSize is reached; a null aStack moves nothing and returns
        /// aSize &lt;= 0.
        /// </summary>
        public virtual bool PushUpToSize(TCCHSegmentStack aStack, long aSize)
        {
            bool result;
            long z = aSize;
            if (aStack != null)
                while (z > 0 && aStack.Count > 0)
                {
                    TCCHSegmentRec s = aStack.Pop();
                    Push(s);
                    z -= SizeOfSegment(s);
                }
            result = z <= 0;
            return result;
        }

        public virtual TCCHSegmentRec Pop()
        {
            TCCHSegmentRec result;
            // Only FCount drops; the slot keeps its value and the capacity stays the same.
            if (FCount > 0)
            {
                FCount--;
                result = FSegments[FCount];
            }
            else
                result = InternalNullSegment;
            return result;
        }

        /// <summary>
        /// Moves top ranges to aStack, or discards them if it is null, so that this stack keeps the
        /// shortest bottom part whose total is at least aSize. Sizes 10,20,30 with aSize 25: 60-30
        /// &gt; 25 pops the 30; then 30-20 = 10 stops. The result is true with 30 left.
        /// </summary>
        public virtual bool PopDownToSize(TCCHSegmentStack aStack, long aSize)
        {
            bool result;
            if (aSize == 0)
            {
                while (Count > 0)
                    if (aStack != null) aStack.Push(Pop()); else Pop();
                result = Count == 0;
            }
            else
            {
                long ts = TotalSize;
                long x = SizeOfSegment(TOS);
                // On an empty stack TOS has size 0 and ts is 0, so the loop cannot run.
                while (ts - x > aSize)
                {
                    ts -= x;
                    if (aStack != null) aStack.Push(Pop()); else Pop();
                    x = SizeOfSegment(TOS);
                }
                result = ts >= aSize && (ts - (long)SizeOfSegment(TOS)) < aSize;
            }
            return result;
        }

        /// <summary>
        /// Like PopDownToSize but loops while the rest would still reach aSize, then cuts the top
        /// to make the total exact. For [0,10),[100,120),[200,230) and aSize 25: [200,230) is
        /// popped, ts is 30, dt = 5, [115,120) goes to aStack and the top becomes [100,115).
        /// </summary>
        public virtual bool PopDownToExactSize(TCCHSegmentStack aStack, uint aSize)
        {
            bool result;
            if (aSize == 0)
            {
                while (Count > 0)
                    if (aStack != null) aStack.Push(Pop()); else Pop();
                result = Count == 0;
            }
            else
            {
                long ts = TotalSize;
                uint x;
                uint dt;
                TCCHSegmentRec R = TOS;
                x = SizeOfSegment(R);
                while (ts - x >= aSize)
                {
                    ts -= x;
                    if (aStack != null) aStack.Push(Pop()); else Pop();
                    R = TOS;
                    x = SizeOfSegment(R);
                }
                result = ts >= aSize && (ts - x) < aSize;
                if (result && ts > aSize)
                {
                    dt = (uint)(ts - aSize);
                    if (dt > 0)
                    {
                        if (aStack != null)
                            aStack.Push(MakeSegment(R.Stop - dt, R.Stop));
                        TOS = MakeSegment(R.Start, R.Stop - dt);
                    }
                }
            }
            // On success the array is trimmed to the remaining ranges.
            if (result) Capacity = FCount;
            return result;
        }

        public bool SaveToVIOs(MelrilixVIOs aVIO)
        {
            bool result = false;
            // Writes only to a stream with write capability and only when the integrity check
            // passes; otherwise nothing is written and false is returned.
            if (aVIO != null && (aVIO.Capability & TCCHVIOsCapabilities.vioCanWrite) != 0)
            {
                if (CheckSegmentStackIntegrity(this))
                {
                    // сохраняем количество сегментов
                    aVIO.Write(BitConverter.GetBytes((ushort)Count)); 
                    // The layout is a ushort count, then Start and Stop as uint each, in
                    // BitConverter's platform byte order.
                    for (int i = 0; i < Count; i++) // перебираем все наличные сегменты
                    {
                        TCCHSegmentRec segment = FSegments[i];
                        // сохраняем начало сегмента
                        aVIO.Write(BitConverter.GetBytes(segment.Start));
                        // сохраняем конец сегмента 
                        aVIO.Write(BitConverter.GetBytes(segment.Stop)); 
                    }
                    result = true;
                }
            }
            return result;
        }

        public bool LoadFromVIOs(MelrilixVIOs aVIO)
        {
            bool result = false;
            // The stack is emptied first, so a null aVIO leaves it empty and returns false.
            Clear();
            if (aVIO != null)
            {// считываем количество сегментов
                // Setting Count allocates the slots and fills them with null segments, which the
                // loop then overwrites in place.
                Count = aVIO.ReadUInt16();
                result = Count == 0;
                if (!result)
                {
                    for (int i = 0; i < Count; i++) // считываем позиции и длины
                    {
                        uint _S = aVIO.ReadUInt32(); // считываем начало сегмента
                        uint _E = aVIO.ReadUInt32(); // считываем конец сегмента
                        // Ranges are stored as read, without Push, so adjacent ranges stay
                        // separate rather than merged.
                        FSegments[i] = new TCCHSegmentRec
                        {// создаем новый сегмент и добавляем в стек
                            Start = _S,
                            Stop = _E
                        };
                    }
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Stop is exclusive, so [5,8) has size 3; empty or inverted ranges give 0.
        /// </summary>
        public static uint SizeOfSegment(TCCHSegmentRec aSegment)
        {
            uint result = 0;
            if (aSegment.Stop > aSegment.Start)
                result = aSegment.Stop - aSegment.Start;
            return result;
        }

        /// <summary>
        /// Needs aStart strictly below aStop; an equal or inverted pair gives the null segment.
        /// </summary>
        public static TCCHSegmentRec MakeSegment(uint aStart, uint aStop)
        {
            TCCHSegmentRec result;
            if (aStart < aStop)
            {
                result.Start = aStart;
                result.Stop = aStop;
            }
            else
                result = InternalNullSegment;
            return result;
        }

        /// <summary>
        /// A zero size gives the null segment instead of an empty range at aStart.
        /// </summary>
        public static TCCHSegmentRec MakeSizedSegment(uint aStart, uint aSize)
        {
            TCCHSegmentRec result;
            if (aSize != 0)
            {
                result.Start = aStart;
                result.Stop = aStart + aSize;
            }
            else
                result = InternalNullSegment;
            return result;
        }

        /// <summary>
        /// Builds a range open to the uint maximum 0xFFFFFFFF; aStart already at the maximum would
        /// be empty, so the null segment is returned.
        /// </summary>
        public static TCCHSegmentRec MakeLastSegment(uint aStart)
        {
            TCCHSegmentRec result;
            if (aStart < 0xFFFFFFFF)
            {
                result.Start = aStart;
                result.Stop = 0xFFFFFFFF;
            }
            else
                result = InternalNullSegment;
            return result;
        }

        public static bool IsLastSegment(TCCHSegmentRec aSegment)
        {
            bool result = aSegment.Stop == 0xFFFFFFFF && aSegment.Start < 0xFFFFFFFF;
            return result;
        }

        public static bool IntersectSegment(TCCHSegmentRec aSegment, uint aPos)
        {
            // Both ends are inclusive here, unlike SizeOfSegment, which treats Stop as exclusive.
            bool result = aSegment.Start <= aPos && aSegment.Stop >= aPos;
            return result;
        }

        public static bool IntersectSegment(TCCHSegmentRec aSegment, uint aStart, uint aStop)
        {
            // An empty or inverted pair becomes the null segment [0,0], which then matches only
            // ranges that start at 0.
            bool result = IntersectSegment(aSegment, MakeSegment(aStart, aStop));
            return result;
        }

        public static bool IntersectSegment(TCCHSegmentRec aSegment1, TCCHSegmentRec aSegment2)
        {
            // Touching ranges count as intersecting, e.g. [0,10] and [10,20].
            bool result = (aSegment1.Start <= aSegment2.Stop) && (aSegment1.Stop >= aSegment2.Start);
            return result;
        }

        public static TCCHSegmentRec NullSegment()
        {
            TCCHSegmentRec result = InternalNullSegment;
            return result;
        }

        public static bool IsNullSegment(TCCHSegmentRec aSegment)
        {
            // Any range with Stop <= Start counts as null, not only [0,0].
            bool result = (aSegment.Start | aSegment.Stop) == 0 || aSegment.Stop <= aSegment.Start;
            return result;
        }

        public static bool IsValidSegment(TCCHSegmentRec aSegment)
        {
            // Empty ranges (Stop == Start) pass; only inverted ones fail.
            bool result = aSegment.Stop >= aSegment.Start;
            return result;
        }

        /// <summary>
        /// Also covers any gap between the two, e.g. [0,5] and [10,20] give [0,20].
        /// </summary>
        public static TCCHSegmentRec MakeSegmentUnion(TCCHSegmentRec aSegment1, TCCHSegmentRec aSegment2)
        {
            TCCHSegmentRec result;
            result.Start = Math.Min(aSegment1.Start, aSegment2.Start);
            result.Stop = Math.Max(aSegment1.Stop, aSegment2.Stop);
            return result;
        }

        public static bool IsSameSegment(TCCHSegmentRec Segment1, TCCHSegmentRec Segment2)
        {
            bool result = (Segment1.Start == Segment2.Start) && (Segment1.Stop == Segment2.Stop);
            return result;
        }

        public static bool SaveSegmentStack(MelrilixVIOs aVIOs, TCCHSegmentStack aStack)
        {
            bool result = false;
            if (aVIOs != null)
            {
                if (aStack != null)
                    result = aStack.SaveToVIOs(aVIOs);
                else
                {
                    // A null stack is written as just a zero count via WriteWord, with no range
                    // pairs after it.
                    aVIOs.WriteWord(0);
                    result = true;
                }
            }
            return result;
        }

        public static bool LoadSegmentStack(MelrilixVIOs aVIOs, TCCHSegmentStack aStack)
        {
            // A null stack gives false without reading anything.
            bool result = (aStack != null) && aStack.LoadFromVIOs(aVIOs);
            return result;
        }

        /// <summary>
        /// Fails when FCount exceeds Capacity, when any range is inverted, or when the total is
        /// above 0xFFFFFFFF. With two or more ranges it pushes them all into a TCCHSegmentHeap and
        /// requires the same total. When aStack is itself a heap, the result is instead whether the
        /// rebuilt copy matches it range for range.
        /// </summary>
        public static bool CheckSegmentStackIntegrity(TCCHSegmentStack aStack)
        {
            bool result = false;
            if (!(aStack.Capacity < aStack.FCount))
            {
                int i;
                long ts = 0;
                i = 0;
                // The long total can pass the uint range; that stops the loop early and fails the
                // check.
                while (i < aStack.FCount && ts < 0xFFFFFFFF && IsValidSegment(aStack[i]))
                {
                    ts += SizeOfSegment(aStack.FSegments[i]);
                    i++;
                }
                if (i == aStack.FCount && !(ts > 0xFFFFFFFF))
                {
                    if (aStack.FCount <= 1)
                        result = true;
                    else
                    {
                        var TestStack = new TCCHSegmentHeap();
                        try
                        {
                            TestStack.Capacity = aStack.FCount;
                            for (i = 0; i < aStack.FCount; i++)
                                TestStack.Push(aStack.FSegments[i]);
                            result = TestStack.TotalSize == ts;
                            if (aStack is TCCHSegmentHeap)
                            {
                                result = aStack.FCount == TestStack.FCount;
                                for (i = 0; i < aStack.FCount; i++)
                                    result = result && IsSameSegment(aStack.FSegments[i], TestStack.FSegments[i]);
                            }
                        }
                        finally
                        {
                            // Runs in finally, so the test heap's array is freed even if a Push
                            // throws.
                            TestStack.Clear();
                        }
                    }
                }
            }
            return result;
        }
    }
}
