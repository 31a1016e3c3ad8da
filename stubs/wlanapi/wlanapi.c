/*
 * Stand-in for the Windows Native Wi-Fi API (wlanapi.dll) on Linux, for running the scanner's
 * Wlan/WlanClient wrapper under Mono. It exports the functions the wrapper calls, with the
 * wlanapi.h struct layouts (64-bit: WLAN_BSS_ENTRY 360 bytes, WLAN_AVAILABLE_NETWORK 628,
 * WLAN_INTERFACE_INFO 532, WLAN_CONNECTION_ATTRIBUTES 604), and answers from the text file named
 * by the environment variable WFS_WLAN_FILE, read again on every call. Lines (tab separated,
 * '#' starts a comment):
 *
 *   interface <tab> {GUID} <tab> state <tab> description
 *   bss <tab> bssid <tab> ssid <tab> rssi dBm <tab> centre frequency kHz <tab> capability (hex)
 *       <tab> beacon period (TU) <tab> auth algorithm <tab> cipher algorithm <tab> connected 0/1
 *       <tab> information elements (hex)
 *
 * state is a WLAN_INTERFACE_STATE number (1 connected, 4 disconnected), auth and cipher are
 * DOT11_AUTH_ALGORITHM / DOT11_CIPHER_ALGORITHM numbers (e.g. 7 RSNA_PSK, 4 CCMP). A bss line
 * belongs to the interface line above it. A scan completes at once: WlanScan reports
 * ScanComplete to a registered ACM callback before it returns.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_SUCCESS 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_NOT_FOUND 1168
#define ERROR_INVALID_STATE 5023

#define MAX_IFACES 16
#define MAX_BSS 256
#define MAX_IES 4096

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID_;

typedef struct { uint32_t uSSIDLength; uint8_t ucSSID[32]; } DOT11_SSID_;

typedef struct
{
    DOT11_SSID_ dot11Ssid;
    uint32_t uPhyId;
    uint8_t dot11Bssid[6];
    int32_t dot11BssType;
    int32_t dot11BssPhyType;
    int32_t lRssi;
    uint32_t uLinkQuality;
    uint8_t bInRegDomain;
    uint16_t usBeaconPeriod;
    uint64_t ullTimestamp;
    uint64_t ullHostTimestamp;
    uint16_t usCapabilityInformation;
    uint32_t ulChCenterFrequency;
    uint32_t uRateSetLength;
    uint16_t usRateSet[126];
    uint32_t ulIeOffset;
    uint32_t ulIeSize;
} WLAN_BSS_ENTRY_;

typedef struct
{
    uint16_t strProfileName[256];
    DOT11_SSID_ dot11Ssid;
    int32_t dot11BssType;
    uint32_t uNumberOfBssids;
    int32_t bNetworkConnectable;
    uint32_t wlanNotConnectableReason;
    uint32_t uNumberOfPhyTypes;
    int32_t dot11PhyTypes[8];
    int32_t bMorePhyTypes;
    uint32_t wlanSignalQuality;
    int32_t bSecurityEnabled;
    uint32_t dot11DefaultAuthAlgorithm;
    uint32_t dot11DefaultCipherAlgorithm;
    uint32_t dwFlags;
    uint32_t dwReserved;
} WLAN_AVAILABLE_NETWORK_;

typedef struct
{
    GUID_ InterfaceGuid;
    uint16_t strInterfaceDescription[256];
    int32_t isState;
} WLAN_INTERFACE_INFO_;

typedef struct
{
    DOT11_SSID_ dot11Ssid;
    int32_t dot11BssType;
    uint8_t dot11Bssid[6];
    int32_t dot11PhyType;
    uint32_t uDot11PhyIndex;
    uint32_t wlanSignalQuality;
    uint32_t ulRxRate;
    uint32_t ulTxRate;
} WLAN_ASSOCIATION_ATTRIBUTES_;

typedef struct
{
    int32_t bSecurityEnabled;
    int32_t bOneXEnabled;
    uint32_t dot11AuthAlgorithm;
    uint32_t dot11CipherAlgorithm;
} WLAN_SECURITY_ATTRIBUTES_;

typedef struct
{
    int32_t isState;
    int32_t wlanConnectionMode;
    uint16_t strProfileName[256];
    WLAN_ASSOCIATION_ATTRIBUTES_ wlanAssociationAttributes;
    WLAN_SECURITY_ATTRIBUTES_ wlanSecurityAttributes;
} WLAN_CONNECTION_ATTRIBUTES_;

typedef struct
{
    uint32_t NotificationSource;
    uint32_t NotificationCode;
    GUID_ InterfaceGuid;
    uint32_t dwDataSize;
    void *pData;
} WLAN_NOTIFICATION_DATA_;

typedef void (*WLAN_NOTIFICATION_CALLBACK_)(WLAN_NOTIFICATION_DATA_ *data, void *context);

_Static_assert(sizeof(WLAN_BSS_ENTRY_) == 360, "WLAN_BSS_ENTRY layout");
_Static_assert(sizeof(WLAN_AVAILABLE_NETWORK_) == 628, "WLAN_AVAILABLE_NETWORK layout");
_Static_assert(sizeof(WLAN_INTERFACE_INFO_) == 532, "WLAN_INTERFACE_INFO layout");
_Static_assert(sizeof(WLAN_CONNECTION_ATTRIBUTES_) == 604, "WLAN_CONNECTION_ATTRIBUTES layout");

typedef struct
{
    WLAN_NOTIFICATION_CALLBACK_ callback;
    void *context;
    uint32_t source;
} CLIENT_;

typedef struct
{
    int iface;
    uint8_t bssid[6];
    char ssid[33];
    int rssi;
    uint32_t freq;
    uint16_t capability;
    uint16_t beacon;
    uint32_t auth;
    uint32_t cipher;
    int connected;
    uint8_t ies[MAX_IES];
    uint32_t ieSize;
} BSS_;

typedef struct
{
    GUID_ guid;
    int state;
    char description[256];
} IFACE_;

typedef struct
{
    IFACE_ ifaces[MAX_IFACES];
    int ifaceCount;
    BSS_ bss[MAX_BSS];
    int bssCount;
} DATA_;

static int hexval(int c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'a' && c <= 'f') return c - 'a' + 10;
    if (c >= 'A' && c <= 'F') return c - 'A' + 10;
    return -1;
}

/* Reads hex digit pairs, skipping anything else (spaces, ':', '-', '{', '}'). */
static uint32_t parse_hex(const char *text, uint8_t *out, uint32_t max)
{
    uint32_t n = 0;
    int high = -1;
    for (; *text && n < max; text++)
    {
        int v = hexval((unsigned char)*text);
        if (v < 0) continue;
        if (high < 0) { high = v; }
        else { out[n++] = (uint8_t)(high * 16 + v); high = -1; }
    }
    return n;
}

