/*
 * Wraps a native detection library for managed callers. InitAndRunEx validates its arguments,
 * turns the host address into a zero-terminated ASCII buffer and starts the library. Results then
 * come either by polling ProcessDetectedFrameEx in default mode or through the given delegate in
 * callback mode. ShutdownAndReleaseEx stops the library only after a successful start, tracked by
 * m_initOK, and the Init helpers reset a DetectionData to sentinel values.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

public class PQDetectionSDKTool
{
    [DllImport("PQDetectionSDKTool.dll",
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "InitAndRun",
        CharSet = CharSet.Ansi)]
    private static extern int InitAndRun(byte[] hostIP, ushort port, int callbackMode, PFOnDetected OnDetected);

    [DllImport("PQDetectionSDKTool.dll",
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "ShutdownAndRelease",
        CharSet = CharSet.Ansi)]
    private static extern void ShutdownAndRelease();

    [DllImport("PQDetectionSDKTool.dll",
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "ProcessDetectedData",
        CharSet = CharSet.Ansi)]
    private static extern int ProcessDetectedData(ref DetectionData detectionData);

    [DllImport("PQDetectionSDKTool.dll",
        CallingConvention = CallingConvention.Cdecl,
        EntryPoint = "GetPlatFormInfo",
        CharSet = CharSet.Auto)]
    private static extern bool GetPlatFormInfo(byte[] serialNum,
        ref int width,
        ref int height);

    /// <summary>
    /// Set only when the native start returns 0; it gates the native shutdown call.
    /// </summary>
    bool m_initOK = false;

    // callback function pointer type
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void PFOnDetected(DetectionData detectionData);
    /// <summary>
    /// Keeps a reference to the delegate handed to native code for as long as this object lives.
    /// </summary>
    PFOnDetected m_onDetected = null;
    GET_DETECTION_DATA_MODE m_callbackMode = GET_DETECTION_DATA_MODE.CALLBACK_MODE; // GET_DETECTION_DATA_MODE.CALLBACK_MODE or GET_DETECTION_DATA_MODE.DEFAULT_MODE
    byte[] m_baHostIP = null;
    ushort m_port = 0;

    public PQDetectionSDKTool()
    {
    }

    ~PQDetectionSDKTool()
    {
    }

    public void OnDetected(DetectionData detectionData)
    {
    }

    /// <summary>
    /// Returns 1 for callback mode without a delegate, 2 for a null or empty host, 3 for port 0,
    /// otherwise the native start result.
    /// </summary>
    public int InitAndRunEx(string hostIP = "127.0.0.1",
        ushort port = 53607,
        GET_DETECTION_DATA_MODE callbackMode = GET_DETECTION_DATA_MODE.DEFAULT_MODE,
        PFOnDetected OnDetected = null)
    {
        int nRet = 0;

        if (callbackMode == GET_DETECTION_DATA_MODE.CALLBACK_MODE && OnDetected == null)
            return 1;

        // These fields are assigned before the host and port checks, so a call that then returns 2
        // or 3 still overwrites them.
        m_callbackMode = callbackMode;
        m_onDetected = OnDetected;

        if (hostIP == null || hostIP.Length == 0)
            return 2;

        m_baHostIP = new byte[hostIP.Length + 1];
        Encoding encAnsi = Encoding.ASCII;
        Encoding encUnicode = Encoding.Unicode;
        byte[] baUnicodes = encUnicode.GetBytes(hostIP);
        Encoding.Convert(encUnicode, encAnsi, baUnicodes).CopyTo(m_baHostIP, 0);

        // A ushort cannot exceed 65535, so only port 0 is rejected here.
        if (port < 1 || port > 65535)
            return 3;
        m_port = port;

        nRet = InitAndRun(m_baHostIP, m_port, (int)m_callbackMode, m_onDetected);
        if (nRet != 0)
            return nRet;
        m_initOK = true;

        return nRet;
    }

    public void ShutdownAndReleaseEx()
    {
        // Native shutdown runs at most once per successful start, and the flag is cleared either
        // way.
        if (m_initOK)
            ShutdownAndRelease();

        m_initOK = false;
    }

    public int ProcessDetectedFrameEx(ref DetectionData detectionData)
    {
        return ProcessDetectedData(ref detectionData);
    }

    // init objectDetail struct
    public void InitObjectDetail(ref ObjectDetail pObjectDetail)
    {
        pObjectDetail.id = -1;
        pObjectDetail.status = -1;
        pObjectDetail.type = -1;
        // A default-constructed struct has a null buffer, in which case clearing is skipped.
        if (pObjectDetail.type_description != null)
            Array.Clear(pObjectDetail.type_description, 0, 256);
        pObjectDetail.cx = 0;
        pObjectDetail.cy = 0;
        pObjectDetail.w = 0;
        pObjectDetail.h = 0;
    }

    public void InitTagDetail(ref TagDetail pTagDetail)
    {
        pTagDetail.id = -1;
        pTagDetail.status = -1;
        pTagDetail.type = -1;
        pTagDetail.cx = 0;
        pTagDetail.cy = 0;
        pTagDetail.w = 0;
        pTagDetail.h = 0;
    }

    // init detectionData struct 
    public void InitDetectionData(ref DetectionData detectionData)
    {
        detectionData.objectsCount = 0;
        // The loop bounds match the marshalled array sizes, 16 objects and 4 tags; both arrays
        // must already be allocated or indexing throws.
        for (int i = 0; i < 16; i++)
        {
            InitObjectDetail(ref detectionData.objects[i]);
        }

        detectionData.tagsCount = 0;
        for (int i = 0; i < 4; i++)
        {
            InitTagDetail(ref detectionData.tags[i]);
        }

    }

    public bool GetPlatFormInfo(ref string serialNum,
        ref int width,
        ref int height)
    {
        // The returned string always has 14 characters, because every byte, trailing zeros
        // included, is decoded.
        byte[] baserialNum = new byte[14];
        bool retGetPlatFormInfo = GetPlatFormInfo(baserialNum,
            ref width,
            ref height);

        serialNum = Encoding.ASCII.GetString(baserialNum);
        return retGetPlatFormInfo;
    }
}
