using System;
using Xunit;

public class WrapperTests
{
    [Fact]
    public void InitAndRunExRejectsBadArgumentsBeforeNativeCode()
    {
        PQDetectionSDKTool tool = new PQDetectionSDKTool();
        Assert.Equal(1, tool.InitAndRunEx("127.0.0.1", 53607, GET_DETECTION_DATA_MODE.CALLBACK_MODE));
        Assert.Equal(2, tool.InitAndRunEx(null));
        Assert.Equal(2, tool.InitAndRunEx(""));
        Assert.Equal(3, tool.InitAndRunEx("127.0.0.1", 0));
    }

    [Fact]
    public void InitDetectionDataResetsAllocatedArraysAndThrowsOnMissingOnes()
    {
        DetectionData data = new DetectionData();
        PQDetectionSDKTool tool = new PQDetectionSDKTool();
        Assert.Throws<NullReferenceException>(() => tool.InitDetectionData(ref data));

        data.tags = new TagDetail[4];
        data.objects = new ObjectDetail[16];
        for (int i = 0; i < 16; i++)
        {
            data.objects[i] = new ObjectDetail { id = 5, type = 5, status = 5, cx = 1, cy = 1, w = 1, h = 1, type_description = new byte[256] };
            data.objects[i].type_description[0] = (byte)'x';
        }
        for (int i = 0; i < 4; i++)
        {
            data.tags[i] = new TagDetail { id = 5, type = 5, status = 5, cx = 1, cy = 1, w = 1, h = 1 };
        }
        data.tagsCount = 4;
        data.objectsCount = 16;

        tool.InitDetectionData(ref data);

        Assert.Equal(0, data.tagsCount);
        Assert.Equal(0, data.objectsCount);
        Assert.All(data.tags, t => Assert.Equal(new TagDetail { id = -1, type = -1, status = -1 }, t));
        Assert.All(data.objects, o =>
        {
            Assert.Equal((-1, -1, -1), (o.id, o.type, o.status));
            Assert.Equal((0f, 0f, 0f, 0f), (o.cx, o.cy, o.w, o.h));
            Assert.All(o.type_description, b => Assert.Equal(0, b));
        });
    }
}