static int parse_guid(const char *text, GUID_ *guid)
{
    uint8_t b[16];
    if (parse_hex(text, b, 16) != 16) return 0;
    guid->d1 = ((uint32_t)b[0] << 24) | ((uint32_t)b[1] << 16) | ((uint32_t)b[2] << 8) | b[3];
    guid->d2 = (uint16_t)((b[4] << 8) | b[5]);
    guid->d3 = (uint16_t)((b[6] << 8) | b[7]);
    memcpy(guid->d4, b + 8, 8);
    return 1;
}

/* UTF-8 text to UTF-16 (BMP only), zero terminated within max units. */
static void to_utf16(const char *text, uint16_t *out, int max)
{
    const unsigned char *s = (const unsigned char *)text;
    int n = 0;
    while (*s && n < max - 1)
    {
        uint32_t c = *s++;
        if (c >= 0xE0 && s[0] && s[1]) { c = ((c & 0x0F) << 12) | ((s[0] & 0x3F) << 6) | (s[1] & 0x3F); s += 2; }
        else if (c >= 0xC0 && s[0]) { c = ((c & 0x1F) << 6) | (s[0] & 0x3F); s += 1; }
        out[n++] = (uint16_t)c;
    }
    out[n] = 0;
}

static char *next_field(char **cursor)
{
    char *start = *cursor;
    if (start == NULL) return "";
    char *tab = strchr(start, '\t');
    if (tab) { *tab = '\0'; *cursor = tab + 1; }
    else { *cursor = NULL; }
    return start;
}

