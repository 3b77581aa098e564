/*
 * Demonstrates the wrapper: Main starts the library in default mode on the local host and, if that
 * fails, shuts it down and exits. Otherwise it polls ProcessDetectedFrameEx forever into a static
 * DetectionData and prints every frame that returns 0 through OnDetected, which lists only the
 * first tagsCount tags and objectsCount objects.
 */
using System;
using System.Text;

namespace TestSDK_CS
{
    class TestSDK_CS
    {
        static DetectionData m_detectionData;

        static void OnDetected(DetectionData detectionData)
        {
            for (int i = 0; i < detectionData.tagsCount; i++)
            {
                // Tag status is printed under the tagAction label, and only the centre is shown,
                // not the size.
                Console.WriteLine("tagId: {0}, \ttagType: {1}, \ttagAction: {2}, \tnX: {3:F2}, \tnY: {4:F2}",
                    detectionData.tags[i].id,
                    detectionData.tags[i].type,
                    detectionData.tags[i].status,
                    detectionData.tags[i].cx,
                    detectionData.tags[i].cy);
            }
            for (int i = 0; i < detectionData.objectsCount; i++)
            {
                // The description buffer is decoded and cut at the first zero byte, so the padding
                // after the text is not printed.
                Console.WriteLine("eyesid: {0}, \ttype: {1}, \ttype_description: {2} \tstatus: {3}, \tnX: {4:F2}, \tnY: {5:F2}",
                    detectionData.objects[i].id,
                    detectionData.objects[i].type,
                    Encoding.ASCII.GetString(detectionData.objects[i].type_description).Split('\0')[0],
                    detectionData.objects[i].status,
                    detectionData.objects[i].cx,
                    detectionData.objects[i].cy);
            }
        }

        static void Main(string[] args)
        {

            PQDetectionSDKTool pqDetectionSDKTool = new PQDetectionSDKTool();
            int nRet = pqDetectionSDKTool.InitAndRunEx("127.0.0.1", 53607, GET_DETECTION_DATA_MODE.DEFAULT_MODE); // GET_DETECTION_DATA_MODE.DEFAULT_MODE or  GET_DETECTION_DATA_MODE.CALLBACK_MODE
            if (nRet != 0)
            {
                Console.WriteLine("Init error.");
                pqDetectionSDKTool.ShutdownAndReleaseEx();
                pqDetectionSDKTool = null;
                return;
            }

            while (true)
            {
                // A nonzero return skips printing and polling continues; the loop has no exit, so
                // shutdown runs only on the init-failure path.
                int p = pqDetectionSDKTool.ProcessDetectedFrameEx(ref m_detectionData); // m_detectionData is global variable
                if (p == 0)
                {
                    OnDetected(m_detectionData);
                }
            }
        }
    }
}
