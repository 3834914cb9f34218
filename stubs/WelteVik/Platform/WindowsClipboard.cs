// Replaces the studio framework: puts an image on the Windows clipboard as a device-independent bitmap (does nothing on other systems).
using System;
using System.Runtime.InteropServices;

namespace WelteVikCore.Windows;

public static partial class WindowsClipboard
{
    private const uint CfDib = 8;
    private const uint GmemMoveable = 0x0002;

    /// <summary>
    /// Puts width × height pixels of 32-bit blue-green-red-alpha data, bottom row first, on the
    /// clipboard. Returns false off Windows or when the clipboard cannot be opened.
    /// </summary>
    public static bool SetBgraImage(byte[] bgraPixels, int width, int height)
    {
        if (!OperatingSystem.IsWindows())
        {
            return false;
        }

        const int headerSize = 40;
        byte[] dib = new byte[headerSize + bgraPixels.Length];
        // BITMAPINFOHEADER: size, width, height (positive: bottom-up), planes, bits per pixel,
        // compression (BI_RGB), image size; the remaining fields stay zero.
        BitConverter.GetBytes(headerSize).CopyTo(dib, 0);
        BitConverter.GetBytes(width).CopyTo(dib, 4);
        BitConverter.GetBytes(height).CopyTo(dib, 8);
        BitConverter.GetBytes((short)1).CopyTo(dib, 12);
        BitConverter.GetBytes((short)32).CopyTo(dib, 14);
        BitConverter.GetBytes(0).CopyTo(dib, 16);
        BitConverter.GetBytes(bgraPixels.Length).CopyTo(dib, 20);
        bgraPixels.CopyTo(dib, headerSize);

        if (!OpenClipboard(IntPtr.Zero))
        {
            return false;
        }

        try
        {
            EmptyClipboard();
            IntPtr handle = GlobalAlloc(GmemMoveable, (UIntPtr)dib.Length);
            if (handle == IntPtr.Zero)
            {
                return false;
            }

            IntPtr target = GlobalLock(handle);
            Marshal.Copy(dib, 0, target, dib.Length);
            GlobalUnlock(handle);
            // The clipboard owns the memory once SetClipboardData succeeds.
            if (SetClipboardData(CfDib, handle) != IntPtr.Zero)
            {
                return true;
            }

            GlobalFree(handle);
            return false;
        }
        finally
        {
            CloseClipboard();
        }
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool OpenClipboard(IntPtr owner);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool CloseClipboard();

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool EmptyClipboard();

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetClipboardData(uint format, IntPtr memory);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr GlobalAlloc(uint flags, UIntPtr bytes);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr GlobalLock(IntPtr memory);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool GlobalUnlock(IntPtr memory);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern IntPtr GlobalFree(IntPtr memory);
}