static DATA_ *load_data(void)
{
    DATA_ *data = calloc(1, sizeof(DATA_));
    const char *path = getenv("WFS_WLAN_FILE");
    FILE *f = path ? fopen(path, "r") : NULL;
    if (data == NULL || f == NULL) return data;

    static char line[3 * MAX_IES + 1024];
    while (fgets(line, sizeof(line), f))
    {
        line[strcspn(line, "\r\n")] = '\0';
        if (line[0] == '#' || line[0] == '\0') continue;
        char *cursor = line;
        char *kind = next_field(&cursor);
        if (strcmp(kind, "interface") == 0 && data->ifaceCount < MAX_IFACES)
        {
            IFACE_ *iface = &data->ifaces[data->ifaceCount];
            if (!parse_guid(next_field(&cursor), &iface->guid)) continue;
            iface->state = atoi(next_field(&cursor));
            snprintf(iface->description, sizeof(iface->description), "%s", next_field(&cursor));
            data->ifaceCount++;
        }
        else if (strcmp(kind, "bss") == 0 && data->bssCount < MAX_BSS && data->ifaceCount > 0)
        {
            BSS_ *bss = &data->bss[data->bssCount];
            bss->iface = data->ifaceCount - 1;
            parse_hex(next_field(&cursor), bss->bssid, 6);
            snprintf(bss->ssid, sizeof(bss->ssid), "%s", next_field(&cursor));
            bss->rssi = atoi(next_field(&cursor));
            bss->freq = (uint32_t)strtoul(next_field(&cursor), NULL, 10);
            bss->capability = (uint16_t)strtoul(next_field(&cursor), NULL, 16);
            bss->beacon = (uint16_t)strtoul(next_field(&cursor), NULL, 10);
            bss->auth = (uint32_t)strtoul(next_field(&cursor), NULL, 0);
            bss->cipher = (uint32_t)strtoul(next_field(&cursor), NULL, 0);
            bss->connected = atoi(next_field(&cursor));
            bss->ieSize = parse_hex(next_field(&cursor), bss->ies, MAX_IES);
            data->bssCount++;
        }
    }
    fclose(f);
    return data;
}

static int find_iface(DATA_ *data, const GUID_ *guid)
{
    for (int i = 0; i < data->ifaceCount; i++)
    {
        if (memcmp(&data->ifaces[i].guid, guid, sizeof(GUID_)) == 0) return i;
    }
    return -1;
}

static uint32_t signal_quality(int rssi)
{
    int q = 2 * (rssi + 100);
    if (q < 0) q = 0;
    if (q > 100) q = 100;
    return (uint32_t)q;
}

static void fill_ssid(DOT11_SSID_ *out, const char *ssid)
{
    size_t len = strlen(ssid);
    if (len > 32) len = 32;
    out->uSSIDLength = (uint32_t)len;
    memcpy(out->ucSSID, ssid, len);
}

uint32_t WlanOpenHandle(uint32_t clientVersion, void *reserved, uint32_t *negotiatedVersion, void **clientHandle)
{
    (void)clientVersion; (void)reserved;
    if (negotiatedVersion == NULL || clientHandle == NULL) return ERROR_INVALID_PARAMETER;
    *negotiatedVersion = 2;
    *clientHandle = calloc(1, sizeof(CLIENT_));
    return ERROR_SUCCESS;
}

uint32_t WlanCloseHandle(void *clientHandle, void *reserved)
{
    (void)reserved;
    if (clientHandle == NULL) return ERROR_INVALID_PARAMETER;
    free(clientHandle);
    return ERROR_SUCCESS;
}

void WlanFreeMemory(void *memory)
{
    free(memory);
}

uint32_t WlanRegisterNotification(void *clientHandle, uint32_t source, int32_t ignoreDuplicate, WLAN_NOTIFICATION_CALLBACK_ callback,
                                  void *context, void *reserved, uint32_t *prevSource)
{
    (void)ignoreDuplicate; (void)reserved;
    CLIENT_ *client = clientHandle;
    if (client == NULL) return ERROR_INVALID_PARAMETER;
    if (prevSource) *prevSource = client->source;
    client->callback = callback;
    client->context = context;
    client->source = source;
    return ERROR_SUCCESS;
}

uint32_t WlanEnumInterfaces(void *clientHandle, void *reserved, void **interfaceList)
{
    (void)reserved;
    if (clientHandle == NULL || interfaceList == NULL) return ERROR_INVALID_PARAMETER;
    DATA_ *data = load_data();
    size_t size = 8 + sizeof(WLAN_INTERFACE_INFO_) * (data->ifaceCount > 0 ? data->ifaceCount : 1);
    uint8_t *list = calloc(1, size);
    ((uint32_t *)list)[0] = (uint32_t)data->ifaceCount;
    WLAN_INTERFACE_INFO_ *infos = (WLAN_INTERFACE_INFO_ *)(list + 8);
    for (int i = 0; i < data->ifaceCount; i++)
    {
        infos[i].InterfaceGuid = data->ifaces[i].guid;
        to_utf16(data->ifaces[i].description, infos[i].strInterfaceDescription, 256);
        infos[i].isState = data->ifaces[i].state;
    }
    free(data);
    *interfaceList = list;
    return ERROR_SUCCESS;
}

