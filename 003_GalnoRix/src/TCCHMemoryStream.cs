using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.CompilerServices;
using ShineOn.Rtl;
using MelrilixNative;
#if MONO
using StringBuilder = System.Text.StringBuilder;
using XMLDOMDocument = System.Xml.XmlDocument;
using XMLDOMNode = System.Xml.XmlNode;
using XMLDOMElement = System.Xml.XmlElement;
using XMLDOMAttribute = System.Xml.XmlAttribute;
#endif
#if !MONO
using System.Xml;
#endif

namespace GalnoRix {
  //
  // Memory I/O
  //
  public class TCCHMemoryStream : TCCHVIOs
  {
    public const int DefaultAllocGranularity  =  1024;
    public const int MaxAllocGranularity  =  1024*1024;
#region Properties
    MemoryStream FMemory = null;
    long FCapacity = 0;
    int FCapacityMask = 0; /* allocation mask */
    long FSize = 0;
    long FPosition = 0;
    bool FIsChanged = false;
    public System.IO.MemoryStream Memory { get { return FMemory; } }
    public long Capacity {
      get { return FCapacity; }
      set {
        if (value > 0)
          value = (value + FCapacityMask) & (~ FCapacityMask);
        else if (value < 0)
          value = 0;
        if (value != FCapacity)
        {
          FIsChanged = true;
          if (value == 0) {
            FMemory.Dispose();
            FMemory = null;
          }
          else {
            if (FCapacity == 0)
              FMemory = new MemoryStream((int)value);
            FMemory.SetLength(value);
            if (FMemory == null)
              throw new EStreamError(
                "Out of memory while expanding memory stream");
          }
        }
        FCapacity = value;
        if (FSize > FCapacity) FSize = FCapacity;
        if (FPosition > FSize) FPosition = FSize;
      }
    }
    public override TCCHVIOsCapabilities Capability { 
      get { return TCCHVIOsCapabilities.vioAllCapabilities; } }
    public override bool Changed { get { return FIsChanged; } }
#endregion Properties
#region Methods
    public TCCHMemoryStream() : this(DefaultAllocGranularity) { }
    public TCCHMemoryStream(int AllocGranularity) :
      base() {
      AllocGranularity = Math.Min(AllocGranularity, MaxAllocGranularity);
      FCapacityMask = 1;
      while (FCapacityMask < AllocGranularity)
        FCapacityMask *= 2;
      FCapacityMask--;
    }
    public TCCHMemoryStream(byte[] buffer) : this() {
      this.Write(buffer);
    }
    ~TCCHMemoryStream() {
      this.Capacity = 0;
      FSize = 0;
      FPosition = 0;
    }

