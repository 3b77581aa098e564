using System.Runtime.InteropServices;

/// <summary>
/// The layout must match the native struct. With Pack = 4 the size is 4*28 + 4 + 16*284 + 4 = 4664
/// bytes. Only the first tagsCount and objectsCount entries hold results.
/// </summary>
[StructLayout(LayoutKind.Sequential, Pack = 4)]
public struct DetectionData
{
    // Tags Detection Result
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4, ArraySubType = UnmanagedType.Struct)]
    public TagDetail[] tags;
    public int tagsCount;
    // Tags Detection Result

    // Objects Detection Result
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.Struct)]
    public ObjectDetail[] objects;
    public int objectsCount;
    // Objects Detection Result
}

// callback mode or default mode enumeration
public enum GET_DETECTION_DATA_MODE
{
    DEFAULT_MODE = 0,  //SDK default mode.The user call ProcessDetectedData function to get result.
    /// <summary>
    /// The value is 1 and is passed to native code as int.
    /// </summary>
    CALLBACK_MODE   //Callback mode, the SDK continuous callback to OnDetected function of user defined, and you should parse the parameter of OnDetected function to get result.
}
