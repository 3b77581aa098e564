/*
 * Stand-in for the native PQDetectionSDKTool library. It connects by TCP to a detection server,
 * reads the plain text records that stubs/detection_server.py sends (platform, tag, object, end)
 * and hands each completed frame out by callback or to ProcessDetectedData.
 */
#include <netdb.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#pragma pack(push, 4)
typedef struct
{
    int id;
    int type;
    float cx, cy, w, h;
    int status;
} TagDetail;

typedef struct
{
    int id;
    int type;
    unsigned char type_description[256];
    float cx, cy, w, h;
    int status;
} ObjectDetail;

typedef struct
{
    TagDetail tags[4];
    int tagsCount;
    ObjectDetail objects[16];
    int objectsCount;
} DetectionData;
#pragma pack(pop)

_Static_assert(sizeof(DetectionData) == 4664, "DetectionData must match the C# layout");

typedef void (*PFOnDetected)(DetectionData detectionData);

static pthread_mutex_t m_lock = PTHREAD_MUTEX_INITIALIZER;
static FILE *m_in = NULL;
static pthread_t m_thread;
static int m_callbackMode = 0;
static PFOnDetected m_onDetected = NULL;
static int m_hasPlatform = 0;
static char m_serialNum[15];
static int m_width = 0;
static int m_height = 0;
static int m_hasFrame = 0;
static DetectionData m_frame;

/* Reads one record into *cur; returns 1 when it closes a frame. */
static int parse_line(char *line, DetectionData *cur)
{
    char serial[15] = {0};
    int width, height, n = 0;
    line[strcspn(line, "\r\n")] = 0;
    if (sscanf(line, "platform %14s %d %d", serial, &width, &height) == 3)
    {
        pthread_mutex_lock(&m_lock);
        memcpy(m_serialNum, serial, sizeof serial);
        m_width = width;
        m_height = height;
        m_hasPlatform = 1;
        pthread_mutex_unlock(&m_lock);
        return 0;
    }
    if (strncmp(line, "tag ", 4) == 0 && cur->tagsCount < 4)
    {
        TagDetail *t = &cur->tags[cur->tagsCount];
        if (sscanf(line, "tag %d %d %d %f %f %f %f", &t->id, &t->type, &t->status, &t->cx, &t->cy, &t->w, &t->h) == 7)
            cur->tagsCount++;
        return 0;
    }
    if (strncmp(line, "object ", 7) == 0 && cur->objectsCount < 16)
    {
        ObjectDetail *o = &cur->objects[cur->objectsCount];
        if (sscanf(line, "object %d %d %d %f %f %f %f%n", &o->id, &o->type, &o->status, &o->cx, &o->cy, &o->w, &o->h, &n) == 7)
        {
            if (line[n] == ' ')
                n++;
            strncpy((char *)o->type_description, line + n, sizeof o->type_description - 1);
            cur->objectsCount++;
        }
        return 0;
    }
    return strcmp(line, "end") == 0;
}

static void *receive_frames(void *arg)
{
    DetectionData cur;
    char *line = NULL;
    size_t size = 0;
    memset(&cur, 0, sizeof cur);
    while (getline(&line, &size, m_in) != -1)
    {
        if (!parse_line(line, &cur))
            continue;
        if (m_callbackMode == 1)
        {
            m_onDetected(cur);
        }
        else
        {
            pthread_mutex_lock(&m_lock);
            m_frame = cur;
            m_hasFrame = 1;
            pthread_mutex_unlock(&m_lock);
        }
        memset(&cur, 0, sizeof cur);
    }
    free(line);
    return NULL;
}

int InitAndRun(const char *hostIP, unsigned short port, int callbackMode, PFOnDetected onDetected)
{
    struct addrinfo hints = {0}, *addrs, *a;
    char service[8], *line = NULL;
    size_t size = 0;
    DetectionData cur;
    int fd = -1;

    hints.ai_socktype = SOCK_STREAM;
    snprintf(service, sizeof service, "%u", port);
    if (getaddrinfo(hostIP, service, &hints, &addrs) != 0)
        return -1;
    for (a = addrs; a != NULL && fd < 0; a = a->ai_next)
    {
        fd = socket(a->ai_family, a->ai_socktype, a->ai_protocol);
        if (fd >= 0 && connect(fd, a->ai_addr, a->ai_addrlen) != 0)
        {
            close(fd);
            fd = -1;
        }
    }
    freeaddrinfo(addrs);
    if (fd < 0)
        return -1;

    m_in = fdopen(fd, "r");
    memset(&cur, 0, sizeof cur);
    while (!m_hasPlatform && getline(&line, &size, m_in) != -1)
        parse_line(line, &cur);
    free(line);
    if (!m_hasPlatform)
    {
        fclose(m_in);
        m_in = NULL;
        return -1;
    }

    m_callbackMode = callbackMode;
    m_onDetected = onDetected;
    pthread_create(&m_thread, NULL, receive_frames, NULL);
    return 0;
}

int ProcessDetectedData(DetectionData *data)
{
    int ret = 1;
    pthread_mutex_lock(&m_lock);
    if (m_hasFrame)
    {
        *data = m_frame;
        m_hasFrame = 0;
        ret = 0;
    }
    pthread_mutex_unlock(&m_lock);
    return ret;
}

int GetPlatFormInfo(unsigned char *serialNum, int *width, int *height)
{
    int ret = 0;
    pthread_mutex_lock(&m_lock);
    if (m_hasPlatform)
    {
        memcpy(serialNum, m_serialNum, 14);
        *width = m_width;
        *height = m_height;
        ret = 1;
    }
    pthread_mutex_unlock(&m_lock);
    return ret;
}

void ShutdownAndRelease(void)
{
    if (m_in != NULL)
    {
        shutdown(fileno(m_in), SHUT_RDWR);
        pthread_join(m_thread, NULL);
        fclose(m_in);
        m_in = NULL;
    }
    pthread_mutex_lock(&m_lock);
    m_hasPlatform = 0;
    m_hasFrame = 0;
    pthread_mutex_unlock(&m_lock);
}
