/*
 * Describes one detected object in a fixed sequential layout for native marshalling: ids, a
 * 256-byte description buffer, centre, size and status.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct ObjectDetail
{
    public int id;
    public int type;

    [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 256)]
    public byte[] type_description;
    public float cx;
    public float cy;
    public float w;
    public float h;
    public int status;
}
