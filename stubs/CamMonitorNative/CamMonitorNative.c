/*
 * Stand-in for the native video library CamMonitorNative_x64.dll (a video renderer and client of a
 * video server), built with gcc as a shared object of that name for CamMonitorControl under Mono.
 * It exports the version-1 function table "CamMonitorSDK" that CamMonitorImportedSDK binds, and
 * does the plain work behind it without any video:
 *  - creates and destroys monitor objects (telling registered destroy observers), keeps their
 *    option values, size, export folder, per-camera size and processing values and shown cameras;
 *  - remembers the callbacks it raises (connect state, camera list, camera info change);
 *  - Connect reports, from a thread of its own, the connect state (1 = connected) and the camera
 *    list (one OnCamListChange per camera with action 1, then camId -1 closing the list). The
 *    camera ids come from the connect string ("cams=1,2,3" in the address or the uri, the address
 *    being the text before '?') or else from the line "cams=..." of CamMonitorNative.ini beside
 *    this library; IsConnected and GetCurIp answer from that state. With "lost" in the address
 *    (e.g. "127.0.0.1?cams=1&lost") the thread then reports connect state 2 (connection lost);
 *  - DoReactMonitor handles MONITOR||EXPORT_FRAME|cam<id>,file<path> by writing a blank 24-bit BMP
 *    of the camera's size (SetCamSize), else the monitor's size (OnSize), else 640x480;
 *  - keeps messages (TYPE|ID|ACTION|name<value>,...) for the msg4c_* functions, reference counted.
 * The table entries no caller reaches, and those whose input nothing here reads, share one
 * function that does nothing (no_work).
 * Text crosses as UTF-16 (LPWStr); text getters return the size the text needs, terminator
 * included, and fill the buffer only when that fits in size.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define EXPORT __attribute__((visibility("default")))
#define MAX_CAMS 256

typedef uint16_t wch;

/* ---- UTF-16 text ---- */

static size_t wlen(const wch *s)
{
    size_t n = 0;
    if (s)
        while (s[n])
            n++;
    return n;
}

static wch *wdupn(const wch *s, size_t n)
{
    wch *r = malloc((n + 1) * sizeof(wch));
    if (n)
        memcpy(r, s, n * sizeof(wch));
    r[n] = 0;
    return r;
}

static wch *wdup(const wch *s)
{
    return wdupn(s, wlen(s));
}

static wch *wfromutf8(const char *s)
{
    size_t n = s ? strlen(s) : 0, k = 0;
    wch *r = malloc((n + 1) * sizeof(wch));
    for (size_t i = 0; i < n; i++)
    {
        unsigned char c = (unsigned char)s[i];
        if (c < 0x80)
            r[k++] = c;
        else if ((c & 0xE0) == 0xC0 && i + 1 < n)
        {
            r[k++] = (wch)(((c & 0x1F) << 6) | (s[i + 1] & 0x3F));
            i++;
        }
        else if ((c & 0xF0) == 0xE0 && i + 2 < n)
        {
            r[k++] = (wch)(((c & 0x0F) << 12) | ((s[i + 1] & 0x3F) << 6) | (s[i + 2] & 0x3F));
            i += 2;
        }
        else
            r[k++] = '?';
    }
    r[k] = 0;
    return r;
}

