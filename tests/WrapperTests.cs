/*
 * Checks wrapper logic that needs no server: the argument checks in InitAndRunEx, which return a
 * distinct code for each fault, and InitDetectionData, which resets counts and array contents in
 * place.
 */
using System;
using Xunit;

public class WrapperTests
{
    [Fact]
    public void InitAndRunExRejectsBadArgumentsBeforeNativeCode()
    {
        PQDetectionSDKTool tool = new PQDetectionSDKTool();
        // Callback mode without a delegate gives 1, a null or empty host gives 2 and port 0 gives
        // 3, all before any connection is attempted.
        Assert.Equal(1, tool.InitAndRunEx("127.0.0.1", 53607, GET_DETECTION_DATA_MODE.CALLBACK_MODE));
        Assert.Equal(2, tool.InitAndRunEx(null));
        Assert.Equal(2, tool.InitAndRunEx(""));
        Assert.Equal(3, tool.InitAndRunEx("127.0.0.1", 0));
    }

    [Fact]
    public void InitDetectionDataResetsAllocatedArraysAndThrowsOnMissingOnes()
    {
        PQDetectionSDKTool tool = new PQDetectionSDKTool();
        DetectionData data = new DetectionData { tagsCount = 4, objectsCount = 16 };
        // Counts alone are not enough; with the arrays still null, the reset throws.
        Assert.Throws<NullReferenceException>(() => tool.InitDetectionData(ref data));

        data.tags = new TagDetail[4];
        data.objects = new ObjectDetail[16];
        Array.Fill(data.tags, new TagDetail { id = 5, type = 5, status = 5, cx = 1, cy = 1, w = 1, h = 1 });
        for (int i = 0; i < 16; i++)
        {
            data.objects[i] = new ObjectDetail { id = 5, type = 5, status = 5, cx = 1, cy = 1, w = 1, h = 1, type_description = new byte[256] };
            // Setting the last byte checks that the whole description buffer is cleared, not just
            // its start.
            data.objects[i].type_description[255] = 120;
        }
        tool.InitDetectionData(ref data);

        Assert.Equal((0, 0), (data.tagsCount, data.objectsCount));
        // Tags reset to -1 for id, type and status, with every float field at 0.
        Assert.All(data.tags, t => Assert.Equal(new TagDetail { id = -1, type = -1, status = -1 }, t));
        Assert.All(data.objects, o =>
        {
            Assert.Equal((-1, -1, -1, 0f, 0f, 0f, 0f), (o.id, o.type, o.status, o.cx, o.cy, o.w, o.h));
            Assert.Equal(new byte[256], o.type_description);
        });
    }
}
