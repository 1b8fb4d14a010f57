/*
 * Stand-in for the native device driver library that XlWrapper imports as "xldriver". It drives
 * no hardware: it reports the devices and channels of a text table, logs the commands it is
 * given and keeps each device's model blob in memory for the life of the process.
 *
 * The table is the file that XLDRIVER_DEVICES names, read again at every query (no variable: no
 * devices). One device or channel a line; blank lines and lines starting with '#' are skipped:
 *   D name hwType hwIndex articleNumber serialNumber hwRevision driverVersion connectionInfo [parent]
 *   C trxName trxHwRevision trxType busCapabilities channelCapabilities
 * Numbers are decimal or 0x hex. A C line is a channel of the D line above it. A D line that
 * names a parent, as name:hwIndex, sits behind that device; the others are reached directly.
 * An object id "/device:NAME/hwindex:N" names the device with that name and hwIndex, so a
 * device is named as its hardware type is.
 * Each command call appends "function<TAB>arguments..." to the file that XLDRIVER_LOG names.
 */
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define NAME_LENGTH 32
#define MAX_DEVICES 32
#define MAX_CHANNELS 64
#define MAX_MODELS 64
#define SEPARATORS " \t\r\n"

enum { XL_SUCCESS = 0, XL_ERR_NO_TABLE = 1, XL_ERR_NO_DEVICE = 2, XL_ERR_NO_ROOM = 3 };

typedef struct {
    char name[NAME_LENGTH];
    unsigned int articleNumber, serialNumber, hwType, hwIndex, hwRevision;
    unsigned long long driverVersion;
    unsigned int connectionInfo, channelStartIndex, channelCount, remoteDeviceStartIndex, remoteDeviceCount;
} XLDeviceDrvConfigInt;

typedef struct {
    char trxName[NAME_LENGTH];
    unsigned int trxHwRevision, trxType, channelBusCapabilities;
    unsigned long long channelCapabilities;
} XLChannelDrvConfigInt;

typedef struct { unsigned int count; XLDeviceDrvConfigInt devices[MAX_DEVICES]; } XLDeviceDrvConfigTable;
typedef struct { unsigned int count; XLChannelDrvConfigInt channels[MAX_CHANNELS]; } XLChannelDrvConfigTable;

static struct { char objectId[64]; unsigned char *data; unsigned int size; } models[MAX_MODELS];
static int modelCount;

static void copy_name(char *target, const char *name) {
    snprintf(target, NAME_LENGTH, "%s", name ? name : "");
}

static unsigned long long next_number(void) {
    const char *token = strtok(NULL, SEPARATORS);
    return token ? strtoull(token, NULL, 0) : 0;
}

int xlGetDriverConfigEx(XLDeviceDrvConfigTable *devices, XLChannelDrvConfigTable *channels) {
    static XLDeviceDrvConfigInt read[MAX_DEVICES];
    static XLChannelDrvConfigInt readChannels[MAX_CHANNELS];
    static char parents[MAX_DEVICES][NAME_LENGTH + 12];
    int owners[MAX_CHANNELS], order[MAX_DEVICES], n = 0, channelCount = 0, placed = 0, i, k;
    char line[512];
    const char *path = getenv("XLDRIVER_DEVICES");
    FILE *file = path ? fopen(path, "r") : NULL;

    memset(devices, 0, sizeof *devices);
    memset(channels, 0, sizeof *channels);
    if (!path) return XL_SUCCESS;
    if (!file) return XL_ERR_NO_TABLE;
    while (fgets(line, sizeof line, file)) {
        const char *kind = strtok(line, SEPARATORS);
        if (kind && strcmp(kind, "D") == 0 && n < MAX_DEVICES) {
            XLDeviceDrvConfigInt *d = &read[n];
            memset(d, 0, sizeof *d);
            copy_name(d->name, strtok(NULL, SEPARATORS));
            d->hwType = next_number();
            d->hwIndex = next_number();
            d->articleNumber = next_number();
            d->serialNumber = next_number();
            d->hwRevision = next_number();
            d->driverVersion = next_number();
            d->connectionInfo = next_number();
            const char *parent = strtok(NULL, SEPARATORS);
            snprintf(parents[n++], sizeof parents[0], "%s", parent ? parent : "");
        } else if (kind && strcmp(kind, "C") == 0 && n > 0 && channelCount < MAX_CHANNELS) {
            XLChannelDrvConfigInt *c = &readChannels[channelCount];
            memset(c, 0, sizeof *c);
            copy_name(c->trxName, strtok(NULL, SEPARATORS));
            c->trxHwRevision = next_number();
            c->trxType = next_number();
            c->channelBusCapabilities = next_number();
            c->channelCapabilities = next_number();
            owners[channelCount++] = n - 1;
        }
    }
    fclose(file);

    /* The devices reached directly first, then each device's children after all placed before. */
    for (i = 0; i < n; i++) if (!parents[i][0]) order[placed++] = i;
    devices->count = placed;
    for (k = 0; k < placed; k++) {
        XLDeviceDrvConfigInt *d = &devices->devices[k];
        char id[NAME_LENGTH + 12];
        *d = read[order[k]];
        snprintf(id, sizeof id, "%s:%u", d->name, d->hwIndex);
        d->remoteDeviceStartIndex = placed;
        for (i = 0; i < n && placed < MAX_DEVICES; i++) if (strcmp(parents[i], id) == 0) order[placed++] = i;
        d->remoteDeviceCount = placed - d->remoteDeviceStartIndex;
        d->channelStartIndex = channels->count;
        for (i = 0; i < channelCount; i++) if (owners[i] == order[k]) channels->channels[channels->count++] = readChannels[i];
        d->channelCount = channels->count - d->channelStartIndex;
    }
    return XL_SUCCESS;
}