uint32_t WlanScan(void *clientHandle, const GUID_ *interfaceGuid, void *ssid, void *ieData, void *reserved)
{
    (void)ssid; (void)ieData; (void)reserved;
    CLIENT_ *client = clientHandle;
    if (client == NULL || interfaceGuid == NULL) return ERROR_INVALID_PARAMETER;
    DATA_ *data = load_data();
    int found = find_iface(data, interfaceGuid);
    free(data);
    if (found < 0) return ERROR_NOT_FOUND;
    if (client->callback && (client->source & 0x08))
    {
        WLAN_NOTIFICATION_DATA_ notification;
        memset(&notification, 0, sizeof(notification));
        notification.NotificationSource = 0x08; /* ACM */
        notification.NotificationCode = 7;      /* scan complete */
        notification.InterfaceGuid = *interfaceGuid;
        client->callback(&notification, client->context);
    }
    return ERROR_SUCCESS;
}

uint32_t WlanGetNetworkBssList(void *clientHandle, const GUID_ *interfaceGuid, void *ssid, int32_t bssType, int32_t securityEnabled,
                               void *reserved, void **bssList)
{
    (void)ssid; (void)bssType; (void)securityEnabled; (void)reserved;
    if (clientHandle == NULL || interfaceGuid == NULL || bssList == NULL) return ERROR_INVALID_PARAMETER;
    DATA_ *data = load_data();
    int iface = find_iface(data, interfaceGuid);
    if (iface < 0) { free(data); return ERROR_NOT_FOUND; }

    uint32_t count = 0, ieTotal = 0;
    for (int i = 0; i < data->bssCount; i++)
    {
        if (data->bss[i].iface == iface) { count++; ieTotal += data->bss[i].ieSize; }
    }
    size_t size = 8 + sizeof(WLAN_BSS_ENTRY_) * (count > 0 ? count : 1) + ieTotal;
    uint8_t *list = calloc(1, size);
    ((uint32_t *)list)[0] = (uint32_t)size;
    ((uint32_t *)list)[1] = count;
    WLAN_BSS_ENTRY_ *entries = (WLAN_BSS_ENTRY_ *)(list + 8);
    uint8_t *ieArea = list + 8 + sizeof(WLAN_BSS_ENTRY_) * count;
    uint32_t n = 0;
    for (int i = 0; i < data->bssCount; i++)
    {
        BSS_ *bss = &data->bss[i];
        if (bss->iface != iface) continue;
        WLAN_BSS_ENTRY_ *entry = &entries[n];
        fill_ssid(&entry->dot11Ssid, bss->ssid);
        memcpy(entry->dot11Bssid, bss->bssid, 6);
        entry->dot11BssType = 1;
        entry->dot11BssPhyType = 7;
        entry->lRssi = bss->rssi;
        entry->uLinkQuality = signal_quality(bss->rssi);
        entry->bInRegDomain = 1;
        entry->usBeaconPeriod = bss->beacon;
        entry->ullTimestamp = 1000000ULL * (n + 1);
        entry->ullHostTimestamp = 0;
        entry->usCapabilityInformation = bss->capability;
        entry->ulChCenterFrequency = bss->freq;
        memcpy(ieArea, bss->ies, bss->ieSize);
        entry->ulIeOffset = (uint32_t)(ieArea - (uint8_t *)entry);
        entry->ulIeSize = bss->ieSize;
        ieArea += bss->ieSize;
        n++;
    }
    free(data);
    *bssList = list;
    return ERROR_SUCCESS;
}