    protected override void SetSize(long NewSize) {
      if (FSize != NewSize) {
        FIsChanged = true;
        long aPos = FPosition;
        Capacity = NewSize;
        FSize = NewSize;
        if (aPos > NewSize)
          Seek(0,SeekOrigin.End);
      }
    }
    public override long Seek(long Offset,SeekOrigin Origin) {
      switch (Origin) {
      case SeekOrigin.Begin: FPosition = Offset;      break;
      case SeekOrigin.Current: FPosition += Offset;   break;
      case SeekOrigin.End:
        FPosition = FSize + Offset;      break;
      }
      return FPosition;
    }
    public override int Read(byte[] Buffer,int Offset,int Count) {
      int j = 0;
      if (FPosition >= 0 && Count >= 0) {
        j = (int)Math.Max(0L, (long)FSize - FPosition);
        if (j > 0) {
          if (j > Count)
            j = Count;
          FMemory.Position = FPosition;
          j = FMemory.Read(Buffer,Offset,j);
          FPosition += j;
        }
      }
      return j;
    }
    public override int Write(byte[] Buffer,int Offset,int Count) {
      long aPos = Position;

      if (FPosition >= 0 && Count >= 0) {
        long j = FPosition + Count;
        if (j > 0) {
          FIsChanged = true;
          if (j > FSize) {
            if (j > FCapacity)
            {
              Capacity = j;
              if (aPos < j && FPosition != aPos)
                FPosition = aPos;
            }
            FSize = j;
          }
          FMemory.Position = FPosition;
          FMemory.Write(Buffer,Offset,Count);
          FPosition = j;
          return Count;
        }
      }
      return 0;
    }
#endregion Methods
  };
  /* class TCCHRangeVIOs

  This class provides an embedded stream interface */
  //
  // It is suitable for embedded streams (within a larger stream)
  public class TCCHRangeVIOs : TCCHVIOs
  {
#region Properties
    protected TCCHVIOs Host { get; set; }
    protected long StartPos { get; set; }
    protected long EndPos { get; set; }
    protected long CurPos { get; set; }
    protected bool FIsChanged = false;
    public override TCCHVIOsCapabilities Capability {
      get { TCCHVIOsCapabilities aCaps = Host.Capability;
      if ((aCaps & TCCHVIOsCapabilities.vioCanResize) ==
        TCCHVIOsCapabilities.vioCanResize && EndPos < Host.Size)
          aCaps &= ~ TCCHVIOsCapabilities.vioShrinkOnly;
      return aCaps;
      }
    }
    public override bool Changed { get { return FIsChanged; } }
#endregion Properties
#region Methods
    public TCCHRangeVIOs(TCCHVIOs VIOs, long Offset, long Count) {
      if (VIOs == null) 
        throw new ArgumentNullException("VIOs");
      Host = VIOs;
      InitializeRange(Offset,Count);
    }
    protected void InitializeRange(long Offset,long Count) {
      {
        long aSize = Host.Size;
        StartPos = Math.Max(0, Math.Min(Offset, aSize));
        EndPos = Math.Max(0, Math.Min(Offset + Count, aSize));
        CurPos = StartPos;
      }
    } /* TCCHRangeVIOs.InitializeRange */
    protected override void SetSize(long newSize) {
      if((Capability & TCCHVIOsCapabilities.vioCanResize)
        ==TCCHVIOsCapabilities.vioCanResize) {
      newSize = Math.Max(newSize,0);
      if (Size != newSize) {
        Host.Size = StartPos + newSize;
        EndPos = Math.Max(StartPos, Host.Size);
        CurPos = Math.Min(CurPos, EndPos);
        FIsChanged = true;
      }
      }
    }
    public override long Seek(long Offset, System.IO.SeekOrigin Origin) {
      switch (Origin) {
      case System.IO.SeekOrigin.Begin:
        CurPos = StartPos + Offset;
        break;
      case System.IO.SeekOrigin.Current:
        CurPos += Offset;
        break;
      case System.IO.SeekOrigin.End:
        CurPos = EndPos + Offset;
        break;
      }
      CurPos = Math.Max(CurPos,StartPos);
      if ((Capability & TCCHVIOsCapabilities.vioCanResize) == 0)
        CurPos = Math.Min(CurPos, EndPos);
      // If CurPos is off the end, resize the stream
      if (EndPos < CurPos)
        EndPos = CurPos;
      long aRtn = CurPos - StartPos;
      return aRtn;
    }
    public override int Read(byte[] Buffer, int Offset, int Count) {
      int tRtn=0;
      if (CurPos < EndPos && SyncVIOs()) {
        tRtn = Host.Read(Buffer, Offset,
          (int)Math.Min(EndPos-CurPos,Count));
        CurPos += tRtn;
      }
      return tRtn;
    }
    public override int Write(byte[] Buffer, int Offset,
      int Count) {
      int tRtn = 0;
      if ((Capability & TCCHVIOsCapabilities.vioCanResize) == 0) {
        if (CurPos < EndPos && SyncVIOs()) 
          tRtn = Host.Write(Buffer,Offset,(int)Math.Min(
            EndPos - CurPos,Count));
      }
      else {
        if (SyncVIOs())
          tRtn = Host.Write(Buffer, Offset, Count);
      }
      CurPos += tRtn;
      if (EndPos < CurPos) 
        EndPos = CurPos;
      if (tRtn!=0) FIsChanged = true;
      return tRtn;
    }
    protected virtual bool SyncVIOs() {
      bool tRtn = (Host.Seek(CurPos,System.IO.SeekOrigin.Begin) == CurPos);
      return tRtn;
    }
#endregion Methods
  } //end class TCCHRangeVIOs

} //end namespace GalnoRix
