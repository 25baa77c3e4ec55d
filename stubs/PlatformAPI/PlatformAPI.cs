// STAND-IN for PlatformAPI, the Windows CE imaging API (the COM imaging factory), which exists
// only on the device. brariZa's mcAlphaImage uses it only when mcTools.IsMobileDevice is true,
// so on Linux and the desktop nothing here runs; it holds the types that code names.
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace PlatformAPI
{
    public enum BufferDisposalFlag
    {
        BufferDisposalFlagNone = 0
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ImageInfo
    {
        public uint Width;
        public uint Height;
    }

    /// <summary>
    /// Passed by value to the native AlphaBlend (BLENDFUNCTION).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BlendFunction
    {
        public byte BlendOp;
        public byte BlendFlags;
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
    }

    public interface IImage
    {
        void GetImageInfo(out ImageInfo info);
        void Draw(IntPtr hdc, ref Rectangle dstRect, IntPtr srcRect);
    }

    public interface IImagingFactory
    {
        void CreateImageFromFile(string fileName, out IImage image);
        void CreateImageFromBuffer(byte[] buffer, uint size, BufferDisposalFlag disposalFlag, out IImage image);
    }
}