/* UTF-8 copy of a UTF-16 text (characters of the basic plane). */
static char *wtoutf8(const wch *s)
{
    size_t n = wlen(s), k = 0;
    char *r = malloc(n * 3 + 1);
    for (size_t i = 0; i < n; i++)
    {
        wch c = s[i];
        if (c < 0x80)
            r[k++] = (char)c;
        else if (c < 0x800)
        {
            r[k++] = (char)(0xC0 | (c >> 6));
            r[k++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            r[k++] = (char)(0xE0 | (c >> 12));
            r[k++] = (char)(0x80 | ((c >> 6) & 0x3F));
            r[k++] = (char)(0x80 | (c & 0x3F));
        }
    }
    r[k] = 0;
    return r;
}

static int weq(const wch *a, const wch *b)
{
    size_t n = wlen(a);
    return n == wlen(b) && (n == 0 || memcmp(a, b, n * sizeof(wch)) == 0);
}

static int weqa(const wch *a, const char *b)
{
    size_t n = strlen(b);
    if (wlen(a) != n)
        return 0;
    for (size_t i = 0; i < n; i++)
        if (a[i] != (unsigned char)b[i])
            return 0;
    return 1;
}

/* Copies text to a caller's buffer of size characters; returns the size it needs. */
static int32_t wout(const wch *text, wch *buf, int64_t size)
{
    size_t n = wlen(text);
    if (buf && size > 0)
    {
        if ((int64_t)n + 1 <= size)
        {
            if (n)
                memcpy(buf, text, n * sizeof(wch));
            buf[n] = 0;
        }
        else
            buf[0] = 0;
    }
    return (int32_t)(n + 1);
}

/* Parses "1,2,3" into ids; returns their count. */
static int parse_ids(const char *s, int *ids, int max)
{
    int count = 0;
    while (s && *s && count < max)
    {
        char *end;
        long v = strtol(s, &end, 10);
        if (end == s)
            break;
        ids[count++] = (int)v;
        s = end;
        while (*s == ',' || *s == ' ')
            s++;
    }
    return count;
}

/* ---- messages: TYPE|ID|ACTION|name<value>,name<value> ---- */

typedef struct
{
    wch *name, *value;
} param;

typedef struct message
{
    int refs;
    wch *type, *id, *action;
    param *params;
    int count;
} message;

static pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;

static message *msg_new(const wch *type, const wch *id, const wch *action)
{
    message *m = calloc(1, sizeof(message));
    m->refs = 1;
    m->type = wdup(type);
    m->id = wdup(id);
    m->action = wdup(action);
    return m;
}

static void msg_clear_params(message *m)
{
    for (int i = 0; i < m->count; i++)
    {
        free(m->params[i].name);
        free(m->params[i].value);
    }
    free(m->params);
    m->params = NULL;
    m->count = 0;
}

static void msg_free(message *m)
{
    msg_clear_params(m);
    free(m->type);
    free(m->id);
    free(m->action);
    free(m);
}

static param *msg_find(message *m, const wch *name)
{
    for (int i = 0; i < m->count; i++)
        if (weq(m->params[i].name, name))
            return &m->params[i];
    return NULL;
}

static void msg_set(message *m, const wch *name, size_t nameLen, const wch *value, size_t valueLen)
{
    wch *n = wdupn(name, nameLen);
    param *p = msg_find(m, n);
    if (p)
    {
        free(n);
        free(p->value);
    }
    else
    {
        m->params = realloc(m->params, (m->count + 1) * sizeof(param));
        p = &m->params[m->count++];
        p->name = n;
    }
    p->value = wdupn(value, valueLen);
}

/* name<value>,name<value>; a value may hold nested <...>. */
static void msg_parse_params(message *m, const wch *s)
{
    size_t i = 0, n = wlen(s);
    while (i < n)
    {
        size_t nameStart = i;
        while (i < n && s[i] != '<')
            i++;
        if (i >= n)
            break;
        size_t nameEnd = i++, valueStart = i;
        int depth = 1;
        while (i < n)
        {
            if (s[i] == '<')
                depth++;
            else if (s[i] == '>' && --depth == 0)
                break;
            i++;
        }
        msg_set(m, s + nameStart, nameEnd - nameStart, s + valueStart, i - valueStart);
        i++;
        while (i < n && s[i] == ',')
            i++;
    }
}

static void msg_parse(message *m, const wch *s)
{
    const wch *field[3] = { NULL, NULL, NULL };
    size_t len[3] = { 0, 0, 0 };
    size_t i = 0, n = wlen(s);
    for (int f = 0; f < 3; f++)
    {
        size_t start = i;
        while (i < n && s[i] != '|')
            i++;
        field[f] = s + start;
        len[f] = i - start;
        if (i < n)
            i++;
    }
    free(m->type);
    free(m->id);
    free(m->action);
    m->type = wdupn(field[0], len[0]);
    m->id = wdupn(field[1], len[1]);
    m->action = wdupn(field[2], len[2]);
    msg_clear_params(m);
    msg_parse_params(m, s + i);
}

#define MSG(h) ((message *)(intptr_t)(h))

EXPORT int64_t msg4c_CreateMessageW(int32_t objectType, const wch *sourceType, const wch *sourceId, const wch *action)
{
    return (int64_t)(intptr_t)msg_new(sourceType, sourceId, action);
}

EXPORT int32_t msg4c_AddRef(int64_t msg)
{
    pthread_mutex_lock(&g_lock);
    int refs = ++MSG(msg)->refs;
    pthread_mutex_unlock(&g_lock);
    return refs;
}

EXPORT int32_t msg4c_DecRef(int64_t msg)
{
    pthread_mutex_lock(&g_lock);
    int refs = --MSG(msg)->refs;
    pthread_mutex_unlock(&g_lock);
    if (refs == 0)
        msg_free(MSG(msg));
    return refs;
}

EXPORT int32_t msg4c_GetSourceType_SafeW(int64_t msg, wch *ret, uint32_t size) { return wout(MSG(msg)->type, ret, size); }
EXPORT int32_t msg4c_GetSourceId_SafeW(int64_t msg, wch *ret, uint32_t size) { return wout(MSG(msg)->id, ret, size); }
EXPORT int32_t msg4c_GetAction_SafeW(int64_t msg, wch *ret, uint32_t size) { return wout(MSG(msg)->action, ret, size); }

EXPORT int32_t msg4c_SetSourceTypeW(int64_t msg, const wch *value)
{
    free(MSG(msg)->type);
    MSG(msg)->type = wdup(value);
    return 1;
}

EXPORT int32_t msg4c_SetSourceIdW(int64_t msg, const wch *value)
{
    free(MSG(msg)->id);
    MSG(msg)->id = wdup(value);
    return 1;
}

EXPORT int32_t msg4c_SetActionW(int64_t msg, const wch *value)
{
    free(MSG(msg)->action);
    MSG(msg)->action = wdup(value);
    return 1;
}

/* A missing parameter reads as an empty text. */
EXPORT int32_t msg4c_GetParam_SafeW(int64_t msg, const wch *name, wch *ret, uint32_t size)
{
    param *p = msg_find(MSG(msg), name);
    return wout(p ? p->value : NULL, ret, size);
}

EXPORT int32_t msg4c_SetParamW(int64_t msg, const wch *name, const wch *value)
{
    msg_set(MSG(msg), name, wlen(name), value, wlen(value));
    return 1;
}

EXPORT int32_t msg4c_StringToMsgW(int64_t msg, const wch *str)
{
    msg_parse(MSG(msg), str);
    return 1;
}

/* ---- monitors ---- */

typedef void (*state_cb)(int64_t sender, int32_t state);
typedef void (*camlist_cb)(int64_t sender, int32_t camId, int32_t action);
typedef int32_t (*caminfo_cb)(int64_t sender, int64_t msg);
typedef void (*destroy_cb)(int64_t uniqueMonitorId, int64_t camMonitorImpl);

typedef struct
{
    int id;
    int width, height;
    int processing[32];
} camera;

typedef struct monitor
{
    int64_t uid;
    int32_t overlayMode, camMenuOptions, camButtonsOptions, mainPanelOptions, camMenuProcessingOptions, keysOptions, contextMenuMode;
    uint32_t restoreModeTimeout;
    int cx, cy;
    wch *exportDir;
    /* connection */
    int connected;
    int lost;
    wch *curIp;
    camera cams[MAX_CAMS];
    int camCount;
    int shown[MAX_CAMS];
    int shownCount;
    pthread_t connectThread;
    int connectThreadRunning;
    /* the callbacks it raises, as registered */
    state_cb connectStateChanged;
    camlist_cb camListChange;
    caminfo_cb changeCamInfo;
} monitor;

#define MON(h) ((monitor *)(intptr_t)(h))

typedef struct
{
    destroy_cb start, destroyed;
} observer;

static observer g_observers[64];
static int g_observerCount;
static int64_t g_lastObserverUid;

static camera *find_cam(monitor *m, int id)
{
    for (int i = 0; i < m->camCount; i++)
        if (m->cams[i].id == id)
            return &m->cams[i];
    return NULL;
}

EXPORT int64_t CamMonitor_ctor(int64_t uid, const void *settings, uint64_t settingsSize, const wch *accessToken)
{
    monitor *m = calloc(1, sizeof(monitor));
    m->uid = uid;
    return (int64_t)(intptr_t)m;
}

static void join_connect(monitor *m)
{
    if (!m->connectThreadRunning)
        return;
    if (pthread_equal(m->connectThread, pthread_self()))
        pthread_detach(m->connectThread);
    else
        pthread_join(m->connectThread, NULL);
    m->connectThreadRunning = 0;
}

EXPORT void CamMonitor_dtor(int64_t camMonitor)
{
    monitor *m = MON(camMonitor);
    observer copy[64];
    join_connect(m);
    pthread_mutex_lock(&g_lock);
    int count = g_observerCount;
    memcpy(copy, g_observers, sizeof(copy));
    pthread_mutex_unlock(&g_lock);
    for (int i = 0; i < count; i++)
        if (copy[i].start)
            copy[i].start(m->uid, camMonitor);
    free(m->exportDir);
    free(m->curIp);
    int64_t uid = m->uid;
    free(m);
    for (int i = 0; i < count; i++)
        if (copy[i].destroyed)
            copy[i].destroyed(uid, camMonitor);
}

#define OPTION(type, name, field) \
    EXPORT type CamMonitor_get_##name(int64_t camMonitor) { return MON(camMonitor)->field; } \
    EXPORT void CamMonitor_set_##name(int64_t camMonitor, type value) { MON(camMonitor)->field = value; }

OPTION(int32_t, OverlayMode, overlayMode)
OPTION(int32_t, CamMenuOptions, camMenuOptions)
OPTION(int32_t, CamButtonsOptions, camButtonsOptions)
OPTION(int32_t, MainPanelOptions, mainPanelOptions)
OPTION(int32_t, CamMenuProcessingOptions, camMenuProcessingOptions)
OPTION(uint32_t, RestoreModeTimeout, restoreModeTimeout)
OPTION(int32_t, KeysOptions, keysOptions)
OPTION(int32_t, ContextMenuMode, contextMenuMode)

/* The "cams=" value of a connect string, or NULL. */
static const char *cams_in(const char *text)
{
    const char *p = text ? strstr(text, "cams=") : NULL;
    return p ? p + 5 : NULL;
}

/* Camera ids from the line "cams=..." of CamMonitorNative.ini beside this library. */
static int cams_from_settings(int *ids, int max)
{
    Dl_info info;
    char path[4096], line[4096];
    int count = 0;
    if (!dladdr((void *)cams_from_settings, &info) || !info.dli_fname)
        return 0;
    snprintf(path, sizeof(path), "%s", info.dli_fname);
    char *slash = strrchr(path, '/');
    snprintf(slash ? slash + 1 : path, sizeof(path) - (slash ? (size_t)(slash + 1 - path) : 0), "CamMonitorNative.ini");
    FILE *f = fopen(path, "r");
    if (!f)
        return 0;
    while (fgets(line, sizeof(line), f))
        if (strncmp(line, "cams=", 5) == 0)
            count = parse_ids(line + 5, ids, max);
    fclose(f);
    return count;
}

static void *connect_worker(void *arg)
{
    monitor *m = arg;
    int64_t self = (int64_t)(intptr_t)m;
    int ids[MAX_CAMS];
    pthread_mutex_lock(&g_lock);
    int count = m->camCount, lost = m->lost;
    for (int i = 0; i < count; i++)
        ids[i] = m->cams[i].id;
    state_cb state = m->connectStateChanged;
    pthread_mutex_unlock(&g_lock);
    if (state)
        state(self, 1);
    for (int i = 0; i <= count; i++)
    {
        pthread_mutex_lock(&g_lock);
        camlist_cb list = m->camListChange;
        pthread_mutex_unlock(&g_lock);
        if (list)
            list(self, i < count ? ids[i] : -1, i < count ? 1 : 0);
    }
    if (lost && state)
        state(self, 2);
    return NULL;
}

EXPORT void CamMonitor_Connect(int64_t camMonitor, const wch *ip, const wch *login, const wch *password, const wch *archpassword, const wch *uri)
{
    monitor *m = MON(camMonitor);
    int ids[MAX_CAMS], count;
    char *ip8 = wtoutf8(ip), *uri8 = wtoutf8(uri);
    const char *cams = cams_in(ip8);
    if (!cams)
        cams = cams_in(uri8);
    count = cams ? parse_ids(cams, ids, MAX_CAMS) : cams_from_settings(ids, MAX_CAMS);
    char *query = strchr(ip8, '?');
    int lost = query && strstr(query, "lost");
    if (query)
        *query = 0;
    join_connect(m);
    pthread_mutex_lock(&g_lock);
    m->lost = lost;
    free(m->curIp);
    m->curIp = wfromutf8(ip8);
    m->camCount = 0;
    m->shownCount = 0;
    for (int i = 0; i < count; i++)
    {
        memset(&m->cams[i], 0, sizeof(camera));
        m->cams[i].id = ids[i];
    }
    m->camCount = count;
    m->connected = 1;
    pthread_mutex_unlock(&g_lock);
    free(ip8);
    free(uri8);
    m->connectThreadRunning = pthread_create(&m->connectThread, NULL, connect_worker, m) == 0;
}

EXPORT int32_t CamMonitor_IsConnected(int64_t camMonitor) { return MON(camMonitor)->connected; }

EXPORT int32_t CamMonitor_Disconnect(int64_t camMonitor)
{
    monitor *m = MON(camMonitor);
    join_connect(m);
    m->connected = 0;
    m->camCount = 0;
    m->shownCount = 0;
    if (m->connectStateChanged)
        m->connectStateChanged(camMonitor, 0);
    return 1;
}

EXPORT int32_t CamMonitor_GetCurIpSafe(int64_t camMonitor, wch *res, int32_t size) { return wout(MON(camMonitor)->curIp, res, size); }

/* Raw messages go to the server, which is there only while connected. */
EXPORT int32_t CamMonitor_SendRawMessage(int64_t camMonitor, const wch *message) { return MON(camMonitor)->connected; }

/* Shows (show != 0) or hides one camera of the list; 0 for a camera the list lacks. */
EXPORT int32_t CamMonitor_ShowCam(int64_t camMonitor, int32_t camId, int32_t compress, int32_t show)
{
    monitor *m = MON(camMonitor);
    int at = -1;
    if (!find_cam(m, camId))
        return 0;
    for (int i = 0; i < m->shownCount; i++)
        if (m->shown[i] == camId)
            at = i;
    if (show && at < 0)
        m->shown[m->shownCount++] = camId;
    else if (!show && at >= 0)
        m->shown[at] = m->shown[--m->shownCount];
    return 1;
}

EXPORT int32_t CamMonitor_RemoveAllCams(int64_t camMonitor)
{
    int count = MON(camMonitor)->shownCount;
    MON(camMonitor)->shownCount = 0;
    return count;
}

/* The shown cameras, as "1,2,3". */
EXPORT int32_t CamMonitor_GetLayoutSafe(int64_t camMonitor, wch *res, int32_t size)
{
    monitor *m = MON(camMonitor);
    char text[MAX_CAMS * 12] = "";
    size_t n = 0;
    for (int i = 0; i < m->shownCount; i++)
        n += snprintf(text + n, sizeof(text) - n, i ? ",%d" : "%d", m->shown[i]);
    wch *w = wfromutf8(text);
    int32_t need = wout(w, res, size);
    free(w);
    return need;
}

EXPORT int32_t CamMonitor_SetCamProcessing(int64_t camMonitor, int32_t camId, int32_t property, int32_t value)
{
    camera *c = find_cam(MON(camMonitor), camId);
    if (!c || property < 0 || property >= 32)
        return 0;
    c->processing[property] = value;
    return 1;
}

EXPORT int32_t CamMonitor_GetCamProcessing(int64_t camMonitor, int32_t camId, int32_t property, int32_t value)
{
    camera *c = find_cam(MON(camMonitor), camId);
    return c && property >= 0 && property < 32 ? c->processing[property] : 0;
}

EXPORT int32_t CamMonitor_SetCamSize(int64_t camMonitor, int32_t camId, int32_t w, int32_t h)
{
    camera *c = find_cam(MON(camMonitor), camId);
    if (!c)
        return 0;
    c->width = w;
    c->height = h;
    return 1;
}

/* No video is received, so there is no current frame: an empty text. */
EXPORT int32_t CamMonitor_GetCurrentFrameSafe(int64_t camMonitor, int32_t camId, int32_t quality, wch *res, int32_t size)
{
    return wout(NULL, res, size);
}

EXPORT void CamMonitor_SetExportDir(int64_t camMonitor, const wch *path)
{
    free(MON(camMonitor)->exportDir);
    MON(camMonitor)->exportDir = wdup(path);
}

EXPORT int32_t CamMonitor_GetExportDirSafe(int64_t camMonitor, wch *res, int32_t size) { return wout(MON(camMonitor)->exportDir, res, size); }

EXPORT void CamMonitor_OnSize(int64_t camMonitor, int32_t cx, int32_t cy)
{
    MON(camMonitor)->cx = cx;
    MON(camMonitor)->cy = cy;
}

static void put32(unsigned char *p, uint32_t v)
{
    p[0] = v & 0xFF;
    p[1] = (v >> 8) & 0xFF;
    p[2] = (v >> 16) & 0xFF;
    p[3] = (v >> 24) & 0xFF;
}

/* Writes a blank (black) 24-bit BMP; returns 1 when written. */
static int write_blank_bmp(const char *path, int w, int h)
{
    uint32_t stride = ((uint32_t)w * 3 + 3) & ~3u, dataSize = stride * (uint32_t)h;
    unsigned char header[54] = { 'B', 'M' };
    put32(header + 2, 54 + dataSize);
    put32(header + 10, 54);
    put32(header + 14, 40);
    put32(header + 18, (uint32_t)w);
    put32(header + 22, (uint32_t)h);
    header[26] = 1;
    header[28] = 24;
    put32(header + 34, dataSize);
    FILE *f = fopen(path, "wb");
    if (!f)
        return 0;
    unsigned char *row = calloc(1, stride);
    int ok = fwrite(header, 1, sizeof(header), f) == sizeof(header);
    for (int y = 0; ok && y < h; y++)
        ok = fwrite(row, 1, stride, f) == stride;
    free(row);
    return fclose(f) == 0 && ok;
}

/* MONITOR||EXPORT_FRAME|cam<id>,file<path>: a relative path lies in the export folder if one is set. */
static int export_frame(monitor *m, message *msg)
{
    static const wch camName[] = { 'c', 'a', 'm', 0 }, fileName[] = { 'f', 'i', 'l', 'e', 0 };
    param *cam = msg_find(msg, camName), *file = msg_find(msg, fileName);
    if (!file || !wlen(file->value))
        return 0;
    char *cam8 = wtoutf8(cam ? cam->value : NULL), *file8 = wtoutf8(file->value);
    char *dir8 = wtoutf8(m->exportDir), path[4096];
    camera *c = find_cam(m, atoi(cam8));
    int w = c && c->width > 0 ? c->width : m->cx > 0 ? m->cx : 640;
    int h = c && c->height > 0 ? c->height : m->cy > 0 ? m->cy : 480;
    if (file8[0] != '/' && file8[0] != '\\' && dir8[0])
        snprintf(path, sizeof(path), "%s/%s", dir8, file8);
    else
        snprintf(path, sizeof(path), "%s", file8);
    for (char *p = path; *p; p++)
        if (*p == '\\')
            *p = '/';
    int ok = write_blank_bmp(path, w, h);
    free(cam8);
    free(file8);
    free(dir8);
    return ok;
}

/* Reacts addressed to the monitor; 1 when one was carried out. */
EXPORT int32_t CamMonitor_DoReactMonitor(int64_t camMonitor, const wch *text)
{
    message *msg = msg_new(NULL, NULL, NULL);
    int done = 0;
    msg_parse(msg, text);
    if (weqa(msg->type, "MONITOR") && weqa(msg->action, "EXPORT_FRAME"))
        done = export_frame(MON(camMonitor), msg);
    msg_free(msg);
    return done;
}

#define REGISTER(name, field, type) \
    EXPORT void CamMonitor_##name(int64_t camMonitor, void *callback) \
    { \
        pthread_mutex_lock(&g_lock); \
        MON(camMonitor)->field = (type)callback; \
        pthread_mutex_unlock(&g_lock); \
    }

REGISTER(RegisterOnCamListChangeHandler, camListChange, camlist_cb)
REGISTER(RegisterOnConnectStateChangedHandler, connectStateChanged, state_cb)

EXPORT int32_t CamMonitor_RegisterOnChangeCamInfo(int64_t camMonitor, void *callback)
{
    pthread_mutex_lock(&g_lock);
    MON(camMonitor)->changeCamInfo = (caminfo_cb)callback;
    pthread_mutex_unlock(&g_lock);
    return 1;
}

/* Offers each camera's info (CAM|<id>|INFO) to the change handler; returns how many it took. */
EXPORT int32_t CamMonitor_NeedChangeCamInfo(int64_t camMonitor)
{
    static const wch cam[] = { 'C', 'A', 'M', 0 }, info[] = { 'I', 'N', 'F', 'O', 0 };
    monitor *m = MON(camMonitor);
    int taken = 0;
    for (int i = 0; m->changeCamInfo && i < m->camCount; i++)
    {
        char id[16];
        snprintf(id, sizeof(id), "%d", m->cams[i].id);
        wch *wid = wfromutf8(id);
        message *msg = msg_new(cam, wid, info);
        free(wid);
        if (m->changeCamInfo(camMonitor, (int64_t)(intptr_t)msg))
            taken++;
        msg4c_DecRef((int64_t)(intptr_t)msg);
    }
    return taken;
}

/* Copies the UTF-16 text at str. */
EXPORT int32_t CamMonitor_ReadString(const wch *str, wch *res, int32_t size) { return wout(str, res, size); }

EXPORT int64_t CamMonitor_RegisterOnDestroyMonitorsObserver(void *start, void *destroyed)
{
    int64_t uid = 0;
    pthread_mutex_lock(&g_lock);
    if (g_observerCount < 64)
    {
        uid = ++g_lastObserverUid;
        g_observers[g_observerCount].start = (destroy_cb)start;
        g_observers[g_observerCount].destroyed = (destroy_cb)destroyed;
        g_observerCount++;
    }
    pthread_mutex_unlock(&g_lock);
    return uid;
}

/* The entries no caller reaches, and those whose input nothing here reads (no window, no video
 * and no settings store to act on): named in the table below beside this function. */
static int64_t no_work(void)
{
    return 0;
}

/* ---- the exported table, in CamMonitorSDKV1's order ---- */

EXPORT const struct
{
    int64_t m_sdkVersion;
    void *f[83];
} CamMonitorSDK = {
    1,
    {
        CamMonitor_ctor, CamMonitor_dtor, no_work /* set_OnLoad */,
        CamMonitor_get_OverlayMode, CamMonitor_set_OverlayMode,
        CamMonitor_get_CamMenuOptions, CamMonitor_set_CamMenuOptions,
        CamMonitor_get_CamButtonsOptions, CamMonitor_set_CamButtonsOptions,
        CamMonitor_get_MainPanelOptions, CamMonitor_set_MainPanelOptions,
        CamMonitor_get_CamMenuProcessingOptions, CamMonitor_set_CamMenuProcessingOptions,
        CamMonitor_get_RestoreModeTimeout, CamMonitor_set_RestoreModeTimeout,
        CamMonitor_get_KeysOptions, CamMonitor_set_KeysOptions,
        CamMonitor_Connect, CamMonitor_IsConnected, CamMonitor_SendRawMessage, CamMonitor_DoReactMonitor,
        CamMonitor_ShowCam, CamMonitor_Disconnect, CamMonitor_RemoveAllCams, CamMonitor_GetCurIpSafe,
        no_work /* SetCallBackOptions */, CamMonitor_GetCamProcessing, CamMonitor_SetCamProcessing,
        CamMonitor_SetCamSize, CamMonitor_GetCurrentFrameSafe, CamMonitor_GetLayoutSafe,
        no_work /* SetCamParams */, CamMonitor_SetExportDir, CamMonitor_GetExportDirSafe,
        no_work /* SetParam */, CamMonitor_OnSize,
        no_work /* RegisterReadyStateChangeHandler */, no_work /* RegisterOnMsgReceiveHandlerSafe */,
        CamMonitor_RegisterOnCamListChangeHandler, CamMonitor_RegisterOnConnectStateChangedHandler,
        no_work /* RegisterDblClickHandler */, no_work /* RegisterMouseDownHandler */,
        no_work /* RegisterOnVideoFrameHandler */, no_work /* RegisterMouseUpHandler */,
        no_work /* RegisterMouseMoveHandler */, no_work /* RegisterOnMonitorEventHandler */,
        no_work /* RegisterOnVideoFrameExHandlerSafe */, no_work /* RegisterOnUserTimeEnterHandler */,
        no_work /* RegisterOnCameraSetupHandler */, no_work /* RegisterOnLayoutSwitchedSafe */,
        CamMonitor_ReadString, no_work /* RegisterOnAddCamInfo */,
        msg4c_CreateMessageW, no_work /* msg4c_CreateMessageA */, msg4c_DecRef, no_work /* msg4c_GetUnsafePtr */, no_work /* msg4c_CopyFrom */,
        no_work /* msg4c_MsgToString_SafeW */, no_work /* msg4c_ParamsToString_SafeW */,
        msg4c_GetSourceType_SafeW, msg4c_SetSourceTypeW, msg4c_GetSourceId_SafeW, msg4c_SetSourceIdW,
        msg4c_GetAction_SafeW, msg4c_SetActionW, msg4c_GetParam_SafeW, msg4c_SetParamW,
        msg4c_StringToMsgW, no_work /* msg4c_StringToParamsW */, no_work /* msg4c_MsgToDelimetedString_SafeW */,
        no_work /* msg4c_Clone */, no_work /* msg4c_CoreEvent2React */, msg4c_AddRef,
        no_work /* SetSaveConfigCallbacks */, CamMonitor_RegisterOnChangeCamInfo, CamMonitor_NeedChangeCamInfo,
        CamMonitor_get_ContextMenuMode, CamMonitor_set_ContextMenuMode, no_work /* ShowContextMenu */,
        CamMonitor_RegisterOnDestroyMonitorsObserver, no_work /* UnregisterOnDestroyMonitorsObserver */,
        no_work /* HoldFrameForDispose */, no_work /* ReleaseFrameForDispose */,
    }
};