uint32_t WlanGetAvailableNetworkList(void *clientHandle, const GUID_ *interfaceGuid, uint32_t flags, void *reserved, void **networkList)
{
    (void)flags; (void)reserved;
    if (clientHandle == NULL || interfaceGuid == NULL || networkList == NULL) return ERROR_INVALID_PARAMETER;
    DATA_ *data = load_data();
    int iface = find_iface(data, interfaceGuid);
    if (iface < 0) { free(data); return ERROR_NOT_FOUND; }

    size_t size = 8 + sizeof(WLAN_AVAILABLE_NETWORK_) * (data->bssCount > 0 ? data->bssCount : 1);
    uint8_t *list = calloc(1, size);
    WLAN_AVAILABLE_NETWORK_ *networks = (WLAN_AVAILABLE_NETWORK_ *)(list + 8);
    uint32_t n = 0;
    for (int i = 0; i < data->bssCount; i++)
    {
        BSS_ *bss = &data->bss[i];
        if (bss->iface != iface) continue;
        /* one entry per SSID: the first BSS of a name gives its security, later ones add up */
        uint32_t j;
        for (j = 0; j < n; j++)
        {
            if (networks[j].dot11Ssid.uSSIDLength == strlen(bss->ssid) && memcmp(networks[j].dot11Ssid.ucSSID, bss->ssid, strlen(bss->ssid)) == 0) break;
        }
        if (j < n)
        {
            networks[j].uNumberOfBssids++;
            continue;
        }
        WLAN_AVAILABLE_NETWORK_ *network = &networks[n++];
        fill_ssid(&network->dot11Ssid, bss->ssid);
        network->dot11BssType = 1;
        network->uNumberOfBssids = 1;
        network->bNetworkConnectable = 1;
        network->uNumberOfPhyTypes = 1;
        network->dot11PhyTypes[0] = 7;
        network->wlanSignalQuality = signal_quality(bss->rssi);
        network->bSecurityEnabled = bss->auth != 1;
        network->dot11DefaultAuthAlgorithm = bss->auth;
        network->dot11DefaultCipherAlgorithm = bss->cipher;
        network->dwFlags = bss->connected ? 1 : 0; /* WLAN_AVAILABLE_NETWORK_CONNECTED */
    }
    ((uint32_t *)list)[0] = n;
    free(data);
    *networkList = list;
    return ERROR_SUCCESS;
}

uint32_t WlanQueryInterface(void *clientHandle, const GUID_ *interfaceGuid, int32_t opCode, void *reserved, uint32_t *dataSize,
                            void **value, int32_t *valueType)
{
    (void)reserved;
    if (clientHandle == NULL || interfaceGuid == NULL || dataSize == NULL || value == NULL) return ERROR_INVALID_PARAMETER;
    DATA_ *data = load_data();
    int iface = find_iface(data, interfaceGuid);
    if (iface < 0) { free(data); return ERROR_NOT_FOUND; }
    if (valueType) *valueType = 0;

    if (opCode == 6) /* interface state */
    {
        int32_t *state = calloc(1, sizeof(int32_t));
        *state = data->ifaces[iface].state;
        *dataSize = sizeof(int32_t);
        *value = state;
        free(data);
        return ERROR_SUCCESS;
    }
    if (opCode == 7) /* current connection */
    {
        for (int i = 0; i < data->bssCount; i++)
        {
            BSS_ *bss = &data->bss[i];
            if (bss->iface != iface || !bss->connected) continue;
            WLAN_CONNECTION_ATTRIBUTES_ *attributes = calloc(1, sizeof(WLAN_CONNECTION_ATTRIBUTES_));
            attributes->isState = 1;
            attributes->wlanConnectionMode = 0;
            to_utf16(bss->ssid, attributes->strProfileName, 256);
            fill_ssid(&attributes->wlanAssociationAttributes.dot11Ssid, bss->ssid);
            attributes->wlanAssociationAttributes.dot11BssType = 1;
            memcpy(attributes->wlanAssociationAttributes.dot11Bssid, bss->bssid, 6);
            attributes->wlanAssociationAttributes.dot11PhyType = 7;
            attributes->wlanAssociationAttributes.wlanSignalQuality = signal_quality(bss->rssi);
            attributes->wlanSecurityAttributes.bSecurityEnabled = bss->auth != 1;
            attributes->wlanSecurityAttributes.dot11AuthAlgorithm = bss->auth;
            attributes->wlanSecurityAttributes.dot11CipherAlgorithm = bss->cipher;
            *dataSize = sizeof(WLAN_CONNECTION_ATTRIBUTES_);
            *value = attributes;
            free(data);
            return ERROR_SUCCESS;
        }
        free(data);
        return ERROR_INVALID_STATE;
    }
    free(data);
    return ERROR_INVALID_PARAMETER;
}