/* XL_SUCCESS when the object id names a device of the table. */
static int resolve(const char *objectId) {
    static XLDeviceDrvConfigTable devices;
    static XLChannelDrvConfigTable channels;
    char name[NAME_LENGTH];
    unsigned int index, i;
    int end = 0, status = xlGetDriverConfigEx(&devices, &channels);

    if (status != XL_SUCCESS) return status;
    if (!objectId || sscanf(objectId, "/device:%31[^/]/hwindex:%u%n", name, &index, &end) != 2 || objectId[end]) return XL_ERR_NO_DEVICE;
    for (i = 0; i < MAX_DEVICES; i++) {
        if (devices.devices[i].name[0] && strcmp(devices.devices[i].name, name) == 0 && devices.devices[i].hwIndex == index) return XL_SUCCESS;
    }
    return XL_ERR_NO_DEVICE;
}

static void log_call(const char *format, ...) {
    const char *path = getenv("XLDRIVER_LOG");
    FILE *file = path ? fopen(path, "a") : NULL;
    va_list args;
    if (!file) return;
    va_start(args, format);
    vfprintf(file, format, args);
    va_end(args);
    fputc('\n', file);
    fclose(file);
}

int xlTwinklePortLed(const char *objectId, int portIndex) {
    int status = resolve(objectId);
    if (status == XL_SUCCESS) log_call("TwinklePortLed\t%s\t%d", objectId, portIndex);
    return status;
}

int xlTwinkleStatusLedEx(const char *objectId, unsigned int duration) {
    int status = resolve(objectId);
    if (status == XL_SUCCESS) log_call("TwinkleStatusLedEx\t%s\t%u", objectId, duration);
    return status;
}

int xlSwitchEthernetVersion(const char *objectId, unsigned int mode) {
    int status = resolve(objectId);
    if (status == XL_SUCCESS) log_call("SwitchEthernetVersion\t%s\t%u", objectId, mode);
    return status;
}

int xlExecuteGenericCommand(const char *arguments, unsigned int waitTime) {
    log_call("ExecuteGenericCommand\t%s\t%u", arguments ? arguments : "", waitTime);
    return XL_SUCCESS;
}

static int find_model(const char *objectId) {
    int i;
    for (i = 0; i < modelCount; i++) if (strcmp(models[i].objectId, objectId) == 0) return i;
    return -1;
}

/* With no data, *size gets the model's size; else up to *size bytes are copied. */
int xlReadGpbModel(const char *objectId, unsigned char *data, unsigned int *size) {
    int status = resolve(objectId), i;
    if (status != XL_SUCCESS) return status;
    i = find_model(objectId);
    if (i < 0) {
        *size = 0;
        return XL_SUCCESS;
    }
    if (data) memcpy(data, models[i].data, *size < models[i].size ? *size : models[i].size);
    *size = models[i].size;
    return XL_SUCCESS;
}

int xlWriteGpbModel(const char *objectId, const unsigned char *data, unsigned int size) {
    int status = resolve(objectId), i;
    unsigned char *copy;
    if (status != XL_SUCCESS) return status;
    i = find_model(objectId);
    if (i < 0) {
        if (modelCount == MAX_MODELS || strlen(objectId) >= sizeof models[0].objectId) return XL_ERR_NO_ROOM;
        i = modelCount++;
        strcpy(models[i].objectId, objectId);
    }
    copy = realloc(models[i].data, size ? size : 1);
    if (!copy) return XL_ERR_NO_ROOM;
    memcpy(copy, data, size);
    models[i].data = copy;
    models[i].size = size;
    return XL_SUCCESS;
}
