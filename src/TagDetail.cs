/*
 * Describes one detected tag in a fixed sequential layout: id, type, centre, size and status.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct TagDetail
{
    public int id;
    public int type;
    public float cx;
    public float cy;
    public float w;
    public float h;
    public int status;
}
